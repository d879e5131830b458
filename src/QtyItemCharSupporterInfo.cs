/// <summary>
/// Adds a quantity field, zero when constructed, to the shared wrapper.
/// </summary>
public class QtyItemCharSupporterInfo : ItemCharSupporterInfo
{
    public int _qty;
    

    #region Qty ItemCharSupporterInfo API

    public QtyItemCharSupporterInfo()
    {
        _qty = 0;
    }

    #endregion	// Qty ItemCharSupporterInfo API
}

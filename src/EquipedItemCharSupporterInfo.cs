/// <summary>
/// Adds an _equiped flag, false when constructed, which EquipedComparer uses to put equipped
/// entries first.
/// </summary>
public class EquipedItemCharSupporterInfo : ItemCharSupporterInfo
{
    public bool _equiped;


    #region Equiped ItemCharSupporterInfo API

    public EquipedItemCharSupporterInfo()
    {
        _equiped = false;
    }

    #endregion	// Equiped ItemCharSupporterInfo API
}

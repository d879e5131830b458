/// <summary>
/// A static info record with an id by which its *InfoRes table indexes it.
/// </summary>
public interface IIndexedInfo
{
	int InfoId { get; }
}

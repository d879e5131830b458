/// <summary>
/// A table of IIndexedInfo records laid out so that the record with id X sits at
/// InfoArray[X - FirstInfoId] (CharBaseInfo.sortInfoArray arranges it).
/// </summary>
public interface IIndexedInfoRes
{
	int FirstInfoId { get; set; }
	IIndexedInfo[] InfoArray { get; set; }
	IIndexedInfo getInfo(int infoId);
}

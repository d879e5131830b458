using System.Collections;

/// <summary>
/// Something whose assets are loaded on demand and reference counted: loadRes is a coroutine that
/// loads them (each call after addLoadResRefCount), freeRes releases one reference.
/// </summary>
public interface IStoreAssetPath
{
	IEnumerator loadRes();
	void freeRes();
	void addLoadResRefCount();
	bool isLoadResSuccess();
	bool isLoadResFinish();
	bool isLoadResInProgress();
}

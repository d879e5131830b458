/*
 * Loads Unity assets that may depend on other assets and counts references to them. Each
 * DynLoadedRes keeps its progress in a LoadVars entry of the static loadVarsDict. loadRes is a
 * coroutine that first loads or reuses every entry of dependentParents, then loads its own asset
 * through Resources.Load or from a bundle stored as a TextAsset, and hands the result to the
 * subclass through setResLoaded. Later loadRes calls on a loaded resource add a reference, and
 * freeRes drops one, unloading the asset and releasing the parents when the count reaches zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class DynLoadedRes : MonoBehaviour, IStoreAssetPath
{
	/// <summary>
	/// Step codes: zero means unloaded, positive values mark progress (1 while loading parents, 2
	/// while loading this asset), and negative values are final, which is what isLoadResFinish and
	/// isLoadResInProgress test.
	/// </summary>
	protected const int INIT_STEP = 0;
	protected const int FAIL_STEP = -1;
	protected const int SUCCESS_STATIC = -2;
	protected const int SUCCESS_DYNAMIC = -3;
	private const string wwwUrlFormatStr = "http://203.0.113.10/ThreeKingdomP1/{0}/{1}/{2}/{3}.unity3d";
	private const string gameVersion = "1";
	protected const string runtimePlatformDirParam = "iOS";
	protected const string resourcesLoadPathFormatStr = "{0}/{1}/{2}";

	public string assetPath;

	public string assetName;

	public DynLoadedRes.DynLoadMethod dynLoadMethod;

	public int bundleVersion;

	protected int loadResStepDebug;

	/// <summary>
	/// Keyed by component instance, so the load state lives outside the serialized fields.
	/// </summary>
	protected static Dictionary<DynLoadedRes, DynLoadedRes.LoadVars> loadVarsDict = new Dictionary<DynLoadedRes, DynLoadedRes.LoadVars>();

	public DynLoadedRes[] dependentParents;

	/// <summary>
	/// Set when any load fails or a failed resource is requested again, and this class only ever
	/// sets it.
	/// </summary>
	public static bool loadResErrorFlag;

	protected DynLoadedRes()
	{
	}

	protected abstract UnityEngine.Object resObjectRef
	{
		get;
		set;
	}

	protected abstract Type resType
	{
		get;
	}

	protected virtual void onLoadResSuccess()
	{
	}

	/// <summary>
	/// Checks the direct parents first, then recurses into each one, so it reports whether
	/// testParent appears anywhere up the dependency chain.
	/// </summary>
	public bool isDependOn(DynLoadedRes testParent)
	{
		for (int i = 0; i < this.dependentParents.Length; i++)
		{
			if (this.dependentParents[i] == testParent)
			{
				return true;
			}
		}
		for (int j = 0; j < this.dependentParents.Length; j++)
		{
			if (this.dependentParents[j].isDependOn(testParent))
			{
				return true;
			}
		}
		return false;
	}

	protected abstract DynLoadedRes.LoadVars getLoadVars();

	public virtual IEnumerator loadRes()
	{
		DynLoadedRes.LoadVars loadVars = this.getLoadVars();
		if (loadVars.loadResStep == INIT_STEP)
		{
			// An inspector reference means nothing has to be loaded, and no parent is touched.
			if (this.resObjectRef != null)
			{
				loadVars.loadRefCount = 1;
				this.loadResStepDebug = (loadVars.loadResStep = SUCCESS_STATIC);
				this.onLoadResSuccess();
			}
			else
			{
				bool errorFlag = false;
				this.loadResStepDebug = (loadVars.loadResStep = 1);
				loadVars.loadingParent = 0;
				while (loadVars.loadingParent < this.dependentParents.Length)
				{
					if (this.dependentParents[loadVars.loadingParent].isLoadResSuccess())
					{
						this.dependentParents[loadVars.loadingParent].addLoadResRefCount();
					}
					else if (this.dependentParents[loadVars.loadingParent].getLoadVars().loadResStep == INIT_STEP)
					{
						// A parent still at INIT is loaded inline by forwarding its yields. A
						// parent already in progress elsewhere is not waited for and fails the
						// check below.
						IEnumerator loadResEnum = this.dependentParents[loadVars.loadingParent].loadRes();
						while (loadResEnum.MoveNext())
						{
							yield return loadResEnum.Current;
						}
					}
					if (!this.dependentParents[loadVars.loadingParent].isLoadResSuccess())
					{
						if (this.dependentParents[loadVars.loadingParent].isLoadResInProgress())
						{
							Debug.LogError("dependentParent not finish " + this.dependentParents[loadVars.loadingParent].name);
						}
						errorFlag = true;
						break;
					}
					// Advanced only after a parent has counted a reference, so on failure it marks
					// how many parents must be released.
					loadVars.loadingParent++;
				}
				if (!errorFlag)
				{
					this.loadResStepDebug = (loadVars.loadResStep = 2);
					loadVars.loadingParent = 0;
					string path = this.resourcesLoadPath();
					if (this.dynLoadMethod == DynLoadedRes.DynLoadMethod.LOAD_RESOURCES)
					{
						UnityEngine.Object loadedObject = Resources.Load(path);
						if (loadedObject == null)
						{
							Debug.LogError(string.Format("Resoures.Load {0} failed", path));
							errorFlag = true;
						}
						else
						{
							this.setResLoaded(loadedObject);
						}
					}
					else if (this.dynLoadMethod == DynLoadedRes.DynLoadMethod.LOAD_ASSET_BUNDLE)
					{
						// Bundle bytes are kept in Resources as a TextAsset and turned into an
						// AssetBundle in memory.
						TextAsset textAsset = Resources.Load(path, typeof(TextAsset)) as TextAsset;
						if (textAsset == null)
						{
							Debug.LogError(string.Format("Resoures.Load {0} failed", path));
							errorFlag = true;
						}
						else
						{
							byte[] bytes = textAsset.bytes;
							AssetBundleCreateRequest assetBundleCreateRequest = AssetBundle.CreateFromMemory(bytes);
							while (!assetBundleCreateRequest.isDone)
							{
								yield return assetBundleCreateRequest;
							}
							loadVars.loadedAssetBundle = assetBundleCreateRequest.assetBundle;
							if (loadVars.loadedAssetBundle == null)
							{
								Debug.LogError(string.Format("Convert to Asset bundle {0} failed", path));
								errorFlag = true;
							}
							else
							{
								UnityEngine.Object mainAsset = loadVars.loadedAssetBundle.mainAsset;
								if (mainAsset == null)
								{
									Debug.LogError(string.Format("mainAsset in {0} not found", path));
									errorFlag = true;
								}
								else
								{
									this.setResLoaded(mainAsset);
								}
							}
						}
					}
				}
				if (!errorFlag)
				{
					loadVars.loadRefCount = 1;
					this.loadResStepDebug = (loadVars.loadResStep = SUCCESS_DYNAMIC);
					this.onLoadResSuccess();
				}
				else
				{
					// Unload(false) releases the bundle without destroying objects already taken
					// from it.
					if (loadVars.loadedAssetBundle != null)
					{
						loadVars.loadedAssetBundle.Unload(false);
						loadVars.loadedAssetBundle = null;
					}
					// For example, with three parents where the third fails, loadingParent is 2.
					// It is decremented to 1, then parents 1 and 0 are freed, and the failed
					// parent is never freed.
					if (loadVars.loadResStep == 1)
					{
						loadVars.loadingParent--;
						while (loadVars.loadingParent >= 0)
						{
							this.dependentParents[loadVars.loadingParent].freeRes();
							loadVars.loadingParent--;
						}
					}
					this.loadResStepDebug = (loadVars.loadResStep = FAIL_STEP);
					DynLoadedRes.loadResErrorFlag = true;
				}
			}
		}
		else if (loadVars.loadResStep == FAIL_STEP)
		{
			DynLoadedRes.loadResErrorFlag = true;
		}
		else if (this.isLoadResSuccess())
		{
			// A loaded resource gains a reference and reruns its success hook, while one still in
			// progress falls through unchanged.
			this.addLoadResRefCount();
			this.onLoadResSuccess();
		}
		yield break;
	}

	protected abstract void setResLoaded(UnityEngine.Object resDynLoaded);

	/// <summary>
	/// Only a successful resource is affected. At zero references a dynamic load clears the
	/// subclass value, destroys bundle-loaded objects through Unload(true), and returns to INIT so
	/// a later loadRes reloads it. A static load keeps its step. Every parent then loses one
	/// reference.
	/// </summary>
	public virtual void freeRes()
	{
		DynLoadedRes.LoadVars loadVars = this.getLoadVars();
		if (this.isLoadResSuccess())
		{
			loadVars.loadRefCount--;
			if (loadVars.loadRefCount <= 0)
			{
				if (loadVars.loadResStep == SUCCESS_DYNAMIC)
				{
					this.setResLoaded(null);
					if (this.dynLoadMethod == DynLoadedRes.DynLoadMethod.LOAD_ASSET_BUNDLE)
					{
						if (loadVars.loadedAssetBundle != null)
						{
							loadVars.loadedAssetBundle.Unload(true);
							loadVars.loadedAssetBundle = null;
						}
					}
					else if (this.dynLoadMethod == DynLoadedRes.DynLoadMethod.LOAD_RESOURCES)
					{
					}
					this.loadResStepDebug = (loadVars.loadResStep = INIT_STEP);
				}
				for (int i = 0; i < this.dependentParents.Length; i++)
				{
					this.dependentParents[i].freeRes();
				}
			}
		}
	}

	public virtual void addLoadResRefCount()
	{
		if (!this.isLoadResSuccess())
		{
			return;
		}
		DynLoadedRes.LoadVars loadVars = this.getLoadVars();
		loadVars.loadRefCount++;
	}

	public bool isLoadResSuccess()
	{
		int loadResStep = this.getLoadVars().loadResStep;
		return loadResStep == SUCCESS_STATIC || loadResStep == SUCCESS_DYNAMIC;
	}

	public bool isLoadResFinish()
	{
		return this.getLoadVars().loadResStep < 0;
	}

	public bool isLoadResInProgress()
	{
		return this.getLoadVars().loadResStep > 0;
	}

	protected virtual string wwwUrl()
	{
		return WWW.EscapeURL(string.Format(wwwUrlFormatStr, gameVersion, runtimePlatformDirParam, Application.unityVersion, this.assetPath));
	}

	/// <summary>
	/// Resources loads strip a leading "Assets/Resources/" and the extension, so
	/// "Assets/Resources/Ui/chest.prefab" gives "Ui/chest". Bundle loads strip "Assets/" and the
	/// extension and then prefix the platform directory and Unity version, so
	/// "Assets/Bundles/hero.bytes" ends in "Bundles/hero".
	/// </summary>
	protected virtual string resourcesLoadPath()
	{
		if (this.dynLoadMethod == DynLoadedRes.DynLoadMethod.LOAD_RESOURCES)
		{
			int start = this.assetPath.StartsWith("Assets/Resources/", StringComparison.InvariantCultureIgnoreCase) ? "Assets/Resources/".Length : 0;
			int end = this.assetPath.LastIndexOf('.');
			if (end < 0)
			{
				end = this.assetPath.Length;
			}
			return this.assetPath.Substring(start, end - start);
		}
		int bundleStart = 0;

		if (dynLoadMethod == DynLoadedRes.DynLoadMethod.LOAD_ASSET_BUNDLE)
		{
			bundleStart = this.assetPath.StartsWith("Assets/", StringComparison.InvariantCultureIgnoreCase) ? "Assets/".Length : 0;
			int bundleEnd = this.assetPath.LastIndexOf('.');
			if (bundleEnd < 0)
			{
				bundleEnd = this.assetPath.Length;
			}
			return string.Format(resourcesLoadPathFormatStr, runtimePlatformDirParam, Application.unityVersion, this.assetPath.Substring(bundleStart, bundleEnd - bundleStart));
		}
		return this.assetPath;
	}

	public enum DynLoadMethod
	{
		LOAD_RESOURCES,
		LOAD_ASSET_BUNDLE
	}

	protected abstract class LoadVars
	{
		public int loadRefCount;

		public int loadResStep;

		public int loadingParent;

		public AssetBundle loadedAssetBundle;
	}
}

public class DynLoadedResFreer : MonoBehaviour
{
	private const int DELAY_FRAME = 3;

	private static DynLoadedResFreer anyInstance;

	private List<DynLoadedRes> freeQueue;

	public DynLoadedResFreer()
	{
	}

	/// <summary>
	/// Lazily creates a GameObject that carries the freer and marks it DontDestroyOnLoad, so the
	/// same instance survives scene changes.
	/// </summary>
	public DynLoadedResFreer getInstance()
	{
		if (DynLoadedResFreer.anyInstance == null)
		{
			GameObject gameObject = new GameObject("DynLoadedResFreer");
			DynLoadedResFreer.anyInstance = gameObject.AddComponent<DynLoadedResFreer>();
			UnityEngine.Object.DontDestroyOnLoad(gameObject);
		}
		return DynLoadedResFreer.anyInstance;
	}

	public DynLoadedResFreer getExistingInstance()
	{
        return DynLoadedResFreer.anyInstance;
    }

	/// <summary>
	/// An instance placed in a scene claims the shared slot only if the slot is empty. The queue
	/// starts with null entries, two for each of the DELAY_FRAME iterations.
	/// </summary>
	private void Awake()
	{
		if (DynLoadedResFreer.anyInstance == null)
		{
			DynLoadedResFreer.anyInstance = this;
		}
		this.freeQueue = new List<DynLoadedRes>();
		for (int i = 0; i < DELAY_FRAME; i++)
		{
			this.freeQueue.Add(null);
			this.freeQueue.Add(null);
		}
	}

	/// <summary>
	/// Clears the shared slot only when it points at this instance, so destroying a second freer
	/// leaves the first one registered.
	/// </summary>
	private void OnDestroy()
	{
		if (DynLoadedResFreer.anyInstance == this)
		{
			DynLoadedResFreer.anyInstance = null;
		}
	}

	private void Update()
	{
		// With DELAY_FRAME entries or fewer in the queue, the component disables itself, which
		// stops further Update calls.
		if (this.freeQueue.Count <= DELAY_FRAME)
		{
			base.enabled = false;
			return;
		}
		int i;
		// Finds the index of the first null slot, or Count if there is none.
		for (i = 0; i < this.freeQueue.Count; i++)
		{
			if (this.freeQueue[i] == null)
			{
				break;
			}
		}
		if (i == 0 && this.freeQueue.Count <= DELAY_FRAME)
		{
			this.freeQueue.RemoveRange(0, i + 1);
			this.freeQueue.Add(null);
		}
	}
}

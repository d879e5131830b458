/*
 * Provides two concrete resource holders for the DynLoadedRes loading scheme, one typed to
 * SkinnedMeshRenderer and one to Transform. Each exposes its inspector reference through
 * resObjectRef, so a reference set in the inspector counts as a static load. Otherwise the
 * dynamically loaded result is kept in a per-instance LoadVars entry in the shared static
 * loadVarsDict. setResLoaded converts whatever the loader produced into the target type, and
 * getResLoaded returns the inspector reference when present, else the loaded one.
 */
using System;
using UnityEngine;

[AddComponentMenu("staticRes/DynLoadedSkinnedMeshRenderer")]
public class DynLoadedSkinnedMeshRenderer : DynLoadedComponent
{
	public SkinnedMeshRenderer resRef;

	public DynLoadedSkinnedMeshRenderer()
	{
	}

	protected override UnityEngine.Object resObjectRef
	{
		get
		{
			return this.resRef;
		}
		set
		{
			this.resRef = (SkinnedMeshRenderer)value;
		}
	}

	protected override Type resType
	{
		get
		{
			return typeof(SkinnedMeshRenderer);
		}
	}

	/// <summary>
	/// Creates this instance's entry on first use. getLoadVarsSkinnedMeshRenderer reads the same
	/// entry back, so both methods must create the same LoadVars subclass or the cast there throws.
	/// </summary>
	protected override DynLoadedRes.LoadVars getLoadVars()
	{
		DynLoadedRes.LoadVars loadVars = null;
		if (!DynLoadedRes.loadVarsDict.TryGetValue(this, out loadVars))
		{
			loadVars = new DynLoadedSkinnedMeshRenderer.LoadVarsSkinnedMeshRenderer();
			DynLoadedRes.loadVarsDict.Add(this, loadVars);
		}
		return loadVars;
	}

	private DynLoadedSkinnedMeshRenderer.LoadVarsSkinnedMeshRenderer getLoadVarsSkinnedMeshRenderer()
	{
		DynLoadedRes.LoadVars loadVars = null;
		if (!DynLoadedRes.loadVarsDict.TryGetValue(this, out loadVars))
		{
			DynLoadedSkinnedMeshRenderer.LoadVarsSkinnedMeshRenderer loadVarsSkinnedMeshRenderer = new DynLoadedSkinnedMeshRenderer.LoadVarsSkinnedMeshRenderer();
			DynLoadedRes.loadVarsDict.Add(this, loadVarsSkinnedMeshRenderer);
			return loadVarsSkinnedMeshRenderer;
		}
		return (DynLoadedSkinnedMeshRenderer.LoadVarsSkinnedMeshRenderer)loadVars;
	}

	/// <summary>
	/// A SkinnedMeshRenderer is stored directly, while a Component or GameObject is searched with
	/// GetComponent, which yields null when none is attached. freeRes passes null, which fails
	/// every type test and reaches the final cast, clearing the stored value.
	/// </summary>
	protected override void setResLoaded(UnityEngine.Object resDynLoaded)
	{
		DynLoadedSkinnedMeshRenderer.LoadVarsSkinnedMeshRenderer loadVarsSkinnedMeshRenderer = this.getLoadVarsSkinnedMeshRenderer();
		if (resDynLoaded is SkinnedMeshRenderer)
		{
			loadVarsSkinnedMeshRenderer.resLoaded = (SkinnedMeshRenderer)resDynLoaded;
		}
		else if (resDynLoaded is Component)
		{
			loadVarsSkinnedMeshRenderer.resLoaded = ((Component)resDynLoaded).GetComponent<SkinnedMeshRenderer>();
		}
		else if (resDynLoaded is GameObject)
		{
			loadVarsSkinnedMeshRenderer.resLoaded = ((GameObject)resDynLoaded).GetComponent<SkinnedMeshRenderer>();
		}
		else
		{
			loadVarsSkinnedMeshRenderer.resLoaded = (SkinnedMeshRenderer)resDynLoaded;
		}
	}

	/// <summary>
	/// The inspector reference takes precedence, and the dictionary value is read only when it is
	/// unset.
	/// </summary>
	public SkinnedMeshRenderer getResLoaded()
	{
		if (this.resRef != null)
		{
			return this.resRef;
		}
		return this.getLoadVarsSkinnedMeshRenderer().resLoaded;
	}

	/// <summary>
	/// Adds the typed loaded result to the base bookkeeping of step, reference count, parent index
	/// and asset bundle.
	/// </summary>
	protected class LoadVarsSkinnedMeshRenderer : DynLoadedRes.LoadVars
	{
		public SkinnedMeshRenderer resLoaded;

		public LoadVarsSkinnedMeshRenderer()
		{
		}
	}
}

[AddComponentMenu("staticRes/DynLoadedTransform")]
public class DynLoadedTransform : DynLoadedComponent
{
	public Transform resRef;

	private Transform resLoaded;

	public DynLoadedTransform()
	{
	}

	protected override UnityEngine.Object resObjectRef
	{
		get
		{
			return this.resRef;
		}
		set
		{
			this.resRef = (Transform)value;
		}
	}

	protected override Type resType
	{
		get
		{
			return typeof(Transform);
		}
	}

	protected override DynLoadedRes.LoadVars getLoadVars()
	{
		DynLoadedRes.LoadVars loadVars = null;
		if (!DynLoadedRes.loadVarsDict.TryGetValue(this, out loadVars))
		{
			loadVars = new DynLoadedTransform.LoadVarsTransform();
			DynLoadedRes.loadVarsDict.Add(this, loadVars);
		}
		return loadVars;
	}

	private DynLoadedTransform.LoadVarsTransform getLoadVarsTransform()
	{
		DynLoadedRes.LoadVars loadVars = null;
		if (!DynLoadedRes.loadVarsDict.TryGetValue(this, out loadVars))
		{
			DynLoadedTransform.LoadVarsTransform loadVarsTransform = new DynLoadedTransform.LoadVarsTransform();
			DynLoadedRes.loadVarsDict.Add(this, loadVarsTransform);
			return loadVarsTransform;
		}
		return (DynLoadedTransform.LoadVarsTransform)loadVars;
	}

	/// <summary>
	/// Any Component or GameObject is reduced to its own Transform, so a non-null loaded object
	/// always yields a value here. The null passed by freeRes clears it.
	/// </summary>
	protected override void setResLoaded(UnityEngine.Object resDynLoaded)
	{
		DynLoadedTransform.LoadVarsTransform loadVarsTransform = this.getLoadVarsTransform();
		if (resDynLoaded is Transform)
		{
			loadVarsTransform.resLoaded = (Transform)resDynLoaded;
		}
		else if (resDynLoaded is Component)
		{
			loadVarsTransform.resLoaded = ((Component)resDynLoaded).transform;
		}
		else if (resDynLoaded is GameObject)
		{
			loadVarsTransform.resLoaded = ((GameObject)resDynLoaded).transform;
		}
		else
		{
			loadVarsTransform.resLoaded = (Transform)resDynLoaded;
		}
	}

	public Transform getResLoaded()
	{
		if (this.resRef != null)
		{
			return this.resRef;
		}
		return this.getLoadVarsTransform().resLoaded;
	}

	protected class LoadVarsTransform : DynLoadedRes.LoadVars
	{
		public Transform resLoaded;

		public LoadVarsTransform()
		{
		}
	}
}

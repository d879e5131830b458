/*
 * Follows the DynLoadedAnimation pattern for a Renderer. If resRef is set it wins; otherwise
 * setResLoaded reduces the loaded object to its Renderer and stores it in this instance's
 * LoadVarsRenderer entry in loadVarsDict.
 */
using UnityEngine;

[AddComponentMenu("staticRes/DynLoadedRenderer")]
public class DynLoadedRenderer : DynLoadedComponent
{
    public Renderer resRef;

    protected override Object resObjectRef { get { return resRef; } set { resRef = value as Renderer; } }
    protected override System.Type resType { get { return typeof(Renderer); } }

    /// <summary>
    /// Lazily adds a LoadVarsRenderer for this instance, so both getters share one entry of the
    /// type that getLoadVarsRenderer casts to.
    /// </summary>
    protected override LoadVars getLoadVars()
    {
        LoadVars loadVars;
        if (!loadVarsDict.TryGetValue(this, out loadVars))
        {
            loadVars = new LoadVarsRenderer();
            loadVarsDict.Add(this, loadVars);
        }
        return loadVars;
    }

    private LoadVarsRenderer getLoadVarsRenderer()
    {
        LoadVars loadVars;
        if (!loadVarsDict.TryGetValue(this, out loadVars))
        {
            LoadVarsRenderer loadVarsRenderer = new LoadVarsRenderer();
            loadVarsDict.Add(this, loadVarsRenderer);
            return loadVarsRenderer;
        }
        return loadVars as LoadVarsRenderer;
    }

    protected override void setResLoaded(Object resDynLoaded)
    {
        LoadVarsRenderer loadVarsRenderer = getLoadVarsRenderer();
        // A Renderer is matched before the general Component case. A Component or GameObject
        // yields its attached renderer, and anything else, including null, stores null.
        if (resDynLoaded is Renderer)
        {
            loadVarsRenderer.resLoaded = resDynLoaded as Renderer;
        }
        else if (resDynLoaded is Component)
        {
            loadVarsRenderer.resLoaded = (resDynLoaded as Component).renderer;
        }
        else if (resDynLoaded is GameObject)
        {
            loadVarsRenderer.resLoaded = (resDynLoaded as GameObject).renderer;
        }
        else
        {
            loadVarsRenderer.resLoaded = resDynLoaded as Renderer;
        }
    }

    /// <summary>
    /// Falls back to the loaded renderer, which stays null until setResLoaded runs.
    /// </summary>
    public Renderer getResLoaded()
    {
        if (resRef != null)
        {
            return resRef;
        }
        return getLoadVarsRenderer().resLoaded;
    }

    protected class LoadVarsRenderer : LoadVars
    {
        public Renderer resLoaded = null;
    }
}

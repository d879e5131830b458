/*
 * Specializes DynLoadedRes for an Animation. Either resRef is set directly, or a loaded object is
 * reduced to its Animation and kept in this instance's LoadVarsAnimation entry in loadVarsDict.
 * getResLoaded prefers resRef and falls back to the loaded one.
 */
using UnityEngine;

[AddComponentMenu("staticRes/DynLoadedAnimation")]
public class DynLoadedAnimation : DynLoadedComponent
{
    public Animation resRef;

    protected override Object resObjectRef { get { return resRef; } set { resRef = value as Animation; } }
    protected override System.Type resType { get { return typeof(Animation); } }

    /// <summary>
    /// Creates this instance's entry as a LoadVarsAnimation on first use, so the cast in
    /// getLoadVarsAnimation finds the right type.
    /// </summary>
    protected override LoadVars getLoadVars()
    {
        LoadVars loadVars;
        if (!loadVarsDict.TryGetValue(this, out loadVars))
        {
            loadVars = new LoadVarsAnimation();
            loadVarsDict.Add(this, loadVars);
        }
        return loadVars;
    }

    private LoadVarsAnimation getLoadVarsAnimation()
    {
        LoadVars loadVars;
        if (!loadVarsDict.TryGetValue(this, out loadVars))
        {
            LoadVarsAnimation loadVarsAnimation = new LoadVarsAnimation();
            loadVarsDict.Add(this, loadVarsAnimation);
            return loadVarsAnimation;
        }
        return loadVars as LoadVarsAnimation;
    }

    protected override void setResLoaded(Object resDynLoaded)
    {
        LoadVarsAnimation loadVarsAnimation = getLoadVarsAnimation();
        // Animation is tested before Component because an Animation is itself a Component. Other
        // types, including null, store null.
        if (resDynLoaded is Animation)
        {
            loadVarsAnimation.resLoaded = resDynLoaded as Animation;
        }
        else if (resDynLoaded is Component)
        {
            loadVarsAnimation.resLoaded = (resDynLoaded as Component).animation;
        }
        else if (resDynLoaded is GameObject)
        {
            loadVarsAnimation.resLoaded = (resDynLoaded as GameObject).animation;
        }
        else
        {
            loadVarsAnimation.resLoaded = resDynLoaded as Animation;
        }
    }

    /// <summary>
    /// Returns null until resRef is assigned or setResLoaded has stored an Animation.
    /// </summary>
    public Animation getResLoaded()
    {
        if (resRef != null)
        {
            return resRef;
        }
        return getLoadVarsAnimation().resLoaded;
    }

    protected class LoadVarsAnimation : LoadVars
    {
        public Animation resLoaded = null;
    }
}

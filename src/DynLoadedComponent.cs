/*
 * An abstract base that adds nothing to DynLoadedRes; DynLoadedAnimation and DynLoadedRenderer
 * derive from it.
 */
using UnityEngine;

public abstract class DynLoadedComponent : DynLoadedRes
{
}

using UnityEngine;

/// <summary>
/// Shared list of component groups (asset), drawn inside a GUIMain group (_shareGUIComponentGroupData)
/// or as a non-freezable overlay (NonFreezableGUIComponentGroup._guiComponentGroupData).
/// </summary>
public class GUIComponentGroupData : ScriptableObject
{
	public GUIMain.GUIComponentGroup[] _componentGroupdList;
}

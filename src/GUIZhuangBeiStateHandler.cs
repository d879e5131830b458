/*
 * Declares a GUI state handler that adds no members of its own.
 */
using UnityEngine;

public class GUIZhuangBeiStateHandler : GUIStateHandler {
	
}

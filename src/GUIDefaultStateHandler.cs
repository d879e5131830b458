/*
 * Minimal state handler whose only behaviour is reporting the name "Default".
 */
using UnityEngine;

public class GUIDefaultStateHandler : GUIStateHandler
{
	public override string getName()
	{
		return "Default";
	}
}

/*
 * Declares a tutor handler that adds nothing to GUITutorBaseHandler.
 */
using UnityEngine;

public class GUITutorUpQualityStateHandler : GUITutorBaseHandler
{
}

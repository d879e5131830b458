/*
 * Reads GUIMain's layout fields to find, list and tap what is on screen, and to report popups.
 * FindComponent turns a group name, component name and list index into a screen rect by adding up
 * the offsets of enclosing groups, nested shared groups included. TapComponent taps the centre of
 * that rect, and ShowGame prints the visible groups the same way. AfterFrame runs at the end of
 * each frame and compares the top popup with the one seen last time.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Host
{
	// What the player sees of the game's GUIMain: where a component is drawn, what is shown, popups.
	public partial class Runner
	{
		/// <summary>
		/// Private list of queued popups; its first entry is taken as the one showing.
		/// </summary>
		static readonly FieldInfo popupListField = typeof(GUIPopupStateHandler).GetField("_popupInfoList", BindingFlags.NonPublic | BindingFlags.Instance);
		/// <summary>
		/// The popup seen last frame, compared by reference so each appearance prints once.
		/// </summary>
		PopupInfo shownPopup;

		partial void TapComponent(string[] parts, ref bool found)
		{
			Rect rect;
			// Expects "tap group component [index]"; a bad index makes int.Parse throw, which
			// Execute reports as a bad command.
			if (parts.Length < 3 || !FindComponent(parts[1], parts[2], parts.Length > 3 ? int.Parse(parts[3]) : 0, out rect))
			{
				return;
			}
			found = true;
			// Centre of the rect: x 100, width 60, y 40, height 20 taps at 130, 50.
			EngineHost.Tap(rect.x + rect.width / 2, rect.y + rect.height / 2);
			// Three frames let the tap be handled before the next command runs.
			Frames(3);
		}

		// The screen rect of a visible component: overlays first while they freeze the rest, as GUIMain draws them.
		public static bool FindComponent(string groupName, string componentName, int listIndex, out Rect rect)
		{
			rect = new Rect();
			GUIMain gui = GUIMain.Instance;
			if (gui == null)
			{
				return false;
			}
			if (gui._freezeGUI)
			{
				foreach (GUIMain.NonFreezableGUIComponentGroup overlay in gui._nonFreezableComponentGroupList)
				{
					if (overlay._visible && overlay._guiComponentGroupData != null
						&& Find(overlay._guiComponentGroupData._componentGroupdList, 0, 0, groupName, componentName, listIndex, ref rect))
					{
						return true;
					}
				}
			}
			// A lesson's overlay passes taps on the component it points at through to the screen below.
			return Find(gui._guiComponentGroupList, 0, 0, groupName, componentName, listIndex, ref rect);
		}

		/// <summary>
		/// x and y are the summed offsets of the groups enclosing this array.
		/// </summary>
		static bool Find(GUIMain.GUIComponentGroup[] groups, float x, float y, string groupName, string componentName, int listIndex, ref Rect rect)
		{
			if (groups == null)
			{
				return false;
			}
			foreach (GUIMain.GUIComponentGroup group in groups)
			{
				if (!group._visible)
				{
					continue;
				}
				float gx = x + group._groupRect.x, gy = y + group._groupRect.y;
				// Shared data is searched before the name check, so a match inside any visible
				// group counts, placed relative to that group.
				if (group._shareGUIComponentGroupData != null
					&& Find(group._shareGUIComponentGroupData._componentGroupdList, gx, gy, groupName, componentName, listIndex, ref rect))
				{
					return true;
				}
				if (group._groupName != groupName)
				{
					continue;
				}
				foreach (GUIMain.GUIComponent component in group._guiComponentList)
				{
					if (component._visible && component._name == componentName)
					{
						rect = component._rect;
						rect.x += gx;
						rect.y += gy;
						if (group._listItemGroup)
						{
							// Item n is shifted n times the per-item step: a step of 80 down and
							// index 2 add 160 to y; the index is not checked against the item
							// count.
							rect.x += listIndex * group._listItemDetail._nextItemDeltaX;
							rect.y += listIndex * group._listItemDetail._nextItemDeltaY;
						}
						// The first visible match wins.
						return true;
					}
				}
			}
			return false;
		}

		partial void ShowGame()
		{
			GUIMain gui = GUIMain.Instance;
			if (gui == null)
			{
				return;
			}
			GUIStateHandler root = gui._eventHandler;
			if (root != null)
			{
				// Names the active sub-handler when there is one, else the root.
				Print("screen: " + (root.CurStateHandler != null ? root.CurStateHandler.GetType().Name : root.GetType().Name));
			}
			List<GUIMain.GUIComponentGroup[]> lists = new List<GUIMain.GUIComponentGroup[]>();
			lists.Add(gui._guiComponentGroupList);
			foreach (GUIMain.NonFreezableGUIComponentGroup overlay in gui._nonFreezableComponentGroupList)
			{
				// GUIMain draws an overlay only while it freezes the screen below.
				if (gui._freezeGUI && overlay._visible && overlay._guiComponentGroupData != null)
				{
					lists.Add(overlay._guiComponentGroupData._componentGroupdList);
				}
			}
			foreach (GUIMain.GUIComponentGroup[] groups in lists)
			{
				ShowGroups(groups, "  ");
			}
		}

		void ShowGroups(GUIMain.GUIComponentGroup[] groups, string indent)
		{
			foreach (GUIMain.GUIComponentGroup group in groups)
			{
				if (!group._visible)
				{
					continue;
				}
				List<string> names = new List<string>();
				foreach (GUIMain.GUIComponent component in group._guiComponentList)
				{
					if (component._visible)
					{
						// Printed as name(disabled):type.
						names.Add(component._name + (component._disabled ? "(disabled)" : "") + ":" + component._type);
					}
				}
				// List groups show " xN" with their current item count.
				string list = group._listItemGroup ? " x" + group._listItemDetail._curItemCount : "";
				Print(indent + "group " + group._groupName + list + ": " + string.Join(" ", names));
				if (group._shareGUIComponentGroupData != null)
				{
					ShowGroups(group._shareGUIComponentGroupData._componentGroupdList, indent + "  ");
				}
			}
		}

		// Prints a popup when it comes up: its text and its buttons.
		partial void AfterFrame()
		{
			GUIPopupStateHandler popups = GUIPopupStateHandler.Instance;
			List<PopupInfo> list = popups != null ? popupListField.GetValue(popups) as List<PopupInfo> : null;
			PopupInfo top = list != null && list.Count > 0 ? list[0] : null;
			// A closed popup resets shownPopup to null, so the same popup printing again on
			// reopening is expected.
			if (top != shownPopup && top != null)
			{
				Print("popup: " + top._tips + " [" + top._btnType1 + " " + top._btnType2 + "]");
			}
			shownPopup = top;
		}
	}
}

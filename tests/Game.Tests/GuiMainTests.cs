/*
 * Builds a small GUIMain scene by hand and checks that the host's tap commands reach the root
 * GUIStateHandler. StartScene registers a scene whose setup makes a GUIMain with three groups and
 * two visible sets, points its event handler at a RecordingHandler, and starts a Runner in that
 * scene. The handler and gui fields are filled only by that setup, so they can be used only after
 * StartScene. Each test picks a visible set and compares the handler's list of presses.
 */
using System.Collections.Generic;
using System.IO;
using Host;
using UnityEngine;
using Xunit;

// GUIMain as the program joins it: a scene's layout, its root handler, the host's taps.
public class GuiMainTests
{
	/// <summary>
	/// Records each press as "button group/component" or "item group/component index" and returns
	/// true for every one, so a test can compare both the targets and the order of presses.
	/// </summary>
	class RecordingHandler : GUIStateHandler
	{
		public List<string> pressed = new List<string>();

		public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
		{
			pressed.Add("button " + componentGroup._groupName + "/" + component._name);
			return true;
		}

		public override bool onListItemPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
		{
			pressed.Add("item " + componentGroup._groupName + "/" + component._name + " " + listItemIndex);
			return true;
		}
	}

	static GUIMain.GUIComponent Component(string name, GUIMain.GUIComponent.ComponentType type, float x, float y)
	{
		GUIMain.GUIComponent component = new GUIMain.GUIComponent();
		component._name = name;
		component._type = type;
		component._rect = new Rect(x, y, 100, 40);
		component._texturePathList = new[] { "a", "b" };
		component._texture2DList = new Texture2D[2];
		return component;
	}

	static GUIMain.GUIComponentGroup Group(string name, float x, float y, params GUIMain.GUIComponent[] components)
	{
		GUIMain.GUIComponentGroup group = new GUIMain.GUIComponentGroup();
		group._groupName = name;
		group._groupRect = new Rect(x, y, 400, 300);
		group._listItemDetail = new GUIMain.ListItemDetail();
		group._guiComponentList = components;
		return group;
	}

	static GUIMain.visibleGUIComponentGroup Set(string name, params string[] groups)
	{
		GUIMain.visibleGUIComponentGroup set = new GUIMain.visibleGUIComponentGroup();
		set._name = name;
		set._guiComponentGroupNameList = groups;
		set._pendingGuiComponentGroupNameList = new string[0];
		return set;
	}

	RecordingHandler handler;
	GUIMain gui;

	Runner StartScene()
	{
		EngineHost.RegisterScene("GuiTest", () =>
		{
			GameObject go = new GameObject("GUIMain");
			handler = go.AddComponent<RecordingHandler>();
			gui = go.AddComponent<GUIMain>();
			gui._guiSkin = new GUISkin();
			gui._guiSkin.customStyles = new GUIStyle[12];
			for (int i = 0; i < 12; i++) gui._guiSkin.customStyles[i] = new GUIStyle();
			gui._eventHandler = handler;
			// Placed at x 500 so its 400-wide rect stays clear of the menu group, which spans x 10
			// to 410; rows are 50 apart with four items, so "tap list row 2" names the third row
			// and reports index 2.
			GUIMain.GUIComponentGroup list = Group("list", 500, 100, Component("row", GUIMain.GUIComponent.ComponentType.LIST_ITEM, 0, 0));
			list._listItemGroup = true;
			list._listItemDetail._verticalScroll = true;
			list._listItemDetail._nextItemDeltaY = 50;
			list._listItemDetail._curItemCount = 4;
			gui._guiComponentGroupList = new[] {
				Group("menu", 10, 10, Component("btnOk", GUIMain.GUIComponent.ComponentType.BUTTON, 20, 30)),
				Group("other", 10, 400, Component("btnOk", GUIMain.GUIComponent.ComponentType.BUTTON, 0, 0)),
				list };
			gui._visibleComponentGroupList = new[] { Set("Main", "menu", "list"), Set("Other", "other") };
			gui._nonFreezableComponentGroupList = new GUIMain.NonFreezableGUIComponentGroup[0];
		});
		Runner runner = new Runner(new StringWriter());
		// The null second argument starts without a server URL, and the third names the registered
		// scene to start in.
		runner.Start(Path.Combine(Path.GetTempPath(), "gui-test"), null, "GuiTest");
		return runner;
	}

	[Fact]
	public void TapsReachTheRootHandlerWithGroupComponentAndListIndex()
	{
		Runner runner = StartScene();
		gui.setVisibleComponentGroup("Main");
		runner.Execute("tap menu btnOk");
		runner.Execute("tap list row 2");
		Assert.Equal(new[] { "button menu/btnOk", "item list/row 2" }, handler.pressed);
	}

	[Fact]
	public void OnlyTheGroupsOfTheNamedSetAreShownAndPressable()
	{
		Runner runner = StartScene();
		gui.setVisibleComponentGroup("Other");
		Assert.True(runner.Execute("tap other btnOk"));
		// Lands on menu's btnOk: group 10,10 plus component 20,30 gives x 30 to 130 and y 40 to
		// 80. With only "Other" visible, the tap must record nothing.
		runner.Execute("tapat 80 60");
		Assert.False(gui.getGUIComponentGroup("menu")._visible);
		Assert.Equal(new[] { "button other/btnOk" }, handler.pressed);
	}
}

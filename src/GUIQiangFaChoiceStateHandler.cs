/*
 * Menu state that routes its three buttons to other GUI states. The two upgrade buttons attach a
 * GUICangKuStateHandler to this GameObject and switch to it with a filter parameter, and
 * btnCompound does the same with GUICompoundStateHandler and no parameter. It also serves as a
 * popup handler that accepts every button.
 */
using UnityEngine;

public class GUIQiangFaChoiceStateHandler : GUIStateHandler, PopupHandler
{
    public GUIQiangFaChoiceStateHandler()
    {
    }

    public override void init()
    {
    }

    public override string getName()
    {
        return "QiangFaChoice";
    }

    public override void leaveState()
    {
    }

    public override void enterState(EnterStateParam param)
    {
    }

    public bool onPopupButtonPressed(string popupId, PopupButtonType buttonClicked)
    {
        if (popupId == "unEmbed")
        {
            // do nothing
            return true;
        }
        return true;
    }

    public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        var groupName = componentGroup._groupName;
        var componentName = component._name;

        if (groupName == "qiangFaChoice")
        {
            if (componentName == "btnUpRobot")
            {
                var eventHandler = GUIMainEventHandler.Instance;
                GUIStateHandler nextStateHandler = GUIStateHandler.attachComponentTo<GUICangKuStateHandler>(gameObject);
                // Robots and weapons enter the same state; only _stringParam differs, btnWuJiang
                // here and btnWuQi below, and _isFilterUpLevel is set in both.
                EnterStateFilterQiangFaParam param = new EnterStateFilterQiangFaParam();
                param._stringParam = "btnWuJiang";
                param._isFilterUpLevel = true;
                eventHandler.updateState(nextStateHandler, param);

                return true;
            }
            else if (componentName == "btnUpWeapon")
            {
                var eventHandler = GUIMainEventHandler.Instance;
                GUIStateHandler nextStateHandler = GUIStateHandler.attachComponentTo<GUICangKuStateHandler>(gameObject);
                EnterStateFilterQiangFaParam param = new EnterStateFilterQiangFaParam();
                param._stringParam = "btnWuQi";
                param._isFilterUpLevel = true;
                eventHandler.updateState(nextStateHandler, param);

                return true;
            }
            else if (componentName == "btnCompound")
            {
                var eventHandler = GUIMainEventHandler.Instance;
                GUIStateHandler nextStateHandler = GUIStateHandler.attachComponentTo<GUICompoundStateHandler>(gameObject);
                // No parameter object is passed when entering the compound state.
                eventHandler.updateState(nextStateHandler, null);

                return true;
            }
        }

        return false;
    }

    public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        var groupName = componentGroup._groupName;
        var componentName = component._name;
        var rect = component._rect;

        if (groupName == "qiangFaLeftPanelCard")
        {
        }

        // Returning false reports no component as handled here, the qiangFaLeftPanelCard branch
        // included.
        return false;
    }
}

/*
 * Keeps a queue of popup messages and draws only the front one through GUIMain's dummy-draw
 * callbacks for the popupBg, popupTips and popupImg groups. addPopup queues a popup or replaces
 * the front one, and setPopup(true) then freezes every group but Popup, arms an auto-dismiss
 * countdown for popups without buttons and restarts the image animation clock. Update counts that
 * countdown down and calls removePopup, which also runs when a button click is accepted. Every
 * removal ends in setPopup, either for the new front popup or to unfreeze the GUI when the queue
 * is empty. init must run before the queue methods or drawing, because it creates the list and the
 * texture slots.
 */
using System.Collections.Generic;
using UnityEngine;

public class GUIPopupStateHandler : GUIStateHandler
{
    /// <summary>
    /// Set by the first instance to wake; later instances destroy their own GameObject, and the
    /// field is cleared only when that same instance is destroyed.
    /// </summary>
    private static GUIPopupStateHandler _instance;
    /// <summary>
    /// Normal and pressed backgrounds for up to two buttons: slots 0 and 1 for the first button, 2
    /// and 3 for the second. They are filled by the btnTextureList component while drawing.
    /// </summary>
    private Texture2D[] _btnTextureList;
    /// <summary>
    /// Index 0 is the popup on screen; the rest wait in arrival order.
    /// </summary>
    private List<PopupInfo> _popupInfoList;
    private AnimationCurve _animCurve;
    /// <summary>
    /// Realtime at which the current image popup started animating; the img component measures
    /// elapsed time from it.
    /// </summary>
    public float _animCurveTime;
    /// <summary>
    /// Seconds left before the front popup closes itself; a value of zero or below means no
    /// countdown is running.
    /// </summary>
    private float _dismissTime = -1.0f;

    public static GUIPopupStateHandler Instance
    {
        get { return _instance; }
    }

    void Awake()
    {
        if (_instance != null)
        {
            GameObject.Destroy(gameObject);
            return;
        }

        _instance = this;
    }

    void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }

    void Update()
    {
        // Once the countdown crosses below zero it fires once and stays negative. For example, a
        // popup with _dismissTime 3 is removed on the first frame after about three seconds of
        // deltaTime.
        if (_dismissTime > 0.0f)
        {
            _dismissTime -= Time.deltaTime;

            if (_dismissTime < 0.0f)
            {
                removePopup();
            }
        }
    }

    public override void init()
    {
        _btnTextureList = new Texture2D[4];
        _popupInfoList = new List<PopupInfo>();
        // The image starts 400 px above the group, reaches y = 100 at half a second and holds
        // there until 2 s, after which the img component stops drawing it.
        _animCurve = new AnimationCurve(new Keyframe(0, -400), new Keyframe(0.5f, 100), new Keyframe(2, 100));
    }

    public bool hasPopup()
    {
        // Returns false before init has created the list.
        return _popupInfoList != null && _popupInfoList.Count > 0;
    }

    public override string getName()
    {
        return "Popup";
    }

    public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        var groupName = componentGroup._groupName;
        var componentName = component._name;

        if (groupName == "popupTips")
        {
            PopupButtonType buttonClicked = PopupButtonType.NONE;
            // Clicks always apply to the front popup only.
            PopupInfo popupInfo = _popupInfoList.Count > 0 ? _popupInfoList[0] : null;

            if (popupInfo != null)
            {
                // btn1 and btn3 are the two buttons of a two-button popup, while btn2 is the lone
                // button of a one-button popup, so btn1 and btn2 both report the first button
                // type.
                if (componentName == "btn1")
                {
                    buttonClicked = popupInfo._btnType1;
                }
                else if (componentName == "btn2")
                {
                    buttonClicked = popupInfo._btnType1;
                }
                else if (componentName == "btn3")
                {
                    buttonClicked = popupInfo._btnType2;
                }

                if (buttonClicked != PopupButtonType.NONE)
                {
                    // A popup without a handler closes on any button. With a handler it closes
                    // only when onPopupButtonPressed returns true, so the handler can keep it
                    // open.
                    if (popupInfo._handler == null || popupInfo._handler.onPopupButtonPressed(popupInfo._popupId, buttonClicked))
                    {
                        removePopup();
                    }
                }
            }

            // The click is consumed for this group even when no popup or no button matched.
            return true;
        }

        return false;
    }

    public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        var groupName = componentGroup._groupName;
        var componentName = component._name;
        var rect = component._rect;

        if (groupName == "popupBg")
        {
            if (componentName == "bg")
            {
                // The group is ended and the matrix reset so the backdrop covers the real screen
                // in pixels. The group is then reopened with the group's rect so the caller's
                // Begin/End pairing stays balanced.
                GUI.EndGroup();
                var originMatrix = GUI.matrix;
                GUI.matrix = Matrix4x4.identity;
                var renderRect = rect;
                renderRect.x = renderRect.y = 0;
                renderRect.width = Screen.width;
                renderRect.height = Screen.height;
                GUI.DrawTexture(renderRect, component._texture2DList[0]);
                GUI.matrix = originMatrix;
                GUI.BeginGroup(componentGroup._groupRect);

                return true;
            }
        }
        else if (groupName == "popupTips")
        {
            // With an empty queue the group draws nothing and the GUI is unfrozen on each such
            // draw call.
            PopupInfo popupInfo = _popupInfoList.Count > 0 ? _popupInfoList[0] : null;

            if (popupInfo == null)
            {
                setPopup(false);
                return true;
            }

            if (componentName == "scaleBg")
            {
                Texture2D texture = component._texture2DList[1];
                GUIMain.Instance.drawScaleTexture(rect, texture);

                return true;
            }
            else if (componentName == "tips")
            {
                if (popupInfo._tips != null)
                {
                    GUI.Label(rect, popupInfo._tips);
                }

                return true;
            }
            else if (componentName == "btnTextureList")
            {
                // Each button type owns two consecutive textures in the component's list, normal
                // then pressed, at index (type - 1) * 2; a type with value 3 uses textures 4 and
                // 5. The buttons below read these slots, so they show what was stored the last
                // time this component was drawn.
                if (popupInfo._btnType1 != PopupButtonType.NONE && popupInfo._btnType2 != PopupButtonType.NONE)
                {
                    int buttonIndex = (int)popupInfo._btnType1 - 1;
                    _btnTextureList[0] = component._texture2DList[buttonIndex * 2 + 0];
                    _btnTextureList[1] = component._texture2DList[buttonIndex * 2 + 1];

                    buttonIndex = (int)popupInfo._btnType2 - 1;
                    _btnTextureList[2] = component._texture2DList[buttonIndex * 2 + 0];
                    _btnTextureList[3] = component._texture2DList[buttonIndex * 2 + 1];
                }
                else if (popupInfo._btnType1 != PopupButtonType.NONE)
                {
                    int buttonIndex = (int)popupInfo._btnType1 - 1;
                    _btnTextureList[0] = component._texture2DList[buttonIndex * 2 + 0];
                    _btnTextureList[1] = component._texture2DList[buttonIndex * 2 + 1];
                    _btnTextureList[2] = null;
                    _btnTextureList[3] = null;
                }
                else
                {
                    _btnTextureList[0] = null;
                    _btnTextureList[1] = null;
                    _btnTextureList[2] = null;
                    _btnTextureList[3] = null;
                }

                return true;
            }
            else if (componentName == "btn1")
            {
                // Drawn only for two-button popups. A click is forwarded to onButtonPressed with
                // this component, whose name selects the button type.
                if (popupInfo._btnType1 != PopupButtonType.NONE && popupInfo._btnType2 != PopupButtonType.NONE)
                {
                    var guiStyle = GUIMain.Instance.getGUIStyle();
                    guiStyle.normal.background = _btnTextureList[0];
                    guiStyle.active.background = _btnTextureList[1];

                    if (GUI.Button(rect, string.Empty, guiStyle))
                    {
                        GUIMain.Instance.playButtonSound();
                        onButtonPressed(componentGroup, listItemIndex, component); 
                    }
                }

                return true;
            }
            else if (componentName == "btn2")
            {
                // Shown only when the popup has a first button and no second one.
                if (popupInfo._btnType1 != PopupButtonType.NONE && popupInfo._btnType2 == PopupButtonType.NONE)
                {
                    var guiStyle = GUIMain.Instance.getGUIStyle();
                    guiStyle.normal.background = _btnTextureList[0];
                    guiStyle.active.background = _btnTextureList[1];

                    if (GUI.Button(rect, string.Empty, guiStyle))
                    {
                        GUIMain.Instance.playButtonSound();
                        onButtonPressed(componentGroup, listItemIndex, component);
                    }
                }

                return true;
            }
            else if (componentName == "btn3")
            {
                if (popupInfo._btnType1 != PopupButtonType.NONE && popupInfo._btnType2 != PopupButtonType.NONE)
                {
                    var guiStyle = GUIMain.Instance.getGUIStyle();
                    guiStyle.normal.background = _btnTextureList[2];
                    guiStyle.active.background = _btnTextureList[3];

                    if (GUI.Button(rect, string.Empty, guiStyle))
                    {
                        GUIMain.Instance.playButtonSound();
                        onButtonPressed(componentGroup, listItemIndex, component);
                    }
                }

                return true;
            }
        }
        else if (groupName == "popupImg")
        {
            PopupInfo popupInfo = _popupInfoList.Count > 0 ? _popupInfoList[0] : null;

            if (popupInfo == null)
            {
                setPopup(false);
                return true;
            }
            
            // A negative image index means the popup has no image, so nothing in this group is
            // drawn.
            if (popupInfo._imgIndex < 0)
            {
                return true;
            }

            if (componentName == "img")
            {
                // Indices past the end of the texture list draw nothing.
                if (popupInfo._imgIndex < component._texture2DList.Length)
                {
                    // Elapsed realtime since setPopup armed the animation; from 2 s onward the
                    // image is no longer drawn.
                    float animCurveTime = Time.realtimeSinceStartup - _animCurveTime;
                    if (animCurveTime >= 2.0f)
                    {
                        return true;
                    }

                    rect.y = _animCurve.Evaluate(animCurveTime);
                    GUI.DrawTexture(rect, component._texture2DList[popupInfo._imgIndex]);
                }

                return true;
            }
        }

        return false;
    }

    private void setPopup(bool flag)
    {
        if (flag)
        {
            if (_popupInfoList.Count > 0)
            {
                // While any popup is queued, every group except Popup is frozen.
                GUIMain.Instance.setNonFreezableComponentGroup("Popup");
                GUIMain.Instance.setFreezeGUI(true);

                // Only a popup with no buttons gets an auto-dismiss countdown; one with buttons
                // waits for a click.
                if (_popupInfoList[0]._btnType1 == PopupButtonType.NONE && _popupInfoList[0]._btnType2 == PopupButtonType.NONE)
                {
                    _dismissTime = _popupInfoList[0]._dismissTime;
                }
                else
                {
                    _dismissTime = -1.0f;
                }

                // The image animation restarts each time an image popup becomes the front one.
                if (_popupInfoList[0]._imgIndex >= 0)
                {
                    _animCurveTime = Time.realtimeSinceStartup;
                }
            }
        }
        else
        {
            GUIMain.Instance.setFreezeGUI(false);
        }
    }

    public void removePopup(string popupId = null)
    {
        // Without an id, the front popup is removed. With an id, the first matching entry anywhere
        // in the queue is removed, and the countdown is cleared if that entry was the front. The
        // break stops the foreach before it continues over the modified list.
        if (popupId == null && _popupInfoList.Count > 0)
        {
            _popupInfoList.RemoveAt(0);
        }
        else
        {
            foreach (var popupInfo in _popupInfoList)
            {
                if (popupInfo._popupId == popupId)
                {
                    if (popupInfo == _popupInfoList[0])
                    {
                        _dismissTime = -1.0f;
                    }

                    _popupInfoList.Remove(popupInfo);
                    break;
                }
            }
        }

        // setPopup(true) re-applies the front popup's countdown and image clock, even when the
        // removed entry was a queued one.
        if (_popupInfoList.Count > 0)
        {
            setPopup(true);
        }
        else
        {
            setPopup(false);
        }
    }

    public bool canReplacePopup()
    {
        // A popup can be replaced when the queue is empty or when the front popup's type has bit
        // 64 set, the same test that addPopup uses.
        if (_popupInfoList.Count > 0 && ((int)_popupInfoList[0]._popupType & 64) > 0)
        {
            return true;
        }

        return _popupInfoList.Count == 0;
    }

    public void addPopup(PopupInfo popupInfo)
    {
        // When the front popup has bit 64 set, the new popup takes its place instead of queueing,
        // and setPopup then re-arms the timers for it.
        if (_popupInfoList.Count > 0 && ((int)_popupInfoList[0]._popupType & 64) > 0)
        {
            _popupInfoList[0] = popupInfo;
        }
        else
        {
            _popupInfoList.Add(popupInfo);

            // A popup queued behind the front one leaves the front popup's timers alone.
            if (_popupInfoList.Count > 1)
            {
                return;
            }
        }

        setPopup(true);
    }
}

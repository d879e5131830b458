/*
 * Shows a waiting overlay: display records the time and freezes every group except waitServer. The
 * draw callback shows the background and a localized message only while the flag is set and at
 * least half a second has passed. hide clears the flag and the non-freezable group name.
 */
using UnityEngine;

public class GUIPopupWaitServerStateHandler : GUIStateHandler
{
    /// <summary>
    /// The first instance to wake is kept; later ones destroy their GameObject.
    /// </summary>
    private static GUIPopupWaitServerStateHandler _instance;
    private float _startTime;
    private bool _displayFlag;

    public static GUIPopupWaitServerStateHandler Instance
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
    }

    public override void init()
    {
    }

    public override string getName()
    {
        return "waitServer";
    }

    public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        var groupName = componentGroup._groupName;
        var componentName = component._name;
        var rect = component._rect;

        if (groupName == "waitServer")
        {
            // Waits under 0.5 s show nothing: after display at 10.0 s, drawing starts at 10.5 s.
            // Returning true still marks the component as handled.
            if (!_displayFlag || Time.realtimeSinceStartup < _startTime + 0.5f)
            {
                return true;
            }

            if (componentName == "bg")
            {
                GUIMain.Instance.drawScaleTexture(rect, component._texture2DList[1]);
                return true;
            }
            else if (componentName == "tips")
            {
                GUI.Label(rect, TextResLang.get(GameConfig.TextResGroupEnum.Popup, 96), GUIMain._middleCenterLabel);
                return true;
            }
        }

        return false;
    }

    public void hide()
    {
        _displayFlag = false;
        GUIMain.Instance.setNonFreezableComponentGroup(string.Empty);
    }

    public void display()
    {
        _displayFlag = true;
        _startTime = Time.realtimeSinceStartup;
        GUIMain.Instance.setNonFreezableComponentGroup("waitServer");
        GUIMain.Instance.setFreezeGUI(true);
    }
}

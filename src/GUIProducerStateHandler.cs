/*
 * Scrolls the lines of the Producer text group upward over a full-screen backdrop and loops every
 * 25 seconds. A press on the text area clears the non-freezable group.
 */
using UnityEngine;

public class GUIProducerStateHandler : GUIStateHandler
{
    private float _animTime;
    private AnimationCurve _animCurve;

    public GUIProducerStateHandler()
    {
    }

    public override string getName()
    {
        return "Producer";
    }

    public override void init()
    {
        // The text offset falls linearly from 0 to -1900 px over 25 s, which matches the wrap
        // point in Update.
        _animCurve = AnimationCurve.Linear(0, 0, 25, -1900);
    }

    public void display()
    {
        GUIMain.Instance.setNonFreezableComponentGroup("Producer");
        _animTime = 0;
    }

    public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        var groupName = componentGroup._groupName;
        var componentName = component._name;
        var rect = component._rect;

        if (groupName == "producer")
        {
            if (componentName == "bg")
            {
                // The group is closed and the matrix reset so the backdrop fills the real screen
                // in pixels. The matrix is then restored and the group reopened so the caller's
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
            else if (componentName == "text")
            {
                if (GUIMain.Instance.drawDummyButton(rect))
                {
                    GUIMain.Instance.setNonFreezableComponentGroup(string.Empty);
                    return true;
                }

                int textSize = TextResLang.textResInstance.defLang[(int)GameConfig.TextResGroupEnum.Producer]._textArray.Length;
                for (int i = 0; i < textSize; ++i)
                {
                    rect.y = _animCurve.Evaluate(_animTime) + i * 30;
                    GUI.Label(rect, TextResLang.get(GameConfig.TextResGroupEnum.Producer, i), GUIMain._middleCenterLabel);
                }

                return true;
            }
        }

        return false;
    }

    public void Update()
    {
        _animTime += Time.deltaTime;

        // Resets to the start of the curve so the text scrolls again from the top.
        if (_animTime >= 25)
        {
            _animTime = 0;
        }
    }
}

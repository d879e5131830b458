/*
 * Shows the opening logo screen with a loading bar. enterState either starts the waitLogoDisplay
 * coroutine or skips straight to a finished state at index 0 with a black dummy texture. The
 * coroutine steps _logoIndex through the logo textures on timers and then sets the finished flag
 * read through IsFinishedDisplayLogo. Update accumulates _time, which the draw callback feeds
 * through _animCurve to fade every component in the group. Loading progress and bar visibility are
 * pushed in from outside through setLoadingProgress and setLoadingProgressFlag.
 */
using UnityEngine;
using System.Collections;

public class GUIZenvaliaLogoStateHandler : GUIStateHandler
{
    private GUIMain.GUIComponentGroup zenvaliaLogoGroup;
    private GUIMain.GUIComponent loadingProgressBar;
    /// <summary>
    /// Set by the coroutine when the last delay ends, or at once when logos are disabled.
    /// </summary>
    private bool _logoDisplayFinished = false;
    /// <summary>
    /// Texture index for "loginBg": 0 draws full-screen, 1 is centered at native size, and higher
    /// indexes fill the component rect.
    /// </summary>
    private int _logoIndex = 0;

    private Color _colorAlpha;
    private AnimationCurve _animCurve;
    /// <summary>
    /// Seconds accumulated by Update since the component started; enterState does not reset it.
    /// </summary>
    private float _time = 0;

    private float loadingProgress;

    public override string getName()
    {
        return "zenvaliaLogo";
    }

    public override void init()
    {
        // Alpha holds at 1, dips to 0 at 1.5, 3, 4.5 and 6 seconds, and returns to 1 half a second
        // after each of the first three dips.
        _animCurve = new AnimationCurve(new Keyframe[] {
			new Keyframe(0f, 1f),
			new Keyframe(1f, 1f),
			new Keyframe(1.5f, 0f),
			new Keyframe(2f, 1f),
			new Keyframe(2.5f, 1f),
			new Keyframe(3f, 0f),
			new Keyframe(3.5f, 1f),
			new Keyframe(4f, 1f),
			new Keyframe(4.5f, 0f),
			new Keyframe(5f, 1f),
			new Keyframe(5.5f, 1f),
			new Keyframe(6f, 0f)
		});

        // The group is found by this handler's name; the progress bar is looked up only when the
        // group exists, and setLoadingProgressFlag checks it for null.
        zenvaliaLogoGroup = GUIMain.Instance.getGUIComponentGroup(getName());

        if (zenvaliaLogoGroup != null)
        {
            loadingProgressBar = GUIMain.Instance.getGUIComponent(zenvaliaLogoGroup, "loadingProgressFg");

        }

    }

    public override void enterState(EnterStateParam enterStateParam)
    {
        if (GameConfig.EnableLogoDisplay)
        {
            // Starts at 1 because the coroutine only ever increments from here.
            _logoIndex = 1;
            StartCoroutine(waitLogoDisplay());
        }
        else
        {
            // With logos disabled, index 0 draws the background full-screen and the state reports
            // finished immediately.
            GUIMain.Instance._dummyTexture = GUIStartPageEventHandler.Instance._blackTexture;
            _logoIndex = 0;
            _logoDisplayFinished = true;
        }
    }

    public void setLoadingProgressFlag(bool loadingFlag)
    {
        if (loadingProgressBar != null)
            loadingProgressBar._visible = loadingFlag;
    }

    public void setLoadingProgress(int curValue, int maxValue)
    {
        // Stores the ratio from GuiProgressBar.safeDiv; the draw callback scales the bar width by
        // it.
        loadingProgress = GuiProgressBar.safeDiv(curValue, maxValue);
    }

    public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        string groupName = componentGroup._groupName;
        string componentName = component._name;
        Rect drawRect = component._rect;

        if (groupName == "zenvaliaLogo")
        {
            Color oldColor = GUI.color;
            _colorAlpha = oldColor;
            // Past the curve's last key the alpha is forced to 0, so the whole group stays
            // invisible from 6 seconds on.
            if (_time < 6f)
            {
                _colorAlpha.a = _animCurve.Evaluate(_time);
            }
            else
            {
                _colorAlpha.a = 0f;
            }
            GUI.color = _colorAlpha;

            if (componentName == "loadingProgressFg")
            {
                // For example, progress 0.5 on a 400-wide rect draws 200 wide.
                drawRect.width = loadingProgress * drawRect.width;
                GUI.DrawTexture(drawRect, component._texture2DList[0]);
            }
            else if (componentName == "loginBg")
            {
                // An index past the last texture draws nothing for this component.
                if ((_logoIndex < component._texture2DList.Length))
                {
                    if (_logoIndex == 0)
                    {
                        // Leaves the enclosing GUI group and uses the identity matrix so the
                        // texture covers the real screen in pixels. The matrix is then restored
                        // and a group is reopened with drawRect, keeping Begin and End calls
                        // balanced.
                        GUI.EndGroup();

                        Matrix4x4 _oldMatrix = GUI.matrix;
                        GUI.matrix = Matrix4x4.identity;
                        Rect _fullScreenDrawRect = drawRect;
                        _fullScreenDrawRect.x = _fullScreenDrawRect.y = 0f;
                        _fullScreenDrawRect.width = Screen.width;
                        _fullScreenDrawRect.height = Screen.height;
                        GUI.DrawTexture(_fullScreenDrawRect, component._texture2DList[0]);
                        GUI.matrix = _oldMatrix;

                        GUI.BeginGroup(drawRect);
                    }
                    else
                    {
                        if (_logoIndex == 1)
                        {
                            // Centers the texture at its native size, e.g. an 800-wide rect and a
                            // 400-wide texture shift x by 200.
                            drawRect.x += (drawRect.width - component._texture2DList[_logoIndex].width) / 2;
                            drawRect.y += (drawRect.height - component._texture2DList[_logoIndex].height) / 2;
                            drawRect.width = component._texture2DList[_logoIndex].width;
                            drawRect.height = component._texture2DList[_logoIndex].height;
                        }
                        GUI.DrawTexture(drawRect, component._texture2DList[_logoIndex]);
                    }
                }
            }

            GUI.color = oldColor;

            return true;
        }

        return false;
    }

    IEnumerator waitLogoDisplay()
    {
        _logoDisplayFinished = false;
        // When the first config flag is set, index 1 is held for an extra 1.5 seconds. Then the
        // second flag chooses between indexes 2 and 3 for 1.5 seconds each, or index 2 alone for 3
        // seconds.
        if (GameConfig.ENABLE_360_LOGO)
        {
            yield return new WaitForSeconds(1.5f);
        }
        if (GameConfig.EnableAlvoRoOpeningPage)
        {
            _logoIndex++;
            yield return new WaitForSeconds(1.5f);
            _logoIndex++;
            yield return new WaitForSeconds(1.5f);
        }
        else
        {
            _logoIndex++;
            yield return new WaitForSeconds(3f);
        }
        _logoDisplayFinished = true;
    }

    public bool IsFinishedDisplayLogo
    {
        get
        {
            return _logoDisplayFinished;
        }
    }

    void Update()
    {
        // Unity calls Update once per frame on an enabled component, so _time tracks elapsed game
        // time for the fade curve.
        _time += Time.deltaTime;
    }
}

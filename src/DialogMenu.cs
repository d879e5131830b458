/*
 * Draws a dialog box with OK or Yes/No buttons in immediate-mode GUI, scaled from a 960x640
 * layout, and word-wraps text for a GUIText. initInstance stores the text, position, button type
 * and callback that OnGUI draws each frame. The first button press calls the callback with the
 * result and destroys the dialog's object. drawGUI can also be called directly, returning 0 until
 * a press.
 */
using UnityEngine;
using System;

public class DialogMenu : MonoBehaviour
{
    public const int TYPE_OK      = 1;
    public const int TYPE_YESNO   = 2;
    public const int TYPE_NONE    = 3;

    public const int RESULT_YES = 1;
    public const int RESULT_OK = 1;
    public const int RESULT_NO = 2;

    //基准分辨率
    const int BASE_GUI_WIDTH = 960;
    const int BASE_GUI_HEIGHT = 640;
    public static readonly Vector2 dialogSize = new Vector2(560, 300);
    public static readonly Vector2 defaultPos = new Vector2(200, 170);

    //对话框物体
    public GUIStyle dialogStyle;
    //对话框按钮
    public GUIStyle dialogOkButtonStyle;
    public GUIStyle dialogYesButtonStyle;
    public GUIStyle dialogNoButtonStyle;
    //对话框按钮范围
    Rect dialogButtonYesRect = new Rect(95, 220, 131, 60);
    Rect dialogButtonNoRect = new Rect(335, 220, 131, 60);
    Rect dialogButtonOkRect = new Rect(215, 220, 131, 60);

    public Vector2 instDialogPos;
    public string instDialogText;
    public int instButtonsType;
    public OnDialogDelegate instButtonCallback;

    /// <summary>
    /// BeginGroup makes the button rects offsets from dialogPos. The result is RESULT_OK,
    /// RESULT_YES or RESULT_NO, or 0 when nothing was pressed. TYPE_NONE and unknown types draw no
    /// buttons and always return 0.
    /// </summary>
    public int drawGUI(Vector2 dialogPos, string diagText, int buttonsType)
    {
        int dialogResult = 0;

        //绘制对话框
        Rect rectDialogWindow = new Rect(dialogPos.x, dialogPos.y, dialogSize.x, dialogSize.y);
        GUI.Box(rectDialogWindow, diagText, dialogStyle);
        //按钮
        GUI.BeginGroup(rectDialogWindow);
        switch (buttonsType)
        {
        case TYPE_OK:
            if (GUI.Button(dialogButtonOkRect, string.Empty, dialogOkButtonStyle))
            {
                dialogResult = RESULT_OK;
            }
            break;
        case TYPE_YESNO:
            if (GUI.Button(dialogButtonNoRect, string.Empty, dialogNoButtonStyle))
            {
                dialogResult = RESULT_NO; //"no" pressed  
            }
            // Yes is tested after No, so if both report a press in one call the result is
            // RESULT_YES.
            if (GUI.Button(dialogButtonYesRect, string.Empty, dialogYesButtonStyle))
            {
                dialogResult = RESULT_YES; //"yes" pressed  
            }
            break;
        }
        GUI.EndGroup();

        return dialogResult;
    }

    public void initInstance(Vector2 dialogPos, string dialogText, int buttonsType,
                             OnDialogDelegate buttonCallback)
    {
        instDialogPos = dialogPos;
        instDialogText = dialogText;
        instButtonsType = buttonsType;
        instButtonCallback = buttonCallback;
    }

    void OnGUI()
    {
        Matrix4x4 saveMatrix = GUI.matrix;

        Vector3 scale = Vector3.one;
        Vector3 offset = Vector3.zero;
        //与960x640基准尺寸成比例绘图
        if (Screen.height * BASE_GUI_WIDTH >= Screen.width * BASE_GUI_HEIGHT)
        {
            //基准尺寸在上下方向会拉伸时，按宽度比缩放
            scale.x = scale.y = 1f * Screen.width / BASE_GUI_WIDTH;
            offset.y = (Screen.height - BASE_GUI_HEIGHT * scale.y) / 2;
        }
        else
        {
            //基准尺寸在左右方向会拉伸时，按高度比缩放
            scale.x = scale.y = 1f * Screen.height / BASE_GUI_HEIGHT;
            offset.x = (Screen.width - BASE_GUI_WIDTH * scale.x) / 2;
        }
        // Example: a 1024x768 screen takes the width branch, with scale about 1.067 and offset.y
        // about 42.7. A 1136x640 screen takes the height branch, with scale 1 and offset.x 88.
        GUI.matrix = Matrix4x4.TRS(offset, Quaternion.identity, scale);
        int dialogResult = drawGUI(instDialogPos, instDialogText, instButtonsType);
        if (dialogResult != 0)
        {
            if (instButtonCallback != null)
            {
                instButtonCallback(dialogResult);
            }
            // The callback runs before the object is destroyed, and GUI.matrix is still restored
            // below for the rest of this frame's GUI.
            Destroy(gameObject);
        }
        GUI.matrix = saveMatrix;
    }


    /// <summary>
    /// Wraps dialogText to the on-screen width of testStr by setting textLine.text and reading its
    /// screen rect. It keeps at most as many lines as testStr has.
    /// </summary>
    public static void setDialogText(GUIText textLine, string testStr, string dialogText)
    {
        //设置大小测试行，用于判断换行
        textLine.text = testStr;
        Rect wLineRect = textLine.GetScreenRect(Camera.main);

        //预计最多行数
        int maxLineCount = testStr.Split('\n').Length;
        System.Text.StringBuilder builder
               = new System.Text.StringBuilder(dialogText.Length + maxLineCount + 4);

        //已划分出的行数
        int curLineCount = 0;
        //当前已划分行的起始位置
        int curLineStart = 0;
        //当前行的候选划分点
        int curLineToken = -1;
        //计算行划分
        int i = curLineStart;
        // Each step measures the line up to i. On a hard newline, or when a line of at least two
        // characters outgrows the test line, it cuts at the last space or newline seen. If there
        // was none it cuts at i, so overlong words are split and every line holds at least one
        // character.
        for (; i < dialogText.Length; i++)
        {
            char curChar = dialogText[i];
            if (curChar == ' ' || curChar == '\n' || curChar == '\r')
            {
                curLineToken = i;
            }

            //设置当前行的内容,判断当前行
            //使用maxChars，判断换行，会有黑色空文字出现
            textLine.text = dialogText.Substring(curLineStart, i - curLineStart + 1);
            Rect curLineRect = textLine.GetScreenRect(Camera.main);

            //查找附合当前行条件的最前一个字符位置
            if (curChar == '\n' || curChar == '\r' ||
                (i > curLineStart && curLineRect.width > wLineRect.width))
            {
                if (curChar == '\n' || curChar == '\r' || curLineToken < 0)
                {
                    curLineToken = i;
                }
                builder.Append(dialogText.Substring(curLineStart, curLineToken - curLineStart));
                builder.Append('\n');
                curLineCount++;
                if (curChar == '\n' || curChar == '\r')
                {
                    curLineStart = curLineToken + 1;
                    // A \r followed by \n counts as a single line break.
                    if (curChar == '\r' && curLineStart < dialogText.Length && dialogText[curLineStart] == '\n')
                    {
                        curLineStart++;
                    }
                }
                else
                {
                    //iPhone平台编辑时，英文下自动换行时，自动将多余空格压缩至1个
                    curLineStart = curLineToken;
                    while (curLineStart < dialogText.Length && dialogText[curLineStart] == ' ')
                    {
                        curLineStart++;
                    }
                }
                if (curLineCount >= maxLineCount)
                {
                    break;
                }
                curLineToken = -1;
                // Rewinds i so the loop increment resumes at curLineStart. Example: "ab cd"
                // overflowing at i = 3 cuts at the space at 2 and emits "ab". Spaces are then
                // skipped to 3, and i becomes 2.
                i = curLineStart - 1;
            }
        }
        //添加未完结的行
        if (i > curLineStart && curLineCount < maxLineCount)
        {
            // Appends the text left after the last cut, but only when the line limit was not
            // reached; text past the limit is dropped.
            builder.Append(dialogText.Substring(curLineStart, i - curLineStart));
        }
        //设置行
        textLine.text = builder.ToString();
    }

    public delegate void OnDialogDelegate(int r);
}

using UnityEngine;

/// <summary>
/// Bitmap font for numbers: one texture holds the glyphs of _characters in a grid of
/// _columnCount columns, each cell _charWidth x _charHeight pixels, first glyph at the upper left.
/// drawString lays the glyphs out in a row inside rect, scaled by scaleX/scaleY and placed by anchor.
/// Characters that are not in _characters leave a blank cell. Without a glyph texture the text is
/// drawn as a plain label instead.
/// </summary>
public class GuiTextureFont : MonoBehaviour
{
	public Texture2D _fontTexture;
	public string _characters = "0123456789";
	public int _columnCount = 10;
	public int _charWidth = 16;
	public int _charHeight = 24;
	// Extra space between two glyphs (can be negative for tight fonts).
	public int _charSpacing = 0;

	public void drawString(Rect rect, string text, float scaleX, float scaleY, TextAnchor anchor)
	{
		if (string.IsNullOrEmpty(text))
		{
			return;
		}

		if (_fontTexture == null || _charWidth <= 0 || _charHeight <= 0 || string.IsNullOrEmpty(_characters))
		{
			GUIStyle style = labelStyle(anchor);
			if (style != null)
			{
				GUI.Label(rect, text, style);
			}
			else
			{
				GUI.Label(rect, text);
			}
			return;
		}

		float glyphWidth = _charWidth * scaleX;
		float glyphHeight = _charHeight * scaleY;
		float step = (_charWidth + _charSpacing) * scaleX;
		float textWidth = step * (text.Length - 1) + glyphWidth;

		float x;
		float y;
		switch (anchor)
		{
		case TextAnchor.MiddleLeft:
		case TextAnchor.LowerLeft:
			x = rect.x;
			break;
		case TextAnchor.MiddleRight:
			x = rect.x + rect.width - textWidth;
			break;
		default:
			x = rect.x + (rect.width - textWidth) / 2f;
			break;
		}
		if (anchor == TextAnchor.LowerLeft)
		{
			y = rect.y + rect.height - glyphHeight;
		}
		else
		{
			y = rect.y + (rect.height - glyphHeight) / 2f;
		}

		int columns = _columnCount > 0 ? _columnCount : _characters.Length;
		float sheetWidth = _fontTexture.width * scaleX;
		float sheetHeight = _fontTexture.height * scaleY;
		for (int i = 0; i < text.Length; i++)
		{
			int glyphIndex = _characters.IndexOf(text[i]);
			if (glyphIndex >= 0)
			{
				int column = glyphIndex % columns;
				int row = glyphIndex / columns;
				// The group clips the sheet to one cell; the sheet is moved so that cell is inside it.
				GUI.BeginGroup(new Rect(x, y, glyphWidth, glyphHeight));
				GUI.DrawTexture(new Rect(-column * glyphWidth, -row * glyphHeight, sheetWidth, sheetHeight), _fontTexture);
				GUI.EndGroup();
			}
			x += step;
		}
	}

	private static GUIStyle labelStyle(TextAnchor anchor)
	{
		switch (anchor)
		{
		case TextAnchor.MiddleLeft:
		case TextAnchor.LowerLeft:
			return GUIMain._middleLeftNumLabel != null ? GUIMain._middleLeftNumLabel : GUIMain._defaultStyle;
		case TextAnchor.MiddleRight:
			return GUIMain._middleRightNumLabel != null ? GUIMain._middleRightNumLabel : GUIMain._defaultStyle;
		default:
			return GUIMain._middleCenterNumLabel != null ? GUIMain._middleCenterNumLabel : GUIMain._defaultStyle;
		}
	}
}

/*
 * Draws the front and back of one card in the game view, in edit mode as well as in play mode. The
 * card is either an item card built from itemInfo and itemQuality, or the character card at
 * drawIndex in charAttribArray. Drawing runs under a GUI matrix that fits a 960x640 layout to the
 * screen, and the previous matrix is put back afterwards.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TestDrawCard : MonoBehaviour
{
    public CardMenu carMenu;
    public int drawIndex;
    public CharAttrib[] charAttribArray;
    public bool drawItem;
    public InvItemInfo itemInfo;
    public int itemQuality;
    public LanguageString langString;
    private Matrix4x4 _matrix;
    private Matrix4x4 _oldMatrix;

    private InvItemData invItemData;

    void OnGUI()
    {
        _oldMatrix = GUI.matrix;
        const int width = 960;
        const int height = 640;
        Vector3 scale = Vector3.one;
        Vector3 offset = Vector3.zero;
        // Cross-multiplied aspect test: it is true when the screen is relatively taller than
        // 960:640, so the width fits and the spare height is split above and below. Example: a
        // 960x800 screen gives a scale of 1 and an offset.y of 80.
        if ((width * Screen.height) >= (Screen.width * height))
        {
            scale.x = scale.y = (1.0f * Screen.width / width);
            offset.y = (Screen.height - (height * scale.y)) / 2;
        }
        else
        {
            scale.x = scale.y = (1.0f * Screen.height / height);
            offset.x = (Screen.width - (width * scale.x)) / 2;
        }
        _matrix = Matrix4x4.TRS(offset, Quaternion.identity, scale);
        GUI.matrix = _matrix;

        Vector2 cardLeftTop = new Vector2(100, 100);
        if (drawItem)
        {
            if (itemInfo != null)
            {
                // The item data is rebuilt only when the chosen info or quality changes, so the
                // repeated OnGUI calls reuse one instance.
                if (invItemData == null || invItemData.itemInfo != itemInfo || invItemData.quality != itemQuality)
                {
                    invItemData = InvItemData.createItemData(itemInfo, 1, itemQuality);
                }
            }
            if (invItemData != null)
            {
                carMenu.drawItemCard(cardLeftTop, invItemData, langString, false);
                // The back is drawn 300 units right of the front, measured in the 960x640 layout
                // space.
                cardLeftTop.x += 300;
                carMenu.drawItemBackCard(cardLeftTop, invItemData, langString);
            }
        }
        else
        {
            // An index at or past the array end draws nothing.
            if (drawIndex < charAttribArray.Length)
            {
                carMenu.drawCharCard(cardLeftTop, charAttribArray[drawIndex], true);
                cardLeftTop.x += 300;
                carMenu.drawCharCardBack(cardLeftTop, charAttribArray[drawIndex], langString, null, null);
            }
        }
        GUI.matrix = _oldMatrix;
    }
}

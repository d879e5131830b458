/*
 * Runs a modal sort-and-filter popup over a list of ItemCharSupporterInfo entries. A caller opens
 * it with display, which freezes the rest of the GUI and stores the filter category and callback.
 * display copies the input list, and resets every choice, only when the given hash code differs
 * from the previous one. While the popup is open, onDummyDrawComponent draws the checkboxes for
 * the current category plus rarity, quality and sort-order controls, and hands clicks to
 * GUIMain.onButtonPressed; onButtonPressed here flips the matching flags. On OK, sort filters the
 * copied list by those flags, orders it with the chosen comparer and passes the result to the
 * callback; OK and Cancel both unfreeze the GUI.
 */
using System.Collections.Generic;
using UnityEngine;

//====================================================================================================
// GUIPopupSortStateHandler handles the sort and filter popup
//====================================================================================================
public class GUIPopupSortStateHandler : GUIStateHandler
{
  // Singleton instance
  private static GUIPopupSortStateHandler _instance;

  // FilterMethod to know what sort to do
  public enum FilterMethod
  {
    /// <summary>
    /// DEFAULT applies no category filter in sort, so only the rarity and quality checks remove
    /// entries.
    /// </summary>
    DEFAULT = 0,
    CANG_KU_JIANG_FU,
    CANG_KU_WEAPON,
    CANG_KU_ARMOR,
    CANG_KU_BAO_ZANG,
    CANG_KU_JUN_XU
  }

  /// <summary>
  /// Private copy of the caller's list, refilled by display only when the hash code changes; sort
  /// reads it and never changes it.
  /// </summary>
  private List<ItemCharSupporterInfo> _inputList;
  /// <summary>
  /// Output of sort, cleared and refilled on every OK. The callback receives this same list object,
  /// so anything holding it sees the contents change on the next sort.
  /// </summary>
  private List<ItemCharSupporterInfo> _sortedList;

  private bool _checkChar;
  private bool _checkSupporter;
  /// <summary>
  /// One flag per checkbox, toggled by onButtonPressed, drawn as the checked overlay, and read by
  /// sort. Slot k of _checkWeapon pairs with the k-th value in sort's weapon-type table.
  /// </summary>
  private bool[] _checkWeapon = new bool[9];
  private bool[] _checkArmor = new bool[3];
  private bool[] _checkBaoZang = new bool[3];
  private bool[] _checkJunXu = new bool[3];
  /// <summary>
  /// Slot 4 of _checkRare covers both rarity 4 and rarity 5. _checkStar is indexed by quality
  /// directly, and slot k is the box drawn with k+1 stars.
  /// </summary>
  private bool[] _checkRare = new bool[5];
  private bool[] _checkStar = new bool[5];

  public delegate void SortDelegate(List<ItemCharSupporterInfo> sortedItemCharSupporterInfoList);
  private SortDelegate _sortDelegate;

  /// <summary>
  /// Hash code from the last display call. A matching hash keeps the earlier filter choices and
  /// input copy. It starts at 0, and resetHashCode sets it back to 0.
  /// </summary>
  private int _preInputHashCode;
  /// <summary>
  /// True while the sort-order dropdown is open. While it is set, checkboxes ignore clicks and
  /// OK/Cancel are drawn as plain textures.
  /// </summary>
  private bool _openedPopup;

  public enum SortMethod
  {
    /// <summary>
    /// Order matters: the dropdown stores row i in _sortIndex, and sort casts that value back to
    /// this enum, so row i selects the value i.
    /// </summary>
    SORT_TYPE = 0,
    SORT_EQUIPED,
    SORT_QUALITY_H_L,
    SORT_QUALITY_L_H,
    SORT_LEVEL_H_L,
    SORT_LEVEL_L_H
  }
  /// <summary>
  /// Chosen dropdown row, 0 after reset, which is SORT_TYPE.
  /// </summary>
  private int _sortIndex;
  /// <summary>
  /// Set on every display; it decides which checkbox set is drawn and which category test sort
  /// applies.
  /// </summary>
  private FilterMethod _filterMethod;


  public GUIPopupSortStateHandler()
  {
  }

  /// <summary>
  /// Keeps the first instance. A later duplicate destroys its own GameObject before it can
  /// overwrite _instance or allocate lists.
  /// </summary>
  private void Awake()
  {
    if (_instance != null)
    {
      Destroy(gameObject);
      return;
    }

    _instance = this;
    _inputList = new List<ItemCharSupporterInfo>();
    _sortedList = new List<ItemCharSupporterInfo>();
  }

  private void OnDestroy()
  {
    // The identity check stops a destroyed duplicate from clearing the live instance.
    if (_instance == this)
    {
      _instance = null;
    }
  }

  public static GUIPopupSortStateHandler Instance
  {
    get { return _instance; }
  }

  public override void init()
  {
  }

  public override string getName()
  {
    return "PopupSort";
  }

  /// <summary>
  /// Handles presses only in the "sortContent" group. It returns true when a component was
  /// recognised and false otherwise. Checkbox presses flip a flag whatever the current filter
  /// category is.
  /// </summary>
  public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex,
    GUIMain.GUIComponent component)
  {
    string groupName = componentGroup._groupName;
    string componentName = component._name;

    //----------------------------------------
    // ComponentGroup sortContent
    //----------------------------------------
    if (groupName == "sortContent")
    {
      if (componentName == "btnSelectSort" || componentName == "txtSort")
      {
        // Both the selector button and the label toggle the dropdown; choosing a row closes it
        // again from the draw code.
        _openedPopup = !_openedPopup;

        return true;
      }
      else if (componentName == "chkChar")
      {
        _checkChar = !_checkChar;

        return true;
      }
      else if (componentName == "chkSupporter")
      {
        _checkSupporter = !_checkSupporter;

        return true;
      }
      else if (componentName == "chkWeapon0" || componentName == "chkWeapon1" || componentName == "chkWeapon2" ||
        componentName == "chkWeapon3" || componentName == "chkWeapon4" || componentName == "chkWeapon5")
      {
        // Finds the slot from the name's position in this array; index stays 0 if no entry
        // matches.
        string[] checkWeapons = { "chkWeapon0", "chkWeapon1", "chkWeapon2", "chkWeapon3", "chkWeapon4", "chkWeapon5" };
        int index = 0;
        for (int i = 0; i < checkWeapons.Length; i++)
        {
          if (checkWeapons[i] == componentName)
          {
            index = i;
            break;
          }
        }

        _checkWeapon[index] = !_checkWeapon[index];
        return true;
      }
      else if (componentName == "chkHelmet" || componentName == "chkBodyArmor" || componentName == "chkLegArmor")
      {
        string[] checkArmors = { "chkHelmet", "chkBodyArmor", "chkLegArmor" };
        int index = 0;
        for (int i = 0; i < checkArmors.Length; i++)
        {
          if (checkArmors[i] == componentName)
          {
            index = i;
            break;
          }
        }

        _checkArmor[index] = !_checkArmor[index];
        return true;
      }
      else if (componentName == "chkAccessory" || componentName == "chkSupporterAccessory" ||
        componentName == "chkSlotItem")
      {
        string[] checkBaoZangs = { "chkAccessory", "chkSupporterAccessory", "chkSlotItem" };
        int index = 0;
        for (int i = 0; i < checkBaoZangs.Length; i++)
        {
          if (checkBaoZangs[i] == componentName)
          {
            index = i;
            break;
          }
        }

        _checkBaoZang[index] = !_checkBaoZang[index];
        return true;
      }
      else if (componentName == "chkFoodHp" || componentName == "chkFoodMp" || componentName == "chkRevive")
      {
        string[] checkJunXus = { "chkFoodHp", "chkFoodMp", "chkRevive" };
        int index = 0;
        for (int i = 0; i < checkJunXus.Length; i++)
        {
          if (checkJunXus[i] == componentName)
          {
            index = i;
            break;
          }
        }

        _checkJunXu[index] = !_checkJunXu[index];
        return true;
      }
      else if (componentName == "chkRare0" || componentName == "chkRare1" || componentName == "chkRare2" ||
        componentName == "chkRare3" || componentName == "chkRare4")
      {
        string[] checkRares = { "chkRare0", "chkRare1", "chkRare2", "chkRare3", "chkRare4" };
        int index = 0;
        for (int i = 0; i < checkRares.Length; i++)
        {
          if (checkRares[i] == componentName)
          {
            index = i;
            break;
          }
        }

        _checkRare[index] = !_checkRare[index];
        return true;
      }
      else if (componentName == "chkStar0" || componentName == "chkStar1" || componentName == "chkStar2" ||
        componentName == "chkStar3" || componentName == "chkStar4")
      {
        string[] chkStars = { "chkStar0", "chkStar1", "chkStar2", "chkStar3", "chkStar4" };
        int index = 0;
        for (int i = 0; i < chkStars.Length; i++)
        {
          if (chkStars[i] == componentName)
          {
            index = i;
            break;
          }
        }

        _checkStar[index] = !_checkStar[index];
        return true;
      }
      else if (componentName == "btnOk")
      {
        // Filtering and ordering happen before the callback, so the callback always receives the
        // list for the current choices.
        sort();

        if (_sortDelegate != null)
        {
          _sortDelegate(_sortedList);
        }

        GUIMain.Instance.setFreezeGUI(false);

        return true;
      }
      else if (componentName == "btnCancel")
      {
        // Cancel skips sort but leaves the changed flags and sort index in place. A later display
        // with the same hash code shows them again.
        GUIMain.Instance.setFreezeGUI(false);

        return true;
      }
    }

    return false;
  }

  /// <summary>
  /// Draws this popup's components by hand. Checkbox clicks are passed to GUIMain.onButtonPressed,
  /// and dropdown rows change _sortIndex directly. Every component of "sortContent" returns true,
  /// drawn or not.
  /// </summary>
  public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex,
    GUIMain.GUIComponent component)
  {
    string groupName = componentGroup._groupName;
    string componentName = component._name;
    Rect rect = component._rect;

    //----------------------------------------
    // ComponentGroup SortBG
    //----------------------------------------
    if (componentGroup._groupName == "sortBg")
    {
      //-------------------
      // BG
      //-------------------
      if (componentName == "bg")
      {
        // Leaves the current GUI group and switches to the identity matrix so the backdrop covers
        // the whole screen in raw pixels. The saved matrix and the group are then restored so the
        // caller's nesting stays balanced.
        GUI.EndGroup();

        Matrix4x4 saveMatrix = GUI.matrix;
        GUI.matrix = Matrix4x4.identity;

        Rect rt = rect;
        rt.x = rt.y = 0;
        rt.width = Screen.width;
        rt.height = Screen.height;

        GUI.DrawTexture(rt, component._texture2DList[0]);
        GUI.matrix = saveMatrix;

        GUI.BeginGroup(componentGroup._groupRect);

        return true;
      }
    }
    //----------------------------------------
    // ComponentGroup sortContent
    //----------------------------------------
    else if (groupName == "sortContent")
    {
      //-------------------
      // BG, btn
      //-------------------
      if (componentName == "btnCancel" || componentName == "btnOk")
      {
        // With the dropdown open, the buttons are drawn only as textures; GUI.DrawTexture takes no
        // input, so OK and Cancel cannot be pressed over the open list.
        if (_openedPopup)
        {
          GUI.DrawTexture(rect, component._texture2DList[0]);
        }
        else
        {
          GUIMain.Instance.drawNormalButton(componentGroup, listItemIndex, component);
        }

        return true;
      }

      //-------------------
      // Selected Sort Txt
      //-------------------
      else if (componentName == "txtSort")
      {
        // _middleLeftLabel is a shared static style, so its colour is saved here and restored at
        // the end of this branch.
        Color textColor = GUIMain._middleLeftLabel.normal.textColor;
        GUIMain._middleLeftLabel.normal.textColor = Color.black;

        GUIMain.Instance.drawScaleTexture(rect, component._texture2DList[0]);

        rect.x += 10;

        // Text resource ids for the dropdown rows, in SortMethod order; _sortIndex picks the one
        // shown as the current choice.
        int[] sortMethodTxts = {
            77, 78, 81, 82, 83, 84
        };

        if (_sortIndex <= sortMethodTxts.Length)
        {
          GUI.Label(rect, TextResLang.get(GameConfig.TextResGroupEnum.Extra, sortMethodTxts[_sortIndex]),
            GUIMain._middleLeftLabel);
        }

        // A click on the label area is passed on as a press of txtSort, which toggles the dropdown
        // in onButtonPressed.
        if (GUIMain.Instance.drawDummyButton(rect))
        {
          GUIMain.Instance.onButtonPressed(componentGroup, listItemIndex, component);
        }

        GUIMain._middleLeftLabel.normal.textColor = textColor;

        return true;
      }

      //-------------------
      // Popup
      //-------------------
      else if (componentName == "sortListPopup")
      {
        if (_openedPopup)
        {
          Color textColor = GUIMain._upperLeftLabel.normal.textColor;
          GUIMain._upperLeftLabel.normal.textColor = Color.black;

          GUIMain.Instance.drawScaleTexture(rect, component._texture2DList[1]);

          rect.x += 10;

          rect.y += 10;
          // Rows are 36 high and spaced 46 apart, starting 10 below the top. Row 5, for example,
          // sits at y + 10 + 5 * 46 = y + 240.
          rect.height = 36;

          int[] sortMethodTxts = {
            77, 78, 81, 82, 83, 84
          };

          for (int i = 0; i < sortMethodTxts.Length; i++)
          {
            GUI.Label(rect, TextResLang.get(GameConfig.TextResGroupEnum.Extra, sortMethodTxts[i]),
              GUIMain._upperLeftLabel);

            if (GUIMain.Instance.drawDummyButton(rect))
            {
              // Picking a row stores its index and closes the list in the same frame.
              _sortIndex = i;
              _openedPopup = false;
            }

            rect.y += 46;
          }

          GUIMain._upperLeftLabel.normal.textColor = textColor;
        }

        return true;
      }

      //-------------------
      // Rares
      //-------------------
      else if (componentName == "chkRare0" || componentName == "chkRare1" || componentName == "chkRare2" ||
        componentName == "chkRare3" || componentName == "chkRare4")
      {
        string[] checkRares = { "chkRare0", "chkRare1", "chkRare2", "chkRare3", "chkRare4" };

        // Label ids for the five rarity boxes; box 4 shows rarity 5's text, matching sort, which
        // folds rarity 5 into slot 4.
        int[] rareTxts = { 0, 1, 2, 3, 5 };

        int index = 0;
        for (int i = 0; i < checkRares.Length; i++)
        {
          if (checkRares[i] == componentName)
          {
            index = i;
            break;
          }
        }

        GUI.DrawTexture(rect, component._texture2DList[0]);

        if (_checkRare[index])
        {
          GUI.DrawTexture(rect, component._texture2DList[1]);
        }

        rect.x += 50;

        GUI.Label(rect, TextResLang.get(GameConfig.TextResGroupEnum.Rare, rareTxts[index]));

        rect.x -= 50;
        // Widens the hit area by 60 so clicking the label beside the box also toggles it.
        rect.width += 60;

        if (!_openedPopup && GUIMain.Instance.drawDummyButton(rect))
        {
          GUIMain.Instance.onButtonPressed(componentGroup, listItemIndex, component);
        }

        return true;
      }

      //-------------------
      // Qualities
      //-------------------
      else if (componentName == "chkStar0" || componentName == "chkStar1" || componentName == "chkStar2" ||
        componentName == "chkStar3" || componentName == "chkStar4")
      {
        string[] chkStars = { "chkStar0", "chkStar1", "chkStar2", "chkStar3", "chkStar4" };

        int index = 0;
        for (int i = 0; i < chkStars.Length; i++)
        {
          if (chkStars[i] == componentName)
          {
            index = i;
            break;
          }
        }

        GUI.DrawTexture(rect, component._texture2DList[0]);

        if (_checkStar[index])
        {
          GUI.DrawTexture(rect, component._texture2DList[1]);
        }

        float x = rect.x;
        rect.x += 50;

        // Draws index + 1 star icons, 32 apart, starting 50 to the right of the box. For index 2
        // the stars sit at x+50, x+82 and x+114.
        for (int i = 0; i <= index; ++i)
        {
          GUI.DrawTexture(rect, component._texture2DList[2]);
          rect.x += 32;
        }

        rect.x = x;
        // Widens the hit area over the drawn stars: for index 2 the width grows by 50 + 32 * 2 =
        // 114.
        rect.width += 50 + 32 * index;

        if (!_openedPopup && GUIMain.Instance.drawDummyButton(rect))
        {
          GUIMain.Instance.onButtonPressed(componentGroup, listItemIndex, component);
        }

        return true;
      }

      //-------------------
      // ChkChar, ChkSupporter
      // Only available when sorting warehouse
      //-------------------
      else if (_filterMethod == FilterMethod.CANG_KU_JIANG_FU)
      {
        // The character and supporter boxes are drawn only in the CANG_KU_JIANG_FU category; in
        // other categories these names fall through to the final return true without being drawn.
        if (componentName == "chkChar")
        {
          GUI.DrawTexture(rect, component._texture2DList[0]);

          if (_checkChar)
          {
            GUI.DrawTexture(rect, component._texture2DList[1]);
          }

          rect.x += 50;

          GUI.Label(rect, TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 20));

          rect.x -= 50;
          rect.width += 60;

          if (!_openedPopup && GUIMain.Instance.drawDummyButton(rect))
          {
            GUIMain.Instance.onButtonPressed(componentGroup, listItemIndex, component);
          }

          return true;
        }
        else if (componentName == "chkSupporter")
        {
          GUI.DrawTexture(rect, component._texture2DList[0]);

          if (_checkSupporter)
          {
            GUI.DrawTexture(rect, component._texture2DList[1]);
          }

          rect.x += 50;

          GUI.Label(rect, TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 70));

          rect.x -= 50;
          rect.width += 60;

          if (!_openedPopup && GUIMain.Instance.drawDummyButton(rect))
          {
            GUIMain.Instance.onButtonPressed(componentGroup, listItemIndex, component);
          }

          return true;
        }
      }

      //-------------------
      // CheckWeapons
      // Only available when sorting warehouse
      //-------------------
      else if (_filterMethod == FilterMethod.CANG_KU_WEAPON)
      {
        if (componentName == "chkWeapon0" || componentName == "chkWeapon1" || componentName == "chkWeapon2" ||
          componentName == "chkWeapon3" || componentName == "chkWeapon4" || componentName == "chkWeapon5")
        {
          string[] cheWeapons = { "chkWeapon0", "chkWeapon1", "chkWeapon2", "chkWeapon3", "chkWeapon4" };
          // Same values as the weaponTypes table in sort, so box k is labelled with the weapon
          // type it filters.
          int[] weaponTxts = { 1, 2, 5, 7, 9 };

          int index = 0;
          for (int i = 0; i < cheWeapons.Length; i++)
          {
            if (cheWeapons[i] == componentName)
            {
              index = i;
              break;
            }
          }

          GUI.DrawTexture(rect, component._texture2DList[0]);

          if (_checkWeapon[index])
          {
            GUI.DrawTexture(rect, component._texture2DList[1]);
          }

          rect.x += 50;

          GUI.Label(rect, TextResLang.get(GameConfig.TextResGroupEnum.WeaponType, weaponTxts[index]));

          rect.x -= 50;
          rect.width += 60;

          if (!_openedPopup && GUIMain.Instance.drawDummyButton(rect))
          {
            GUIMain.Instance.onButtonPressed(componentGroup, listItemIndex, component);
          }

          return true;
        }
      }

      //-------------------
      // CheckArmors
      //-------------------
      else if (_filterMethod == FilterMethod.CANG_KU_ARMOR)
      {
        if (componentName == "chkHelmet" || componentName == "chkBodyArmor" || componentName == "chkLegArmor")
        {
          string[] checkArmors = { "chkHelmet", "chkBodyArmor", "chkLegArmor" };
          int[] armorTxts = { 2, 3, 4 };

          int index = 0;
          for (int i = 0; i < checkArmors.Length; i++)
          {
            if (checkArmors[i] == componentName)
            {
              index = i;
              break;
            }
          }

          GUI.DrawTexture(rect, component._texture2DList[0]);

          if (_checkArmor[index])
          {
            GUI.DrawTexture(rect, component._texture2DList[1]);
          }

          rect.x += 50;

          GUI.Label(rect, TextResLang.get(GameConfig.TextResGroupEnum.ItemType, armorTxts[index]));

          rect.x -= 50;
          rect.width += 60;

          if (!_openedPopup && GUIMain.Instance.drawDummyButton(rect))
          {
            GUIMain.Instance.onButtonPressed(componentGroup, listItemIndex, component);
          }

          return true;
        }
      }

      //-------------------
      // CheckBaoZang
      //-------------------
      else if (_filterMethod == FilterMethod.CANG_KU_BAO_ZANG)
      {
        if (componentName == "chkAccessory" || componentName == "chkSupporterAccessory" ||
          componentName == "chkSlotItem")
        {
          string[] checkBaoZangs = { "chkAccessory", "chkSupporterAccessory", "chkSlotItem" };
          int[] baoZangTxts = { 5, 8, 19 };

          int index = 0;
          for (int i = 0; i < checkBaoZangs.Length; i++)
          {
            if (checkBaoZangs[i] == componentName)
            {
              index = i;
              break;
            }
          }

          GUI.DrawTexture(rect, component._texture2DList[0]);

          if (_checkBaoZang[index])
          {
            GUI.DrawTexture(rect, component._texture2DList[1]);
          }

          rect.x += 50;

          GUI.Label(rect, TextResLang.get(GameConfig.TextResGroupEnum.ItemType, baoZangTxts[index]));

          rect.x -= 50;
          rect.width += 60;

          if (!_openedPopup && GUIMain.Instance.drawDummyButton(rect))
          {
            GUIMain.Instance.onButtonPressed(componentGroup, listItemIndex, component);
          }

          return true;
        }
      }

      //-------------------
      // CheckJunXu
      //-------------------
      else if (_filterMethod == FilterMethod.CANG_KU_JUN_XU)
      {
        if (componentName == "chkFoodHp" || componentName == "chkFoodMp" || componentName == "chkRevive")
        {
          string[] checkJunXus = { "chkFoodHp", "chkFoodMp", "chkRevive" };
          int[] junXuTxts = { 10, 11, 12 };

          int index = 0;
          for (int i = 0; i < checkJunXus.Length; i++)
          {
            if (checkJunXus[i] == componentName)
            {
              index = i;
              break;
            }
          }

          GUI.DrawTexture(rect, component._texture2DList[0]);

          if (_checkJunXu[index])
          {
            GUI.DrawTexture(rect, component._texture2DList[1]);
          }

          rect.x += 50;

          GUI.Label(rect, TextResLang.get(GameConfig.TextResGroupEnum.ItemType, junXuTxts[index]));

          rect.x -= 50;
          rect.width += 60;

          if (!_openedPopup && GUIMain.Instance.drawDummyButton(rect))
          {
            GUIMain.Instance.onButtonPressed(componentGroup, listItemIndex, component);
          }

          return true;
        }
      }

      // Any other component of this group is reported as handled, whether or not it was drawn.
      return true;
    }

    return false;
  }

  /// <summary>
  /// Opens the popup. If hashCode matches the previous call, the earlier choices and input copy are
  /// kept and the new list is ignored. A null list throws when it has to be copied.
  /// </summary>
  public void display(FilterMethod filterMethod, int hashCode, List<ItemCharSupporterInfo> inputItemCharSupporterInfoList,
    SortDelegate sortDelegate)
  {
    // Registers this handler's group as non-freezable before freezing, so the popup stays usable
    // while everything else is blocked until OK or Cancel.
    GUIMain.Instance.setNonFreezableComponentGroup(getName());
    GUIMain.Instance.setFreezeGUI(true);

    _filterMethod = filterMethod;
    _openedPopup = false;

    // Only reset, when it is different.
    if (_preInputHashCode != hashCode)
    {
      // Example: calls with hash codes 5, 5, 7 reset only on the first and third calls.
      _preInputHashCode = hashCode;

      // Reset
      reset();

      // This is a reference comparison. When the caller passes this handler's own list, the copy
      // is skipped, since clearing it first would empty the source.
      if (inputItemCharSupporterInfoList != _inputList)
      {
        _inputList.Clear();

        foreach (ItemCharSupporterInfo itemCharSupporterInfo in inputItemCharSupporterInfoList)
        {
          _inputList.Add(itemCharSupporterInfo);
        }
      }
    }

    // The callback is replaced on every call, even when the hash code matches.
    _sortDelegate = sortDelegate;
  }

  /// <summary>
  /// Makes the next display reset and recopy, unless that call also passes 0.
  /// </summary>
  public void resetHashCode()
  {
    _preInputHashCode = 0;
  }

  /// <summary>
  /// Returns every choice to its starting state: dropdown closed, first sort order, and the
  /// checkboxes set by these loops marked as checked.
  /// </summary>
  private void reset()
  {
    _openedPopup = false;
    _sortIndex = 0;

    // Checked flags pass entries through, so nothing is removed by a checkbox until the user
    // clears one.
    _checkChar = true;
    _checkSupporter = true;

    for (int i = 0; i < 6; i++)
    {
      _checkWeapon[i] = true;
    }

    for (int i = 0; i < 3; i++)
    {
      _checkArmor[i] = true;
    }

    for (int i = 0; i < 3; i++)
    {
      _checkBaoZang[i] = true;
    }

    for (int i = 0; i < 3; i++)
    {
      _checkJunXu[i] = true;
    }

    for (int i = 0; i < 5; i++)
    {
      _checkRare[i] = true;
    }
    for (int i = 0; i < 5; i++)
    {
      _checkStar[i] = true;
    }
  }

  /// <summary>
  /// Rebuilds _sortedList from _inputList in two passes. The first drops entries that fail the
  /// category test for _filterMethod or the rarity and quality flags. The second orders what
  /// remains with the comparer for _sortIndex.
  /// </summary>
  private void sort()
  {
    _sortedList.Clear();

    foreach (ItemCharSupporterInfo itemCharSupporterInfo in _inputList)
    {
      // Only entries flagged as character or supporter can be dropped here; anything else passes
      // this test.
      if (_filterMethod == FilterMethod.CANG_KU_JIANG_FU)
      {
        if (!_checkChar && itemCharSupporterInfo._isChar)
        {
          continue;
        }

        if (!_checkSupporter && itemCharSupporterInfo._isSupporter)
        {
          continue;
        }
      }

      // This category is stricter than the others. Non-items, non-weapons and weapon types missing
      // from the table are all dropped, even when every box is checked.
      if (_filterMethod == FilterMethod.CANG_KU_WEAPON)
      {
        if (!itemCharSupporterInfo._isItem)
        {
          continue;
        }

        // Only weapons pass
        if (itemCharSupporterInfo.ItemData.itemInfo.itemSubClass != InvItemSubClass.WEAPON)
        {
          continue;
        }

        // Check if weapon type passed filter?
        int type = (int)(itemCharSupporterInfo.ItemData.itemInfo.weaponType);

        int index = -1;
        int[] weaponTypes = { 1, 2, 5, 7, 9 };
        for (int i = 0; i < weaponTypes.Length; i++)
        {
          if (type == weaponTypes[i])
          {
            index = i;
            break;
          }
        }

        // Example: weapon type 5 maps to slot 2, so the item stays only while the third weapon box
        // is checked.
        if (index == -1 || !_checkWeapon[index])
        {
          continue;
        }
      }

      if (_filterMethod == FilterMethod.CANG_KU_ARMOR)
      {
        if (!itemCharSupporterInfo._isItem)
        {
          continue;
        }

        // Only equipment passes
        if (itemCharSupporterInfo.ItemData.itemInfo.itemClass != InvItemClass.EQUIP)
        {
          continue;
        }

        InvItemSubClass[] classes = { InvItemSubClass.HELMET, InvItemSubClass.BODY_ARMOR, InvItemSubClass.LEG_ARMOR };

        int index = -1;
        for (int i = 0; i < classes.Length; i++)
        {
          if (itemCharSupporterInfo.ItemData.itemInfo.itemSubClass == classes[i])
          {
            index = i;
            break;
          }
        }

        // Equipment whose subclass is not helmet, body armor or leg armor gets index -1 and
        // passes. Only a cleared box for a listed subclass removes an item.
        if (index != -1 && !_checkArmor[index])
        {
          continue;
        }
      }

      if (_filterMethod == FilterMethod.CANG_KU_BAO_ZANG)
      {
        if (!itemCharSupporterInfo._isItem)
        {
          continue;
        }

        InvItemSubClass[] classes = { InvItemSubClass.ACCESSORY, InvItemSubClass.SUPPORTER_ACCESSORY, InvItemSubClass.SLOT_ITEM };

        int index = -1;
        for (int i = 0; i < classes.Length; i++)
        {
          if (itemCharSupporterInfo.ItemData.itemInfo.itemSubClass == classes[i])
          {
            index = i;
            break;
          }
        }

        // Items outside the three listed subclasses pass; only a cleared box removes an item.
        if (index != -1 && !_checkBaoZang[index])
        {
          continue;
        }
      }

      if (_filterMethod == FilterMethod.CANG_KU_JUN_XU)
      {
        if (!itemCharSupporterInfo._isItem)
        {
          continue;
        }

        InvItemSubClass[] classes = { InvItemSubClass.FOOD_HP, InvItemSubClass.FOOD_MP, InvItemSubClass.FOOD_REVIVE };

        int index = -1;
        for (int i = 0; i < classes.Length; i++)
        {
          if (itemCharSupporterInfo.ItemData.itemInfo.itemSubClass == classes[i])
          {
            index = i;
            break;
          }
        }

        // Items outside the three listed subclasses pass; only a cleared box removes an item.
        if (index != -1 && !_checkJunXu[index])
        {
          continue;
        }
      }

      if (itemCharSupporterInfo.canDisplayRare())
      {
        int rare = itemCharSupporterInfo.getRare();
        // Rarity 5 shares slot 4 with rarity 4, so the five flags cover the values 0 to 5; any
        // other value falls outside the array.
        if (rare == 5)
        {
          rare = 4;
        }

        if (!_checkRare[rare])
        {
          continue;
        }
      }

      if (itemCharSupporterInfo.canDisplayQuality())
      {
        int quality = itemCharSupporterInfo.getQuality();

        // Quality indexes the flags directly and must be 0 to 4. For example, quality 2 is kept
        // only while the three-star box is checked.
        if (!_checkStar[quality])
        {
          continue;
        }
      }

      _sortedList.Add(itemCharSupporterInfo);
    }

    // An index outside 0 to 5 matches no case and leaves the filtered order unchanged.
    SortMethod sortMethod = (SortMethod)(_sortIndex);
    switch (sortMethod)
    {
      case SortMethod.SORT_TYPE:
        ItemCharSupporterInfo.Sort(_sortedList, new ItemCharSupporterInfo.TypeComparer());
        break;

      case SortMethod.SORT_EQUIPED:
        ItemCharSupporterInfo.Sort(_sortedList, new ItemCharSupporterInfo.EquipedComparer());
        break;

      case SortMethod.SORT_QUALITY_H_L:
        ItemCharSupporterInfo.Sort(_sortedList, new ItemCharSupporterInfo.QualityDecendingComparer());
        break;

      case SortMethod.SORT_QUALITY_L_H:
        ItemCharSupporterInfo.Sort(_sortedList, new ItemCharSupporterInfo.QualityAscendingComparer());
        break;

      case SortMethod.SORT_LEVEL_H_L:
        ItemCharSupporterInfo.Sort(_sortedList, new ItemCharSupporterInfo.LevelDecendingComparer());
        break;

      case SortMethod.SORT_LEVEL_L_H:
        ItemCharSupporterInfo.Sort(_sortedList, new ItemCharSupporterInfo.LevelAscendingComparer());
        break;
    }
  }
}

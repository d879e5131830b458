/*
 * Draws card faces for characters, supporters and inventory items, front and back, using Unity's
 * immediate-mode GUI. Each card is drawn inside a GUI group of the card size, so every layout rect
 * is relative to the card's top-left corner. The textures, fonts, styles and rects are
 * inspector-set fields that all draw methods read; only drawScaleTexture changes one, the border
 * of textureScaleStyle, and it restores it before returning. Material items are not drawn
 * themselves: the item methods look up the compound result in Inventory.mainInstance and pass it
 * to the character, supporter or item method. drawItemAttr supplies the attribute rows for the
 * item back and, optionally, the item front. Because the methods issue GUI calls, they must run
 * during an OnGUI pass.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class CardMenu : MonoBehaviour
{
	const int KINGDOM_ICON = 0;
	const int ATK_ICON = 1;
	const int DEF_ICON = 2;
	const int PROTRAIT_UPPER_RIGHT = 3;
	const int PROTRAIT_LOWER_LEFT = 4;
	const int PROTRAIT_LOWER_RIGHT = 5;
	const int QUALITY_MAX = 5;
	/// <summary>
	/// Language-table group index that drawItemBackCard uses for the slot item's applicable-type
	/// line.
	/// </summary>
	const int EXTRA_NAME_GROUP_ID = 15;

	/// <summary>
	/// Card art for one kingdom: fTex and bTex are the front and back backgrounds, headIconBTex
	/// sits behind the head icon, and cardFrameTex is drawn through drawScaleTexture so its corners
	/// keep their size.
	/// </summary>
	[Serializable]
	public class CardTextureGroup
	{
		public Texture fTex;
		public Texture bTex;
		public Texture headIconBTex;
		public Texture cardBTex;
		public Texture2D cardFrameTex;
	}
	/// <summary>
	/// Indexed directly by a character's or supporter's kingdomNameId, so it needs an entry for
	/// every kingdom id in use.
	/// </summary>
	public CardTextureGroup[] cardTextureGroupList;

	/// <summary>
	/// Art used for every non-material item card, whatever the kingdom.
	/// </summary>
	public CardTextureGroup equipCardTextureGroup;

	/// <summary>
	/// Not serialized, so the 288 by 407 initializer is the size at runtime rather than a value
	/// stored with the scene; every draw method sizes its card group from it.
	/// </summary>
	[NonSerialized]
	public Vector2 cardSize = new Vector2 (288, 407);
	/// <summary>
	/// Card-local rects shared by the card faces; the item fields are used for equipment cards and
	/// material scrap overlays, the others for characters and supporters.
	/// </summary>
	[Serializable]
	public class CardTextureRectGroup
	{
		public Rect cardTexRect;
		public Rect headIconBTexRect;
		public Rect headIconTexRect;
		public Rect cardProtraitRect;
		public Rect cardFrameRect;
		public Rect scrapRect;
		public Rect itemCardFrameRect;
		public Rect itemProtraitRect;
		public Rect itemScrapRect;
	}
	public CardTextureRectGroup cardTextureRectGroup;

	/// <summary>
	/// scrapTex is the overlay for a material stack above 10; scrapTexGroup holds one overlay per
	/// quantity from 1 to 10 (see getScrapTextureWith).
	/// </summary>
	public Texture2D scrapTex;
	public Texture2D[] scrapTexGroup;
	/// <summary>
	/// drawScaleTexture sets this style's background and border on each call.
	/// </summary>
	public GUIStyle textureScaleStyle;

	[Serializable]
	public class TextureRect
	{
		public Texture2D texture;
		public Rect rect;
	}

	/// <summary>
	/// Fixed decorations on the character back; entries with a null texture are skipped.
	/// </summary>
	public TextureRect[] cardBackAttrTexture;

	public Texture2D cardQualityOffTex;
	public Texture2D cardQualityOnTex;
	
	public Rect itemCardDescRect;
	public GUIStyle itemCardDescStyle;
	
	public Texture2D cardLevelLabelTex;
	/// <summary>
	/// Bitmap font for the level number on character and equipment fronts.
	/// </summary>
	public GuiTextureFont fontLevel;

	/// <summary>
	/// Indexed by the integer value of WeaponType, so it needs one entry for each weapon type that
	/// occurs.
	/// </summary>
	public Texture2D[] cardPhyAtkLabelTex;
	
	[Serializable]
	public class KingdomCard
	{
		public Texture2D cardKingdomBgTex;
		public Texture2D cardBackKingdomBgTex;
		public Texture2D[] cardKingdomFgTex;
	}

	//slot item
	
	public Rect cardNameVRect = new Rect(10, 245, 46, 91);
	
	/// <summary>
	/// Level label and value sit in the card's lower corners; the level is drawn centered and the
	/// attack value left-aligned.
	/// </summary>
	public Rect cardLevelLabelRect = new Rect(8, 340, 36, 22);
	public Rect cardLevelValueRect = new Rect(226, 371, 52, 32);
	public Rect cardPhyAtkLabelRect = new Rect(10, 373, 26, 32);
	public Rect cardPhyAtkValueRect = new Rect(40, 373, 62, 28);

	public GuiTextureFont fontAttrib;

	//slot back
	public Rect backNameRect = new Rect(30, 50, 96, 30);
	public Rect backNameHRect = new Rect(30, 47, 95, 35);
	public Rect backNickNameRect = new Rect(126, 50, 78, 30);
	
	public Rect backKingdomFgRect = new Rect(207, 42, 54, 56);
	
	/// <summary>
	/// The first quality star sits at the top right, and each further star moves left by
	/// backQualityPitchX. With the default -27, quality 2 draws stars at x 251, 224 and 197.
	/// </summary>
	public Rect backQualityRect = new Rect(251, 8, 27, 24);
	public int backQualityPitchX = -27;
	
	/// <summary>
	/// Stat slots on the character back. drawCharCardBack shows max HP, strength and vitality, then
	/// physical attack in dexRect and physical defense in leadRect.
	/// </summary>
	public Rect hpMaxRect = new Rect(84, 103, 60, 28);
	public Rect spMaxRect = new Rect(198, 103, 60, 28);
	public Rect strRect = new Rect(84, 140, 60, 28);
	public Rect vitRect = new Rect(188, 140, 60, 28);
	public Rect dexRect = new Rect(84, 178, 60, 28);
	public Rect leadRect = new Rect(188, 178, 60, 28);
	
	/// <summary>
	/// First teammate line. Each drawn line moves down by this rect's height of 28, and
	/// teammateMaxLine limits how many lines are allowed.
	/// </summary>
	public Rect teammateEffectRect = new Rect(4, 217, 280, 28);
	public int teammateMaxLine = 6;
	
	public GUIStyle backNameStyle;
	public GUIStyle backNumberStyle;
	public GUIStyle backEffectStyle;
	public GUIStyle negBackEffectStyle;
	
	//supporter front
	public Texture2D[] diceTex;
	/// <summary>
	/// Dice icon and skill name at the bottom of the supporter front.
	/// </summary>
	public Rect diceRect = new Rect(9, 364, 36, 36);
	public Rect supportSkillNameRect = new Rect(57, 369, 215, 30);
	
	//supporter back
	public Rect supporterSkillLabelRect = new Rect(30, 105, 60, 30);
	public Rect supporterSkillColonRect = new Rect(100, 105, 15, 30);
	public Rect supporterSkillNameRect = new Rect(115, 105, 148, 30);
	public Rect supporterCostLabelRect = new Rect(30, 135, 60, 30);
	public Rect supporterCostColonRect = new Rect(100, 135, 15, 30);
	public Rect supporterCostValueRect = new Rect(115, 135, 138, 30);
	
	/// <summary>
	/// Start of the effect list on the supporter back. Section headers use the label rect and
	/// entries use the indented desc rect, and both are restacked below one another.
	/// </summary>
	public Rect supporterEffectLabelRect = new Rect(30, 165, 220, 30);
	public Rect supporterEffectDescRect = new Rect(40, 165, 210, 30);
	public GUIStyle skillNameStyle;
	public GUIStyle supporterEffectStyle;
	
	//inv back
	public Texture2D invItemBgTex;
	public Texture2D slotItemBgTex;
	public Rect itemNameRect = new Rect(85, 18, 140, 30);
	public Rect itemProtraitRect = new Rect(64, 51, 206, 206);
	public Rect[] itemFgRects = new Rect[]{new Rect(64, 241, 206, 16)};
	public GUIStyle itemNameStyle;

	public Texture[] itemFgTex;

	public Texture2D itemLevelLabelTex;
	public GuiTextureFont fontItemLevel;

	public Rect itemWeaponTypeFrameRect = new Rect(10, 357, 41, 41);
	public GUIStyle itemWeaponTypeFrameStyle;
	public Rect itemValueRangeRect = new Rect(60, 362, 180, 32);
	public Rect itemWeaponType2FrameRect = new Rect(135, 357, 41, 41);
	public Rect itemValueRange2Rect = new Rect(187, 362, 60, 32);

	public Texture2D itemHpIcon;
	public Texture2D itemMpIcon;

	public Texture2D otherEquipLabelTex;
	public Texture2D itemSlotLampOff;
	public Texture2D itemSlotLampOn;
	/// <summary>
	/// Slot rows on the equipment front. Each slot gets its own group, starting here and moving
	/// down by the 30-pixel height; the lamp, name and quality rects are relative to that group.
	/// </summary>
	public Rect itemSlotGroupRect = new Rect(68, 250, 204, 30);
	public Rect itemSlotLampRect = new Rect(0, 2, 24, 24);
	public Rect itemSlotNameRect = new Rect(28, 1, 76, 28);
	public Rect itemSlotQualityRect = new Rect(101, 4, 22, 21);
	/// <summary>
	/// Slot-item quality stars advance to the right, unlike the card's quality stars.
	/// </summary>
	public int slotItemQualityPitchX = 17;

	public Rect slotItemModifierRect = new Rect(10, 1, 180, 28);

	//inv front
	public Rect itemFrontModiferRect;
	
	//inv slot back		
	public Texture2D invItemBackBgTex;
	public Texture2D itemBackLine;
	/// <summary>
	/// Dividers on the item back, one above the attribute rows and one above the slot rows.
	/// </summary>
	public Rect itemBackLine1Rect = new Rect(32, 84, 228, 2);
	public Rect itemBackLine2Rect = new Rect(32, 190, 228, 2);
	/// <summary>
	/// First attribute row; later rows move down by its 32-pixel height. The colon and value are
	/// drawn at these x offsets inside the row.
	/// </summary>
	public Rect itemBackModiferRect = new Rect(28, 89, 256, 32);
	/// <summary>
	/// Cap on attribute rows for equipment and slot items in drawItemAttr; the minimum-level row
	/// counts toward it.
	/// </summary>
	public int itemBackModiferCount = 3;
	public int itemBackModifierColonRectX = 100;
	public int itemBackModifierValueRectX = 112;

	/// <summary>
	/// Slot rows on the item back are 60 high, so each fits the name line plus, at y 30 inside the
	/// row, the slot item's first effect.
	/// </summary>
	public Rect itemBackSlotRowRect = new Rect(48, 195, 204, 60);
	public Rect itemBackSlotEffectRect = new Rect(10, 30, 185, 30);
	/// <summary>
	/// Draws t stretched to rect while its corner regions keep their pixel size, using
	/// textureScaleStyle as a nine-slice. Left and top borders are half the size minus 2, right and
	/// bottom half plus 2, so the stretchable middle shrinks to a seam. For a 65-pixel-wide
	/// texture, halfw is 32, giving borders of 30 and 34 and a 1-pixel middle column; a 64-wide
	/// texture gets a zero-width middle.
	/// </summary>
	public void drawScaleTexture (Rect rect, Texture2D t) {
		int halfw = t.width / 2;
		int halfh = t.height / 2;
		textureScaleStyle.border.left = halfw - 2;
		textureScaleStyle.border.top = halfh - 2;
		textureScaleStyle.border.right = halfw + 2;
		textureScaleStyle.border.bottom = halfh + 2;
		textureScaleStyle.normal.background = t;
		GUI.Box (rect, string.Empty, textureScaleStyle);
		// Resets the borders to zero so the shared style does not keep this texture's borders
		// after the call.
		textureScaleStyle.border = new RectOffset (0, 0, 0, 0);
	}
	//character front card
	public void drawCharCard (Vector2 cardPos, CharAttrib charAttrib, bool drawProtraitFlag = true) {
		// The kingdom id picks this card's art from cardTextureGroupList; everything inside the
		// group uses card-local coordinates.
		Rect cardRect = new Rect (cardPos.x, cardPos.y, cardSize.x, cardSize.y);

		GUI.BeginGroup (cardRect);
		GUI.DrawTexture (cardTextureRectGroup.cardTexRect, cardTextureGroupList[charAttrib.kingdomNameId].fTex);
		// When the flag is false the portrait slot stays empty, but the frame and icons are still
		// drawn.
		if (drawProtraitFlag) {
			GUI.DrawTexture (cardTextureRectGroup.cardProtraitRect, charAttrib.charInfo.cardGraphic);
		}
		// Layer order: background, portrait, frame, then the head-icon backing and icon. Drawing
		// the frame after the portrait lets it cover the portrait's edges.
		drawScaleTexture (cardTextureRectGroup.cardFrameRect, cardTextureGroupList[charAttrib.kingdomNameId].cardFrameTex);
		GUI.DrawTexture (cardTextureRectGroup.headIconBTexRect, cardTextureGroupList[charAttrib.kingdomNameId].headIconBTex);
		GUI.DrawTexture (cardTextureRectGroup.headIconTexRect, charAttrib.charInfo.headIconCard);
		Rect qualityRect = backQualityRect;
		// The loop runs quality + 1 times, so quality 0 shows one star.
		for (int i = 0; i <= charAttrib.quality; i++) {
			GUI.DrawTexture (qualityRect, cardQualityOnTex);
			qualityRect.x += backQualityPitchX;
		}

		// The vertical name keeps its texture's pixel size. A texture taller than the 91-high slot
		// moves up by the excess so its bottom stays at y 336; for example, height 120 moves y
		// from 245 to 216.
		Rect charNameVRect = cardNameVRect;
		charNameVRect.width = charAttrib.charInfo.nameVGraph.width;
		charNameVRect.height = charAttrib.charInfo.nameVGraph.height;
		if (charNameVRect.height > cardNameVRect.height) {
			charNameVRect.y -= charNameVRect.height - cardNameVRect.height;
		}

		GUI.DrawTexture (charNameVRect, charAttrib.charInfo.nameVGraph, ScaleMode.StretchToFill);

		GUI.DrawTexture (cardLevelLabelRect, cardLevelLabelTex);
		fontLevel.drawString (cardLevelValueRect, charAttrib.level.ToString (), 1, 1, TextAnchor.MiddleCenter);

		// Reads the first weapon category, so charInfo.weaponCategories must hold at least one
		// entry.
		WeaponType weaponType = charAttrib.charInfo.weaponCategories [0].weaponType;
		UnitAttrib unitAttrib = new UnitAttrib ();
		// Power comes from calcPower on a fresh UnitAttrib, with null for the other three
		// arguments; the label texture beside it is picked by weapon type.
		int power = charAttrib.calcPower (unitAttrib, null, null, null);
		GUI.DrawTexture (cardPhyAtkLabelRect, cardPhyAtkLabelTex [(int)weaponType]);
		fontAttrib.drawString (cardPhyAtkValueRect, power.ToString (), 1, 1, TextAnchor.MiddleLeft);
		GUI.EndGroup ();	
	}
	//character slot back
	public void drawCharCardBack (Vector2 cardPos, CharAttrib charAttrib, LanguageString langStr,
		IEnumerable<CharAttrib> teamMembers, IEnumerable<SupporterAttrib> teamSupporters) {
		// Draws the character back: name, quality stars, fixed decorations, stats, and a list of
		// teammate bonuses, each styled by whether it is active for the given team.
		CharInfo charInfo = charAttrib.charInfo;
		Rect cardRect = new Rect (cardPos.x, cardPos.y, cardSize.x, cardSize.y);
		GUI.BeginGroup (cardRect);
		GUI.DrawTexture (cardTextureRectGroup.cardTexRect, cardTextureGroupList[charAttrib.kingdomNameId].bTex);
		GUIStyle nameStyle = backNameStyle;
		// A horizontal name graphic is drawn at its own pixel size; without one, the name comes
		// from the character-name language group.
		if (charInfo.nameHGraph != null) {
			Rect nameHRect = backNameHRect;
			nameHRect.width = charInfo.nameHGraph.width;
			nameHRect.height = charInfo.nameHGraph.height;
			GUI.DrawTexture (nameHRect, charInfo.nameHGraph);
		} else {
			GUI.Label (backNameRect, langStr.defLang[CharBaseInfo.CHAR_NAME_GROUP_ID][charInfo.charUniqueNameId], nameStyle);
		}
		
		GUIStyle numberStyle = backNumberStyle;

		Rect qualityRect = backQualityRect;
		for (int i = 0; i <= charAttrib.quality; i++) {
			GUI.DrawTexture (qualityRect, cardQualityOnTex);
			qualityRect.x += backQualityPitchX;
		}
		int rectLen = cardBackAttrTexture.Length;
		for (int i = 0; i < rectLen; i++) {
			if (cardBackAttrTexture [i].texture != null) {
				GUI.DrawTexture (cardBackAttrTexture [i].rect, cardBackAttrTexture [i].texture);
			}
		}

		// Primary and current attributes are computed into fresh objects on every draw, so nothing
		// is carried between frames.
		CharPrimaryAttrib primalyAttrib = new CharPrimaryAttrib ();
		charAttrib.calcPrimaryAttrib (primalyAttrib);

		UnitAttrib unitAttrib = new UnitAttrib ();
		charAttrib.calcCurAttrib (unitAttrib, null, null, null);

		GUI.Label (hpMaxRect, unitAttrib.hpMax.ToString(), numberStyle);
		GUI.Label (strRect, primalyAttrib.str.ToString(), numberStyle);
		GUI.Label (vitRect, primalyAttrib.vit.ToString(), numberStyle);

		WeaponType weaponType = charAttrib.charInfo.weaponCategories [0].weaponType;
		GUI.Label (dexRect, unitAttrib.phyAtk.ToString(), numberStyle);
		GUI.Label (leadRect, unitAttrib.phyDef.ToString(), numberStyle);
		// teammateEffectCountRect walks down the card by one line per drawn box, and
		// totalEffectNum counts those lines.
		Rect teammateEffectCountRect = teammateEffectRect;
		int totalEffectNum = 0;
		foreach (TeammateAttribModifier team in charInfo.teammateAttribModifiers) {
			// Checks room for one heading line plus this group's modifier lines against
			// teammateMaxLine. The first group that fails ends the list, so later groups are not
			// shown even if they are smaller. With 6 lines allowed, 0 used and 3 modifiers, the
			// check sees 4 and the group is drawn.
			if (totalEffectNum + 1 + team.attributeModifiers.Length > teammateMaxLine) {
				break;
			}
			// Each group is styled by whether isTeammateAttribModifierActive holds for the passed
			// team members and supporters.
			GUIStyle style =  charAttrib.isTeammateAttribModifierActive (team, teamMembers, teamSupporters) ?
				backEffectStyle :negBackEffectStyle;
			// When both character ids are set, a heading line is followed by an indented line
			// naming both characters; an id of zero counts as unset.
			if (team.charUniqueNameId != 0 && team.charUniqueNameId2 != 0) {
				if (team.displayTeamModifierNameId > 0) {
					GUI.Box (teammateEffectCountRect, string.Format ("{0}: {1}", langStr.defLang[CharBaseInfo.ATTRIB_NAME_GROUP_ID][36], langStr.defLang[20][team.displayTeamModifierNameId]), style);
				} else {
					GUI.Box (teammateEffectCountRect, langStr.defLang[CharBaseInfo.ATTRIB_NAME_GROUP_ID][36], style);
				}
				totalEffectNum++;
				teammateEffectCountRect.y += teammateEffectCountRect.height;
				// The second line is indented 10 pixels from the heading.
				Rect ownerRect = teammateEffectCountRect;
				ownerRect.x += 10;
				GUI.Box (ownerRect, string.Format (langStr.defLang[CharBaseInfo.ATTRIB_NAME_GROUP_ID][34], 
					langStr.defLang [CharBaseInfo.CHAR_NAME_GROUP_ID] [team.charUniqueNameId],
					langStr.defLang [CharBaseInfo.CHAR_NAME_GROUP_ID] [team.charUniqueNameId2]), style);
				totalEffectNum++;
				teammateEffectCountRect.y += teammateEffectCountRect.height;
			} else if (team.charUniqueNameId != 0) {
				if (team.displayTeamModifierNameId > 0) {
					GUI.Box (teammateEffectCountRect, string.Format ("{0}: {1}", langStr.defLang[CharBaseInfo.ATTRIB_NAME_GROUP_ID][36], langStr.defLang[20][team.displayTeamModifierNameId]), style);
				} else {
					GUI.Box (teammateEffectCountRect, langStr.defLang[CharBaseInfo.ATTRIB_NAME_GROUP_ID][36], style);
				}
				totalEffectNum++;
				teammateEffectCountRect.y += teammateEffectCountRect.height;
				Rect memberRect = teammateEffectCountRect;
				memberRect.x += 10;

				GUI.Box (memberRect, string.Format (langStr.defLang[CharBaseInfo.ATTRIB_NAME_GROUP_ID][33], 
					langStr.defLang [CharBaseInfo.CHAR_NAME_GROUP_ID] [team.charUniqueNameId]), style);
				totalEffectNum++;
				teammateEffectCountRect.y += teammateEffectCountRect.height;
			} else if (team.charUniqueNameId2 != 0) {
				if (team.displayTeamModifierNameId > 0) {
					GUI.Box (teammateEffectCountRect, string.Format ("{0}: {1}", langStr.defLang[CharBaseInfo.ATTRIB_NAME_GROUP_ID][36], langStr.defLang[20][team.displayTeamModifierNameId]), style);
				} else {
					GUI.Box (teammateEffectCountRect, langStr.defLang[CharBaseInfo.ATTRIB_NAME_GROUP_ID][36], style);
				}
				totalEffectNum++;
				teammateEffectCountRect.y += teammateEffectCountRect.height;
				Rect memberRect = teammateEffectCountRect;
				memberRect.x += 10;

				GUI.Box (memberRect, string.Format (langStr.defLang[CharBaseInfo.ATTRIB_NAME_GROUP_ID][33], 
					langStr.defLang [CharBaseInfo.CHAR_NAME_GROUP_ID] [team.charUniqueNameId2]), style);
				totalEffectNum++;
				teammateEffectCountRect.y += teammateEffectCountRect.height;	
			} else if (team.itemNameId != 0) {
				GUI.Box(teammateEffectCountRect, string.Format(langStr.defLang[CharBaseInfo.ATTRIB_NAME_GROUP_ID][35], langStr.defLang [InvItemInfo.ITEM_NAME_GROUP_ID] [team.itemNameId]), style);
				totalEffectNum++;
				teammateEffectCountRect.y += teammateEffectCountRect.height;				
			}

			// Each modifier value is formatted with a per-modifier-type format string from the
			// language table, one line per modifier.
			foreach (UnitAttribModifierInfo unitAttribMod in team.attributeModifiers) {
				GUI.Box (teammateEffectCountRect, unitAttribMod.modifierValue.ToString(langStr.defLang[UnitAttrib.ATTRIB_MODIFIER_NAME_GROUP_ID][(int)unitAttribMod.modifierType]), style);
				totalEffectNum++;
				teammateEffectCountRect.y += teammateEffectCountRect.height;
			}
		}
		GUI.EndGroup ();
	}
	//supporter front
	public void drawSupporterCard (Vector2 cardPos, SupporterAttrib supporterAttrib, LanguageString langStr) {
		// The supporter front uses the same layers as the character front but shows a dice icon
		// and a skill name instead of level and power.
		SupporterInfo supporterInfo = supporterAttrib.supporterInfo;

		Rect cardRect = new Rect (cardPos.x, cardPos.y, cardSize.x, cardSize.y);
		GUI.BeginGroup (cardRect);
		GUI.DrawTexture (cardTextureRectGroup.cardTexRect, cardTextureGroupList[supporterAttrib.kingdomNameId].fTex);
		GUI.DrawTexture (cardTextureRectGroup.cardProtraitRect, supporterInfo.cardGraphic);
		drawScaleTexture (cardTextureRectGroup.cardFrameRect, cardTextureGroupList[supporterAttrib.kingdomNameId].cardFrameTex);
		GUI.DrawTexture (cardTextureRectGroup.headIconBTexRect, cardTextureGroupList[supporterAttrib.kingdomNameId].headIconBTex);
		GUI.DrawTexture (cardTextureRectGroup.headIconTexRect, supporterAttrib.supporterInfo.headIconCard);
		
		Rect qualityRect = backQualityRect;
		for (int i = 0; i <= supporterAttrib.quality; i++) {
			GUI.DrawTexture (qualityRect, cardQualityOnTex);
			qualityRect.x += backQualityPitchX;
		}
		
		Rect charNameVRect = cardNameVRect;
		charNameVRect.width = supporterInfo.nameVGraph.width;
		charNameVRect.height = supporterInfo.nameVGraph.height;
		if (charNameVRect.height > cardNameVRect.height) {
			charNameVRect.y -= charNameVRect.height - cardNameVRect.height;
		}
		
		GUI.DrawTexture (charNameVRect, supporterInfo.nameVGraph, ScaleMode.StretchToFill);
		GUIStyle styleSkillName = skillNameStyle;

		// An active supporter uses its first skill's name and MP cost. Otherwise the passive skill
		// name is shown, and the cost is the first negative MP_MAX_ADD modifier, negated, so a
		// modifier of -200 gives a cost of 200.
		int skillId = 0;
		int cost = 0;
		if (supporterAttrib.supporterSkills.Length > 0) {
			skillId = supporterAttrib.supporterSkills[0].skillNameId;
			cost = supporterAttrib.supporterSkills[0].mpCost;	
		} else {
			skillId = supporterInfo.passiveSkillNameId;
			foreach (UnitAttribModifierInfo modifier in supporterAttrib.unitAttribModifiers) {
				if (modifier.modifierType == UnitAttribModifierEnum.MP_MAX_ADD && modifier.modifierValue < 0) {
					cost = -1 * modifier.modifierValue;
					break;
				}
			}

		}
			
		// Cost maps to a dice texture by hundreds, clamped to at least 1 and at most the last
		// index; a cost of 0 uses texture 0. With six textures, 250 picks 2, 50 picks 1 and 900
		// picks 5.
		int diceIdx = 0;
		if (cost > 0) {
			diceIdx = Mathf.Clamp (cost / 100, 1, diceTex.Length - 1);
		}
		// A missing dice texture is not drawn.
		if (diceTex [diceIdx] != null) {
			GUI.DrawTexture (diceRect, diceTex [diceIdx]);
		}
		
		// Skill names come from language group 12; an id of 0 draws no name.
		if (skillId != 0) {
			GUI.Label (supportSkillNameRect, langStr.defLang [12] [skillId], styleSkillName);
		}		
		GUI.EndGroup ();
	}
	//supporter back
	public void drawSupporterCardBack (Vector2 cardPos, SupporterAttrib supporterAttrib, LanguageString langStr) {
		SupporterInfo supporterInfo = supporterAttrib.supporterInfo;
		
		Rect cardRect = new Rect (cardPos.x, cardPos.y, cardSize.x, cardSize.y);
		GUI.BeginGroup (cardRect);
		GUI.DrawTexture (cardTextureRectGroup.cardTexRect, cardTextureGroupList[supporterAttrib.kingdomNameId].bTex);
		
		GUIStyle nameStyle = backNameStyle;
		// Here the horizontal name graphic goes through GUI.Label with the name style, whereas the
		// character back draws it as a plain texture.
		if (supporterInfo.nameHGraph != null) {
			Rect nameHRect = backNameHRect;
			nameHRect.width = supporterInfo.nameHGraph.width;
			nameHRect.height = supporterInfo.nameHGraph.height;
			GUI.Label (nameHRect, supporterInfo.nameHGraph, nameStyle);
		} else {
			GUI.Label (backNameRect, langStr.defLang[CharBaseInfo.CHAR_NAME_GROUP_ID][supporterInfo.charUniqueNameId], nameStyle);
		}
		
		Rect qualityRect = backQualityRect;
		for (int i = 0; i <= supporterAttrib.quality; i++) {
			GUI.DrawTexture (qualityRect, cardQualityOnTex);
			qualityRect.x += backQualityPitchX;
		}
		
		// type records what the back shows: 0 means nothing below the name and stars, 1 an active
		// skill, 2 a passive with at least one listed effect.
		int type = 0;

		int skillNameId = 0;
		int cost = 0;
		int gpCost = 0;
		float coolDown = 0;
		List<string> effectLines = new List<string>();
		List<string> soldierEffectLines = new List<string>();
		
		// An active supporter lists effects from its first skill's events only.
		if (supporterAttrib.supporterSkills.Length > 0) {
			SkillInfo skillInfo = supporterAttrib.supporterSkills[0];
			skillNameId = skillInfo.skillNameId;
			cost = skillInfo.mpCost;
			coolDown = skillInfo.skillCoolDown;
			type = 1;
			foreach (SkillEvent se in skillInfo.events) {
				// Heal events choose one of three formats by which parameters are set, checking
				// para3 first; each format receives para1 and para2.
				if (se.skillEventType == SkillEventEnum.HEAL_SINGLE || se.skillEventType == SkillEventEnum.HEAL_MULTIPLE) {
					string fmt = string.Empty;
					if (se.para3 != 0) {
						fmt = langStr.defLang[CharBaseInfo.ATTRIB_NAME_GROUP_ID][97];	
					} else if (se.para2 != 0) {
						fmt = langStr.defLang[CharBaseInfo.ATTRIB_NAME_GROUP_ID][96];
					} else {
						fmt = langStr.defLang[CharBaseInfo.ATTRIB_NAME_GROUP_ID][95];
					}
					effectLines.Add(string.Format(fmt, se.para1, se.para2));
				} else if (se.paraBuffInfo != null && (se.skillEventType == SkillEventEnum.BUFF_SINGLE || se.skillEventType == SkillEventEnum.BUFF_MULTIPLE ||
					se.skillEventType == SkillEventEnum.DAMAGE_SINGLE || se.skillEventType == SkillEventEnum.DAMAGE_MULTIPLE)) {
					// Buff and damage events that carry buff info add two lines: the formatted
					// modifier value and its duration, cast to int so any fraction is dropped.
					effectLines.Add(se.paraBuffInfo.modifierValue.ToString(langStr.defLang[UnitAttrib.ATTRIB_MODIFIER_NAME_GROUP_ID][(int)se.paraBuffInfo.modifierType]));
					effectLines.Add(string.Format(langStr.defLang[CharBaseInfo.ATTRIB_NAME_GROUP_ID][101], (int)se.paraBuffInfo.duration));
				} else if (se.skillEventType == SkillEventEnum.CLEAN_BUFF_SINGLE || se.skillEventType == SkillEventEnum.CLEAN_BUFF_MULTIPLE) {
					// Clean-buff events choose a line by the signs of para1 and para2; any event
					// that fails the first two tests gets the third line.
					if (se.para1 < 0 && se.para2 > 0) {
						effectLines.Add(langStr.defLang[CharBaseInfo.ATTRIB_NAME_GROUP_ID][100]);
					} else if (se.para1 > 0) {
						effectLines.Add(langStr.defLang[CharBaseInfo.ATTRIB_NAME_GROUP_ID][98]);
					} else {
						effectLines.Add(langStr.defLang[CharBaseInfo.ATTRIB_NAME_GROUP_ID][99]);
					}
				}

			}
		} else {
			// A passive supporter lists its non-zero primary attribute gains for indexes 0 to 3,
			// each with an explicit sign: 5 shows as +5 and -3 as -3.
			skillNameId = supporterInfo.passiveSkillNameId;
			for (int i = 0; i < 4; i++) {
				int atVal = supporterAttrib.unitCharPrimaryAttribGain.getAttrib (i);
				if (atVal != 0) {
					effectLines.Add(langStr.defLang[CharBaseInfo.ATTRIB_NAME_GROUP_ID][40 + i] + atVal.ToString ("+#0;-#0"));
					type = 2;
				}
			}
			// A negative MP_MAX_ADD modifier is held in gpCost and not listed; every other
			// modifier becomes an effect line and marks the card as type 2.
			foreach (UnitAttribModifierInfo modifier in supporterAttrib.unitAttribModifiers) {
				if (modifier.modifierType == UnitAttribModifierEnum.MP_MAX_ADD && modifier.modifierValue < 0) {
					gpCost = -1 * modifier.modifierValue;
				} else {
					effectLines.Add(modifier.modifierValue.ToString(langStr.defLang[UnitAttrib.ATTRIB_MODIFIER_NAME_GROUP_ID][(int)modifier.modifierType]));
					type = 2;
				}
			}
		}
		
		// Soldier lines collect the soldier gains, soldier modifiers and opponent modifiers
		// regardless of type, but they are drawn only when type is non-zero.
		for (int i = 0; i < 4; i++) {
			int atVal = supporterAttrib.soldierCharPrimaryAttribGain.getAttrib (i);
			if (atVal != 0) {
				soldierEffectLines.Add(langStr.defLang[CharBaseInfo.ATTRIB_NAME_GROUP_ID][40 + i] + atVal.ToString ("+#0;-#0"));
			}
		}
		foreach (UnitAttribModifierInfo modifier in supporterAttrib.soldierAttribModifiers) {
			soldierEffectLines.Add(modifier.modifierValue.ToString(langStr.defLang[UnitAttrib.ATTRIB_MODIFIER_NAME_GROUP_ID][(int)modifier.modifierType]));	
		}
		foreach (UnitAttribModifierInfo modifier in supporterAttrib.opponentAttribModifiers) {
			soldierEffectLines.Add(modifier.modifierValue.ToString(langStr.defLang[UnitAttrib.ATTRIB_MODIFIER_NAME_GROUP_ID][(int)modifier.modifierType]));
		}
		
		GUIStyle styleEffect = supporterEffectStyle;

		// With type 0 none of these labels are drawn, so a passive supporter whose only modifier
		// is its MP cost shows just its name and stars.
		if (type != 0) {
			if (type == 1) {
				GUI.Label (supporterSkillLabelRect, langStr.defLang[CharBaseInfo.ATTRIB_NAME_GROUP_ID][73], styleEffect);
			} else {
				GUI.Label (supporterSkillLabelRect, langStr.defLang[CharBaseInfo.ATTRIB_NAME_GROUP_ID][74], styleEffect);
			}
			if (skillNameId != 0) {
				GUI.Label (supporterSkillColonRect, ":", styleEffect);
				GUI.Label (supporterSkillNameRect, langStr.defLang [12] [skillNameId], styleEffect);	
			}
			// The cost line shows the cost in hundreds, with a floor of 1 and no upper limit, so
			// 50 shows 1 and 950 shows 9.
			int diceValue = 0;
			if (cost > 0) {
				diceValue = Mathf.Max (cost / 100, 1);
				GUI.Label (supporterCostLabelRect, langStr.defLang[CharBaseInfo.ATTRIB_NAME_GROUP_ID][75], styleEffect);
				GUI.Label (supporterCostColonRect, ":", styleEffect);
				GUI.Label (supporterCostValueRect, string.Format(langStr.defLang[CharBaseInfo.ATTRIB_NAME_GROUP_ID][80], diceValue), styleEffect);
			}

			// Sections are stacked through nextY: a header in the label rect, then each line in
			// the desc rect at the previous line's bottom. With 30-high rects, the header spans
			// 165 to 195 and the first two lines start at 195 and 225.
			Rect labelRect = supporterEffectLabelRect;
			Rect descRect = supporterEffectDescRect;
			float nextY = labelRect.y;
			if (effectLines.Count > 0) {
				labelRect.y = nextY;
				GUI.Label (labelRect, langStr.defLang[CharBaseInfo.ATTRIB_NAME_GROUP_ID][78], styleEffect);
				nextY = labelRect.yMax;
				for (int i = 0; i < effectLines.Count; i++) {
					descRect.y = nextY;
					GUI.Label (descRect, effectLines[i], styleEffect);
					nextY = descRect.yMax;
				}

				// After the effect lines, an active skill with a positive cooldown adds a cooldown
				// line, and a passive adds one fixed closing line.
				if (type == 1 && coolDown > 0) {
					descRect.y = nextY;
					GUI.Label (descRect, string.Format(langStr.defLang[CharBaseInfo.ATTRIB_NAME_GROUP_ID][81], coolDown), styleEffect);
					nextY = descRect.yMax;
				} else if (type == 2) {
					descRect.y = nextY;
					GUI.Label (descRect, langStr.defLang[CharBaseInfo.ATTRIB_NAME_GROUP_ID][83], styleEffect);
					nextY = descRect.yMax;
				}
			}
			// The soldier section continues from where the effect section ended, or from the first
			// label position if there were no effect lines.
			if (soldierEffectLines.Count > 0) {
				labelRect.y = nextY;
				GUI.Label (labelRect, langStr.defLang[CharBaseInfo.ATTRIB_NAME_GROUP_ID][79], styleEffect);
				nextY = labelRect.yMax;
				for (int i = 0; i < soldierEffectLines.Count; i++) {
					descRect.y = nextY;
					GUI.Label (descRect, soldierEffectLines[i], styleEffect);
					nextY = descRect.yMax;
				}
			}
		}
		GUI.EndGroup ();
	}

	/// <summary>
	/// Materials draw the card of what they compound into, then overlay a scrap texture chosen by
	/// stack size; the overlay is drawn in its own group after the delegated card, so it sits on
	/// top. If the lookup returns null, only the overlay is drawn.
	/// </summary>
	public void drawItemCard (Vector2 cardPos, InvItemData itemData, LanguageString langStr, bool drawAttr = false) {
		InvItemInfo itemInfo = itemData.itemInfo;
		Rect cardRect = new Rect (cardPos.x, cardPos.y, cardSize.x, cardSize.y);
		if (itemInfo.itemClass == InvItemClass.MATERIAL) {
			switch (itemInfo.itemSubClass) {
			case InvItemSubClass.MATERIAL_WEAPON:
			case InvItemSubClass.MATERIAL_SLOT_ITEM:
			{
				// Weapon and slot-item materials both resolve through getCompoundItem and draw
				// that item's front without attribute rows.
				InvItemData resultItem = Inventory.mainInstance.getCompoundItem (itemInfo.itemId);
				if (resultItem != null) {
					drawItemCard (cardPos, resultItem, langStr);
				}
			}
				break;
			case InvItemSubClass.MATERIAL_CHAR:
			{
				CharAttrib resultChar = Inventory.mainInstance.getCompoundChar (itemInfo.itemId);
				if (resultChar != null) {
					drawCharCard (cardPos, resultChar);
				}
			}
				break;
			case InvItemSubClass.MATERIAL_SUPPORTER:
			{
				SupporterAttrib resultSupporter = Inventory.mainInstance.getCompoundSupporter (itemInfo.itemId);
				if (resultSupporter != null) {
					drawSupporterCard (cardPos, resultSupporter, langStr);
				}
			}
				break;
			}
			Texture2D scrapTexture = getScrapTextureWith (itemData.qty);
			GUI.BeginGroup (cardRect);
			GUI.DrawTexture (cardTextureRectGroup.itemScrapRect, scrapTexture);
			GUI.EndGroup ();
		} else {
			// All other classes use the shared equipment art; a missing portrait is left out.
			GUI.BeginGroup (cardRect);
			GUI.DrawTexture (cardTextureRectGroup.cardTexRect, equipCardTextureGroup.fTex);
			if (itemInfo.cardGraphic != null) {
				GUI.DrawTexture (cardTextureRectGroup.itemProtraitRect, itemInfo.cardGraphic);
			}
			drawScaleTexture (cardTextureRectGroup.itemCardFrameRect, equipCardTextureGroup.cardFrameTex);

			// Same vertical-name placement as the character front: taller textures move up so
			// their bottoms stay aligned.
			Rect itemNameVRect = cardNameVRect;
			itemNameVRect.width = itemInfo.nameVTexture.width;
			itemNameVRect.height = itemInfo.nameVTexture.height;
			if (itemNameVRect.height > cardNameVRect.height) {
				itemNameVRect.y -= itemNameVRect.height - cardNameVRect.height;
			}
			
			GUI.DrawTexture (itemNameVRect, itemInfo.nameVTexture, ScaleMode.StretchToFill);
			
			GUIStyle numberStyle = itemNameStyle;
			// Only equipment and slot items show quality stars.
			if (itemInfo.itemClass == InvItemClass.EQUIP || itemInfo.itemClass == InvItemClass.SLOT_ITEM) {
				Rect qualityRect = backQualityRect;
				for (int i = 0; i <= itemData.quality; i++) {
					GUI.DrawTexture (qualityRect, cardQualityOnTex);
					qualityRect.x += backQualityPitchX;
				}
			}
			if (itemInfo.itemClass == InvItemClass.EQUIP) {
				GUI.DrawTexture (cardLevelLabelRect, cardLevelLabelTex);
				// modLevel is shown one higher, so modLevel 0 displays as 1.
				fontLevel.drawString (cardLevelValueRect, (itemData.modLevel + 1).ToString (), 1, 1, TextAnchor.MiddleCenter);

				// Only weapons get the weapon-type icon, indexed by WeaponType's integer value.
				switch (itemInfo.itemSubClass) {
				case InvItemSubClass.WEAPON:
					WeaponType weaponType = itemInfo.weaponType;
					GUI.Box (itemWeaponTypeFrameRect, cardPhyAtkLabelTex [(int)weaponType], itemWeaponTypeFrameStyle);
					break;
				}
				
				// One group per slot up to MaxSlot, stacked by the row height. The off lamp is
				// always drawn; for a filled slot the on lamp is drawn over it, along with the
				// slot item's name and maxQuality + 1 stars.
				Rect modifierRect = itemSlotGroupRect;
				for (int i = 0; i < itemData.MaxSlot; i++) {
					GUI.BeginGroup (modifierRect);
					GUI.DrawTexture (itemSlotLampRect, itemSlotLampOff);

					// slotItemInfos needs at least MaxSlot entries; null marks an empty slot.
					if (itemData.slotItemInfos [i] != null) {
						InvItemInfo slotItemInfo = itemData.slotItemInfos [i];
						GUI.DrawTexture (itemSlotLampRect, itemSlotLampOn);
						GUI.Label (itemSlotNameRect, langStr.defLang[InvItemInfo.ITEM_NAME_GROUP_ID][itemData.slotItemInfos [i].itemNameId], numberStyle);
						
						Rect qualityRect = itemSlotQualityRect;
						for (int j = 0; j <= slotItemInfo.maxQuality; j++) {
							GUI.DrawTexture (qualityRect, cardQualityOnTex);
							qualityRect.x += slotItemQualityPitchX;
						}
					}
					GUI.EndGroup ();
					modifierRect.y += modifierRect.height;
				} 
			} else if (itemInfo.itemClass == InvItemClass.SLOT_ITEM) {
				// Slot items show the on-lamp texture in the weapon-type frame position.
				GUI.DrawTexture (itemWeaponTypeFrameRect, itemSlotLampOn);
			} else if (itemInfo.itemClass == InvItemClass.MATERIAL) {
				switch (itemInfo.itemSubClass) {
				case InvItemSubClass.MATERIAL_WEAPON:
				case InvItemSubClass.MATERIAL_CHAR:
				case InvItemSubClass.MATERIAL_SUPPORTER:
					WeaponType weaponType = itemInfo.weaponType;
					GUI.Box (itemWeaponTypeFrameRect, cardPhyAtkLabelTex [(int)weaponType], itemWeaponTypeFrameStyle);
					break;
				}
			} else	if (itemInfo.itemClass == InvItemClass.QUEST || itemInfo.itemClass == InvItemClass.FUNCTIONAL) {
				if (itemInfo.itemDescId > 0) {
					GUI.Label (itemCardDescRect, TextResLang.get (GameConfig.TextResGroupEnum.ItemDesc, itemInfo.itemDescId),
					           itemCardDescStyle);
				}
			}
			// Attribute rows are drawn inside a group at itemFrontModiferRect, so drawItemAttr's
			// row rects are offset by it; the returned row count is not used here.
			if (drawAttr) {
				GUI.BeginGroup(itemFrontModiferRect);
				int modifierCount;
				drawItemAttr (itemData, langStr, out modifierCount);
				GUI.EndGroup();
			}
			GUI.EndGroup ();
		}
	}
	/// <summary>
	/// Draws an item's attribute rows top-down from itemBackModiferRect in the current GUI group
	/// and returns the number drawn through modifierCount. The rows are a minimum-level line, then,
	/// by class, equipment modifiers, food effects or slot-item modifiers; other classes get only
	/// the level line.
	/// </summary>
	public void drawItemAttr (InvItemData itemData, LanguageString langStr, out int modifierCount) {
		InvItemInfo itemInfo = itemData.itemInfo;
		GUIStyle statStyle = itemNameStyle;
		Rect curRect = itemBackModiferRect;
		modifierCount = 0;
		// The level row is a label, a colon and a value. The colon and value rects start at fixed
		// offsets and shrink by them, so with the default row at x 28 and width 256 the value
		// spans 140 to 284, ending where the row ends.
		if (itemInfo.minLevel > 0) {
			GUI.Label (curRect, langStr.defLang[CharBaseInfo.ATTRIB_NAME_GROUP_ID][104], statStyle);
			GUI.Label (new Rect(curRect.x + itemBackModifierColonRectX, curRect.y, curRect.width - itemBackModifierColonRectX, curRect.height), ":", statStyle);
			GUI.Label(new Rect(curRect.x + itemBackModifierValueRectX, curRect.y, curRect.width - itemBackModifierValueRectX, curRect.height),
					  itemInfo.minLevel.ToString(), statStyle);
			curRect.y += curRect.height;
			modifierCount++;
		}
		if (itemInfo.itemClass == InvItemClass.EQUIP) {
			// postToModifierVector fills one total per modifier type, indexed by the enum's
			// integer value, across UAME_MAX entries.
			int[] attr = new int[(int)UnitAttribModifierEnum.UAME_MAX];
			itemData.postToModifierVector(attr, false);
			// layedDmgRange starts true when all three damage parts are zero, so no damage row is
			// drawn. Otherwise the first damage index reached draws one combined row and sets the
			// flag, so the other two are passed over.
			bool layedDmgRange = (attr[(int)UnitAttribModifierEnum.DMG_MIN_ADD] == 0
								  && attr[(int)UnitAttribModifierEnum.DMG_RANGE_ADD] == 0
								  && attr[(int)UnitAttribModifierEnum.DMG_MAX_ADD] == 0);
			for (int i = 0; i < (int)UnitAttribModifierEnum.UAME_MAX; ++i) {
				if (i == (int)UnitAttribModifierEnum.DMG_MIN_ADD ||
					i == (int)UnitAttribModifierEnum.DMG_RANGE_ADD || i == (int)UnitAttribModifierEnum.DMG_MAX_ADD) {
					if (layedDmgRange)
						continue;
					layedDmgRange = true;

					GUI.Label (curRect, langStr.defLang[CharBaseInfo.ATTRIB_NAME_GROUP_ID][53], statStyle);
					GUI.Label (new Rect(curRect.x + itemBackModifierColonRectX, curRect.y, curRect.width - itemBackModifierColonRectX, curRect.height), ":", statStyle);
					// Combined range: the low end is min plus range-add, the high end min plus
					// max-add, so totals of 10, 2 and 8 show as 12 - 18.
					int minDmg = attr[(int)UnitAttribModifierEnum.DMG_MIN_ADD]+attr[(int)UnitAttribModifierEnum.DMG_RANGE_ADD];
					int maxDmg = attr[(int)UnitAttribModifierEnum.DMG_MIN_ADD]+attr[(int)UnitAttribModifierEnum.DMG_MAX_ADD];
					GUI.Label (new Rect (curRect.x + itemBackModifierValueRectX, curRect.y, curRect.width - itemBackModifierValueRectX, curRect.height),
							   minDmg.ToString() + " - " + maxDmg.ToString(), statStyle);
					} else {
							// Zero totals are passed over before the row advances, so they take no
							// row and add nothing to the count.
							if (attr[i] == 0)
							continue;
							// Physical attack uses the label, colon and value layout; other types
							// are formatted with their language format string.
							if (i == (int)UnitAttribModifierEnum.PHY_ATK_ADD) {
								GUI.Label(curRect, langStr.defLang[CharBaseInfo.ATTRIB_NAME_GROUP_ID][54], statStyle);
								GUI.Label (new Rect(curRect.x + itemBackModifierColonRectX, curRect.y, curRect.width - itemBackModifierColonRectX, curRect.height), ":", statStyle);
								GUI.Label (new Rect(curRect.x + itemBackModifierValueRectX, curRect.y, curRect.width - itemBackModifierValueRectX, curRect.height),
											attr[i].ToString(), statStyle);
							} else {
								GUI.Label(curRect, attr[i].ToString(langStr.defLang[UnitAttrib.ATTRIB_MODIFIER_NAME_GROUP_ID][i]), statStyle);
							}
					}
				// The count includes the level row, so with a cap of 3 and a minimum level set, at
				// most two modifier rows follow.
				curRect.y += curRect.height;
				if (++modifierCount >= itemBackModiferCount)
					break;
			}
		} else if (itemInfo.itemClass == InvItemClass.FOOD) {
			// Each food effect can add up to three rows, one each for HP, MP and buff cleaning;
			// food rows are not limited by itemBackModiferCount.
			foreach (ImmediateEffect ied in itemInfo.immediateEffects) {
				// Revive takes precedence, then percentage-of-max HP, then flat HP; all three
				// formats receive both the flat and the percentage values.
				if (ied.raiseDead) {
					GUI.Label(curRect, string.Format(langStr.defLang[CharBaseInfo.ATTRIB_NAME_GROUP_ID][97], ied.hpChange, ied.hpChangePerMax), statStyle);
					curRect.y += curRect.height;
					modifierCount++;
				} else if (ied.hpChangePerMax != 0) {
					GUI.Label(curRect, string.Format(langStr.defLang[CharBaseInfo.ATTRIB_NAME_GROUP_ID][96], ied.hpChange, ied.hpChangePerMax), statStyle);
					curRect.y += curRect.height;
					modifierCount++;
				} else if (ied.hpChange != 0) {
					GUI.Label(curRect, string.Format(langStr.defLang[CharBaseInfo.ATTRIB_NAME_GROUP_ID][95], ied.hpChange, ied.hpChangePerMax), statStyle);
					curRect.y += curRect.height;
					modifierCount++;
				}
				if (ied.mpChangePerMax != 0) {
					GUI.Label(curRect, string.Format(langStr.defLang[CharBaseInfo.ATTRIB_NAME_GROUP_ID][103], ied.mpChange, ied.mpChangePerMax), statStyle);
					curRect.y += curRect.height;
					modifierCount++;
				} else if (ied.mpChange != 0) {
					GUI.Label(curRect, string.Format(langStr.defLang[CharBaseInfo.ATTRIB_NAME_GROUP_ID][102], ied.mpChange, ied.mpChangePerMax), statStyle);
					curRect.y += curRect.height;
					modifierCount++;
				}
				// Buff-cleaning rows use GUI.Label's default style instead of statStyle.
				if (ied.cleanBuffLevel > 0) {
					GUI.Label(curRect, langStr.defLang[CharBaseInfo.ATTRIB_NAME_GROUP_ID][98]);
					curRect.y += curRect.height;
					modifierCount++;
				} else if (ied.cleanBuffLevel < 0) {
					GUI.Label(curRect, langStr.defLang[CharBaseInfo.ATTRIB_NAME_GROUP_ID][99]);
					curRect.y += curRect.height;
					modifierCount++;
				}
			}
		} else if (itemInfo.itemClass == InvItemClass.SLOT_ITEM) {
			// Slot-item modifiers share the row cap with the level row.
			foreach (UnitAttribModifierInfo modifier in itemInfo.unitAttribModifiers) {
				GUI.Label(curRect,
						  modifier.modifierValue.ToString(langStr.defLang[UnitAttrib.ATTRIB_MODIFIER_NAME_GROUP_ID][(int)modifier.modifierType]), statStyle);
				curRect.y += curRect.height;
				if (++modifierCount >= itemBackModiferCount)
					break;
			}
		}
	}

	/// <summary>
	/// Draws the back of an item card. Materials hand off to their compound result and return
	/// without drawing anything of their own; other items get the equipment back, a divider,
	/// quality stars, the attribute rows and then slot information.
	/// </summary>
	public void drawItemBackCard (Vector2 cardPos, InvItemData itemData, LanguageString langStr) {
		InvItemInfo itemInfo = itemData.itemInfo;
		if (itemInfo.itemClass == InvItemClass.MATERIAL) {
			switch (itemInfo.itemSubClass) {
			case InvItemSubClass.MATERIAL_WEAPON:
			{
				InvItemData resultItem = Inventory.mainInstance.getCompoundItem (itemInfo.itemId);
				if (resultItem != null) {
					drawItemBackCard (cardPos, resultItem, langStr);
				}
			}
				break;
			case InvItemSubClass.MATERIAL_CHAR:
			{
				CharAttrib resultChar = Inventory.mainInstance.getCompoundChar (itemInfo.itemId);
				if (resultChar != null) {
					// No team context is passed here, so both team arguments are null.
					drawCharCardBack (cardPos, resultChar, langStr, null, null);
				}
			}
				break;
			case InvItemSubClass.MATERIAL_SUPPORTER:
			{
				SupporterAttrib resultSupporter = Inventory.mainInstance.getCompoundSupporter (itemInfo.itemId);
				if (resultSupporter != null) {
					drawSupporterCard (cardPos, resultSupporter, langStr);
				}
			}
				break;
			}
			return;
		}
		Rect cardRect = new Rect (cardPos.x, cardPos.y, cardSize.x, cardSize.y);
		GUI.BeginGroup (cardRect);
		GUI.DrawTexture (cardTextureRectGroup.cardTexRect, equipCardTextureGroup.bTex);

		GUI.DrawTexture (itemBackLine1Rect, itemBackLine);
		
		GUIStyle statStyle = itemNameStyle;
		if (itemInfo.itemClass == InvItemClass.EQUIP || itemInfo.itemClass == InvItemClass.SLOT_ITEM) {
			Rect qualityRect = backQualityRect;
			for (int i = 0; i <= itemData.quality; i++) {
				GUI.DrawTexture (qualityRect, cardQualityOnTex);
				qualityRect.x += backQualityPitchX;
			}
		}

		// curRect is used only by the slot-item line below; drawItemAttr keeps its own row
		// position.
		Rect curRect = itemBackModiferRect;
		int dontCare = 0;
		// The row count is discarded.
		drawItemAttr (itemData, langStr, out dontCare);

		if (itemInfo.itemClass == InvItemClass.EQUIP) {
			GUI.DrawTexture (itemBackLine2Rect, itemBackLine);
			GUIStyle slotEffectStyle = backEffectStyle;
			Rect modifierRect = itemBackSlotRowRect;
			// Equipment slot rows follow the front's layout but are 60 high; when the slot item
			// has modifiers, its first one is added at itemBackSlotEffectRect.
			for (int i = 0; i < itemData.MaxSlot; i++) {
				GUI.BeginGroup (modifierRect);
				GUI.DrawTexture (itemSlotLampRect, itemSlotLampOff);
				
				if (itemData.slotItemInfos [i] != null) {
					InvItemInfo slotItemInfo = itemData.slotItemInfos [i];
					GUI.DrawTexture (itemSlotLampRect, itemSlotLampOn);
					GUI.Label (itemSlotNameRect, langStr.defLang[InvItemInfo.ITEM_NAME_GROUP_ID][itemData.slotItemInfos [i].itemNameId], statStyle);

					Rect qualityRect = itemSlotQualityRect;
					for (int j = 0; j <= slotItemInfo.maxQuality; j++) {
						GUI.DrawTexture (qualityRect, cardQualityOnTex);
						qualityRect.x += slotItemQualityPitchX;
					}

					if (slotItemInfo.unitAttribModifiers.Length > 0) {
						GUI.Box (itemBackSlotEffectRect, slotItemInfo.unitAttribModifiers [0].modifierValue.ToString(
							langStr.defLang[UnitAttrib.ATTRIB_MODIFIER_NAME_GROUP_ID][(int)slotItemInfo.unitAttribModifiers[0].modifierType]), slotEffectStyle);
					}
				}
				GUI.EndGroup ();
				modifierRect.y += modifierRect.height;
			}
		} else if (itemInfo.itemClass == InvItemClass.SLOT_ITEM) {
			GUI.DrawTexture (itemBackLine2Rect, itemBackLine);

			// Slot items place one line at the slot-row position, built from format 47 of the
			// extra-name group and the type name of applyItemSubClassMin.
			curRect.y = itemBackSlotRowRect.y;
			GUI.Label (curRect, string.Format (langStr.defLang [EXTRA_NAME_GROUP_ID][47], langStr.defLang [InvItemInfo.ITEMTYPE_NAME_GROUP_ID][(int)itemInfo.applyItemSubClassMin]), statStyle);
			curRect.y += curRect.height;
		}

		GUI.EndGroup ();
	}
	/// <summary>
	/// Picks the scrap overlay for a material stack. Above 10 it returns the single scrapTex;
	/// otherwise scrapTexGroup at qty - 1, floored at 0, so qty 1 uses index 0, qty 10 index 9, and
	/// qty 0 or below index 0. scrapTexGroup needs 10 entries for every quantity up to 10 to
	/// resolve.
	/// </summary>
	Texture2D getScrapTextureWith(int qty) {
		if (qty > 10) {
			return scrapTex;
		}
		int idx = Mathf.Max (0, qty - 1);
		return scrapTexGroup [idx];
	}
}

/// <summary>
/// Character enums
/// </summary>
public struct ActionEnumInfo
{
    /// <summary>
    /// Matches the nine rows of the table below; nothing in the code ties the two together, so
    /// adding a row means updating this count.
    /// </summary>
    public const int ACTION_COUNT = 9;

    public ActionEnum actionId;
    public string animationName;
    /// <summary>
    /// In the table this is true only for BEING_HIT, MELEE_ATTACK and SKILL_ATTACK.
    /// </summary>
    public bool isRetriggering;
    /// <summary>
    /// In the table this is true only for NONE, IDLE and WALK.
    /// </summary>
    public bool isAcceptingAction;

    /// <summary>
    /// Private, so other code can't build rows through it; the static table is its only shown
    /// caller.
    /// </summary>
    private ActionEnumInfo(ActionEnum actId, string animName, bool isRetrig, bool isAcceptAction)
    {
        actionId = actId;
        animationName = animName;
        isRetriggering = isRetrig;
        isAcceptingAction = isAcceptAction;
    }

    // Table for looking up action enum, animation name, and such
    public static ActionEnumInfo[] table = {
        new ActionEnumInfo(ActionEnum.NONE,               "Take 001", false, true),
        new ActionEnumInfo(ActionEnum.IDLE,               "Idle",     false, true),
        new ActionEnumInfo(ActionEnum.DIE,                "Down",     false, false),
        new ActionEnumInfo(ActionEnum.BEING_HIT,          "Hit",      true,  false),
        new ActionEnumInfo(ActionEnum.WALK,               "Walk",     false, true),
        new ActionEnumInfo(ActionEnum.MELEE_ATTACK,       "L.HitA",   true,  false),
        new ActionEnumInfo(ActionEnum.SKILL_ATTACK,       "SkillA",   true,  false),
        new ActionEnumInfo(ActionEnum.DASH_STEP,          "TransformA", false,  false),
        new ActionEnumInfo(ActionEnum.SKILL_ATTACK_AI,    "Wake",     false,  false)
    };
}

/// <summary>
/// Event ID constants
/// </summary>
public static class EventConstants
{
/// <summary>
/// These are compile-time constants, so their values are copied into callers at build time;
/// changing one requires rebuilding every caller.
/// </summary>
public const int EVT_IGE_POWER_UP_EARNED = 40033;
public const int EVT_IGE_COMBO_TILE_EARNED = 40034;
public const int EVT_IGE_NUM_FRIENDS = 70016;
public const int EVT_IGE_ACHIEVEMENT_STARTED = 70030;
public const int EVT_IGE_FACEBOOK_CONNECT = 80026;
public const int EVT_IGE_GAMECENTER_CONNECT = 80064;
public const int EVT_IGE_GOOGLEPLAY_CONNECT = 80066;
/// <summary>
/// Values are not kept in numeric order; these fall in the 20000s after entries in the 80000s, and
/// no value in the class repeats.
/// </summary>
public const int EVT_IGE_PN_PROMPT = 20008;
public const int EVT_IGE_PN_MESSAGE = 20009;
public const int EVT_IGE_PN_ERROR = 20011;
public const int EVT_IGE_GAME_START_INVENTORY = 40037;
/// <summary>
/// The _1 and _2 variants of each round event sit on consecutive values, 3410 to 3413.
/// </summary>
public const int EVT_IGE_ROUND_START_PELBERIX_1 = 3410;
public const int EVT_IGE_ROUND_START_PELBERIX_2 = 3411;
public const int EVT_IGE_ROUND_END_PELBERIX_1 = 3412;
public const int EVT_IGE_ROUND_END_PELBERIX_2 = 3413;
/// <summary>
/// App start, interaction and funnel IDs run consecutively from 3570 to 3578.
/// </summary>
public const int EVT_IGE_APP_START_1 = 3570;
public const int EVT_IGE_APP_START_2 = 3571;
public const int EVT_IGE_UI_INTERACTION = 3572;
public const int EVT_IGE_HUD_INTERACTION = 3573;
public const int EVT_IGE_CUSTOM_FACEBOOK = 3574;
public const int EVT_IGE_CUSTOM_FB_REQUEST = 3575;
public const int EVT_IGE_LEGAL = 3576;
public const int EVT_IGE_EA2_FUNNEL = 3577;
public const int EVT_IGE_FEATURE_INTERACTION = 3578;
/// <summary>
/// Ad-related IDs occupy the consecutive range 3600 to 3605.
/// </summary>
public const int EVT_IGE_BANNER_AD_SERVED = 3600;
public const int EVT_IGE_IN_AD_SERVED = 3601;
public const int EVT_IGE_EA2_AD_INIT = 3602;
public const int EVT_IGE_EA2_AD_REWARD = 3603;
public const int EVT_IGE_OFFERWALL_AD_INIT = 3604;
public const int EVT_IGE_OFFERWALL_AD_REWARD = 3605;
public const int EVT_IGE_ROUND_START_USER = 3631;
public const int EVT_IGE_ROUND_END_USER = 3632;
public const int EVT_IGE_CHASE_OBJECT_CAUGHT = 3640;
/// <summary>
/// The final three IDs, 3709 to 3711, use the EVT_OT_ prefix rather than EVT_IGE_.
/// </summary>
public const int EVT_OT_REWARD_GIVEN = 3709;
public const int EVT_OT_EXTRA_MOVES = 3710;
public const int EVT_OT_CARROTS_COLLECTED = 3711;
}

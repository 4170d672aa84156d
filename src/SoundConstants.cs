/// <summary>
/// The names of the game's sounds: each is the name of its clip under Resources/Audio/.
/// </summary>
public static class SoundConstants
{
	/// <summary>
	/// Each value repeats its constant's name exactly, so a clip can be found by searching for
	/// either. Renaming a clip means changing the string, and the constant's name too if the two
	/// are to stay equal. Being const, the strings are copied into every caller at compile time, so
	/// code built in another assembly keeps the old text until it is rebuilt.
	/// </summary>
	public const string MUS_MAIN_MENU_LOOP_MIX1 = "MUS_MAIN_MENU_LOOP_MIX1";
	public const string SFX_ACTION_FLY_00 = "SFX_ACTION_FLY_00";
	public const string SFX_ACTION_INITIATE_00 = "SFX_ACTION_INITIATE_00";
	public const string SFX_ACTION_TARGET_SELECTED_00 = "SFX_ACTION_TARGET_SELECTED_00";
	public const string SFX_ACTION_WALK_00 = "SFX_ACTION_WALK_00";
	public const string SFX_ANCIENT_ONE_SCREEN_OPEN_2 = "SFX_ANCIENT_ONE_SCREEN_OPEN_2";
	public const string SFX_ARMY_SELECT_00 = "SFX_ARMY_SELECT_00";
	public const string SFX_BLESSING_ACTIVATED_2 = "SFX_BLESSING_ACTIVATED_2";
	public const string SFX_CAMERA_WHOOSH_00 = "SFX_CAMERA_WHOOSH_00";
	public const string SFX_CURSE_ACTIVATED_2 = "SFX_CURSE_ACTIVATED_2";
	public const string SFX_DIE_ROLL_00 = "SFX_DIE_ROLL_00";
	public const string SFX_DIE_ROLL_CONFIRM_01 = "SFX_DIE_ROLL_CONFIRM_01";
	public const string SFX_DIE_ROLL_CRIT_00 = "SFX_DIE_ROLL_CRIT_00";
	public const string SFX_DIE_ROLL_HIT_00 = "SFX_DIE_ROLL_HIT_00";
	public const string SFX_DIE_ROLL_LUCKY_00 = "SFX_DIE_ROLL_LUCKY_00";
	public const string SFX_DIE_ROLL_MISS_00 = "SFX_DIE_ROLL_MISS_00";
	public const string SFX_DOT_HIT_00 = "SFX_DOT_HIT_00";
	public const string SFX_DROP_ITEM_00 = "SFX_DROP_ITEM_00";
	public const string SFX_DURANI_PLAYER_OUT_STING_00 = "SFX_DURANI_PLAYER_OUT_STING_00";
	public const string SFX_DURANI_SCENARIO_WIN_STING_00 = "SFX_DURANI_SCENARIO_WIN_STING_00";
	public const string SFX_END_TURN_00 = "SFX_END_TURN_00";
	public const string SFX_END_TURN_CONFIRM_00 = "SFX_END_TURN_CONFIRM_00";
	public const string SFX_FIND_ITEM_00 = "SFX_FIND_ITEM_00";
	public const string SFX_GOLEM_BUFF_00 = "SFX_GOLEM_BUFF_00";
	public const string SFX_GOLEM_DEATH_00 = "SFX_GOLEM_DEATH_00";
	public const string SFX_GOLEM_DEBUFF_01 = "SFX_GOLEM_DEBUFF_01";
	public const string SFX_GOLEM_DEPLOYMENT_00 = "SFX_GOLEM_DEPLOYMENT_00";
	public const string SFX_GOLEM_LOW_HEALTH_00 = "SFX_GOLEM_LOW_HEALTH_00";
	public const string SFX_GOLEM_PUSH_COMPLETE_00 = "SFX_GOLEM_PUSH_COMPLETE_00";
	public const string SFX_GUDANNA_PLAYER_OUT_STING_00 = "SFX_GUDANNA_PLAYER_OUT_STING_00";
	public const string SFX_GUDANNA_SCENARIO_WIN_STING_00 = "SFX_GUDANNA_SCENARIO_WIN_STING_00";
	public const string SFX_KNIGHT_ACTION_SUCCESS_00 = "SFX_KNIGHT_ACTION_SUCCESS_00";
	public const string SFX_MANA_WELL_SUCCESS_00 = "SFX_MANA_WELL_SUCCESS_00";
	public const string SFX_MERCENARY_PLAYER_OUT_STING_00 = "SFX_MERCENARY_PLAYER_OUT_STING_00";
	public const string SFX_MERCENARY_SCENARIO_WIN_STING_00 = "SFX_MERCENARY_SCENARIO_WIN_STING_00";
	public const string SFX_MIRACLE_ACTIVATED_00 = "SFX_MIRACLE_ACTIVATED_00";
	public const string SFX_PLAYER_OUT_STRING_00 = "SFX_PLAYER_OUT_STRING_00";
	public const string SFX_POPUP_00 = "SFX_POPUP_00";
	public const string SFX_SCENARIO_SELECT_00 = "SFX_SCENARIO_SELECT_00";
	/// <summary>
	/// ScenarioLobbyModuleV7.OnBeginClicked plays this once every position is filled, just before
	/// the loading background appears and the armies are created.
	/// </summary>
	public const string SFX_SCENARIO_START_00 = "SFX_SCENARIO_START_00";
	public const string SFX_SCENARIO_WIN_STING_00 = "SFX_SCENARIO_WIN_STING_00";
	public const string SFX_STYLUS_BACK_TAP_00 = "SFX_STYLUS_BACK_TAP_00";
	/// <summary>
	/// The lobby plays this when Begin is pressed while a position is still empty or has no army.
	/// </summary>
	public const string SFX_STYLUS_NEGATIVE_TAP_01 = "SFX_STYLUS_NEGATIVE_TAP_01";
	public const string SFX_STYLUS_POSITIVE_TAP_01 = "SFX_STYLUS_POSITIVE_TAP_01";
	public const string SFX_STYLUS_SWIPE_00 = "SFX_STYLUS_SWIPE_00";
	public const string SFX_STYLUS_SWIPE_BACK_01 = "SFX_STYLUS_SWIPE_BACK_01";
	public const string SFX_TURN_START_STING = "SFX_TURN_START_STING";

	/// <summary>
	/// POSITIVE and NEGATIVE are aliases, not clips of their own: they hold the same strings as the
	/// stylus tap constants above. Pointing an alias at another clip changes only the callers that
	/// use the alias. Callers that name the tap constant directly, as the lobby does with
	/// SFX_STYLUS_NEGATIVE_TAP_01, keep the old sound.
	/// </summary>
	public const string POSITIVE = SFX_STYLUS_POSITIVE_TAP_01;
	public const string NEGATIVE = SFX_STYLUS_NEGATIVE_TAP_01;
}

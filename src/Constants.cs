using UnityEngine;

/// <summary>
/// Base values for map mana generation; each region's mana stays between the minimum and maximum,
/// inclusive.
/// </summary>
public class Constants {
	public static int MIN_MANA_PER_REGION = 1;
	public static int MAX_MANA_PER_REGION = 9;
	public static float MANA_PERCENTAGE_PER_DEATH = 0.1f;
	public static float BLESS_CURSE_CYCLE_TIME = 2.5f;

	public static float OID_INPUT_DELAY = 0.45f;

    public static bool SHOW_UNITY_UI = true;

	//choices
	public static int ABILITY_RANGE_MELEE = 0;
	/// <summary>
	/// Range sentinels: 0 means adjacent only, and the negative value means anywhere on the map, so
	/// real ranges start at 1.
	/// </summary>
	public static int ABILITY_RANGE_MAP = -1;

	//phases
	public static int PHASE_MIN_PER_ROUND = 2;
	/// <summary>
	/// Build-point threshold, matching the first scenario tier below.
	/// </summary>
	public static int PHASE_BUILDPOINT_THRESHOLD = 500;
	
	//scenario point thresholds
	public static int PHASE_SCENARIOBUILDPOINT1 = 500;
	/// <summary>
	/// Scenario tiers ascend, and each index lines up with PHASE_APn and PHASE_COOLDOWNn of the
	/// same number, so keep all three sets the same length and order.
	/// </summary>
	public static int PHASE_SCENARIOBUILDPOINT2 = 1000;
	public static int PHASE_SCENARIOBUILDPOINT3 = 2000;
	public static int PHASE_SCENARIOBUILDPOINT4 = 3000;

	//ap counts
	public static int PHASE_AP1 = 6;
	/// <summary>
	/// Action points grow by 2 per tier, from 6 at 500 points to 12 at 3000.
	/// </summary>
	public static int PHASE_AP2 = 8;
	public static int PHASE_AP3 = 10;
	public static int PHASE_AP4 = 12;

	public static int PHASE_COOLDOWN1 = 0;
	/// <summary>
	/// Cooldown grows by one per tier, starting at zero for the lowest tier.
	/// </summary>
	public static int PHASE_COOLDOWN2 = 1;
	public static int PHASE_COOLDOWN3 = 2;
	public static int PHASE_COOLDOWN4 = 3;
	
	//map mana
	public static float MAPMANA_BUILDPOINT_RATIO = .2f;
	
	/// <summary>
	/// Map mana ratios are fractions in the 0 to 1 range; for example, 0.6 of a 10-mana budget
	/// gives 6 starting mana.
	/// </summary>
	public static float MAPMANA_STARTMANA_RATIO = 0.6f;
	public static float MAPMANA_LARGEBUCKETMANA_RATIO = 0.8f;
	public static float MAPMANA_LARGEBUCKETCHANCE_RATIO = 0.4f;
	
	public static float MAPMANA_STARTAREA_RATIO = 0.2f;
	
	/// <summary>
	/// Chance values are probabilities from 0 to 1, not percentages.
	/// </summary>
	public static float MAPMANA_BASEBUCKET_CHANCE = 0.9f;
	public static float MAPMANA_DISTANCE_CHANCE = 0.4f;

	public static float MAPMANA_OBSTRUCTIONCOVER_CHANCE = 0.4f;
	
	public static float MAPMANA_MEDIUMCOVER_CHANCE = 0.3f;
	public static float MAPMANA_GROUNDCOVER_CHANCE = 0.2f;

	public static float MAPMANA_ELEVATION2_CHANCE = 0.3f;
	public static float MAPMANA_ELEVATION1_CHANCE = 0.2f;
	

	//Text Timings
	public static float MIN_TEXT_LIFETIME = 3.0f;
	/// <summary>
	/// At 240 words per minute text reads at 4 words a second, so 20 words stay for 5 seconds;
	/// anything shorter still lasts MIN_TEXT_LIFETIME.
	/// </summary>
	public static float TEXT_SPEED_WORDS_PER_MINUTE = 240;
	
	/// <summary>
	/// Speed multipliers scale display time: 2.0 doubles it and 0.5 halves it, with 1.0 leaving it
	/// unchanged.
	/// </summary>
	public static float TEXT_SPEED_SLOWEST = 2.0f;
	public static float TEXT_SPEED_SLOW = 1.5f;
	public static float TEXT_SPEED_NORMAL = 1.0f;
	public static float TEXT_SPEED_FAST = .75f;
	public static float TEXT_SPEED_FASTEST = .5f;

	//AI Constants
	#region path constants
	public static float PATH_DIAGWEIGHT = 1.0f;			//used in path Awards for moving along a diagonal vector
	public static float PATH_COVERWEIGHT = 1.0f;    		//used in path Awards for giving a panel atleast some cover
	public static float PATH_VISIBILITYWEIGHT = 1.0f;	//used in path Awards for revealing enemys
	public static float PATH_BUFFWEIGHT = 2.0f;			//used in path Awards for adding buffs to an any allies
	public static float PATH_DONTCLIPWEIGHT = 1.5f;		//used in path Awards for not hitting corners when moving diagonally
	
	/// <summary>
	/// Far larger than the award weights, so any extra panel moved in a turn outweighs every award
	/// combined.
	/// </summary>
	public static float PATH_STEPWEIGHT = 100f;			//used in path Costs for moving more than 1 panel in a turn
	#endregion
	
	#region ideal location constants
	public static float IDEAL_CANSEEREGION = 10f;		//used in ideal slot awards for populating target with it's ally bucket
	
	public static float IDEAL_APCOST = 8f;				//used in ideal slot Costs for moving and abilitys that cost action points

	public static float IDEAL_NEARGOALWEIGHT = 9f;		//used in ideal slot awards for getting near the goal
	public static float IDEAL_DONTDOORWEIGHT = 3f;		//used in ideal slot awards for not being a panel that blocks travel
	public static float IDEAL_BUFFDEBUFFWEIGHT = 2.5f;	//used in ideal slot awards for populating target with it's ally bucket
	public static float IDEAL_AGGRESSIVECOVERWEIGHT = 2f;//used in ideal slot awards for giving a panel atleast some cover
	public static float IDEAL_CAUTIOUSCOVERWEIGHT = 3f;	//used in ideal slot awards for giving panels Decent cover
	public static float IDEAL_FALLBACKCOVERWEIGHT = 4.5f;//used in ideal slot awards for giving panels Great cover
	public static float IDEAL_FEARWEIGHT = 6f;			//used in ideal slot Costs for being near a place that can see anything from the enemy bucket
	public static float IDEAL_DONTMOVEWEIGHT = 2.5f;		//used in ideal slot Costs for using movement when they don't need to
	#endregion
	
	/// <summary>
	/// Colour channels are 0 to 1 floats, so 0.745098 is 190 out of 255.
	/// </summary>
	public static Color GREY_COLOR = new Color(0.745098f, 0.745098f, 0.745098f);
	public static Color WHITE_COLOR = new Color(1f, 1f, 1f); //ffff
	public static Color BLACK_COLOR = new Color(0f, 0f, 0f);
	
	public static Color LIGHT_GREEN_COLOR = new Color(0.698039f, 0.870588f, 0.4f);
	public static Color GREEN_COLOR = new Color(0.521569f, 0.698039f, 0.215686f);
	public static Color DARK_GREEN_COLOR = new Color(0.376471f, 0.521569f, 0.125490f);
	public static Color LIGHT_RED_COLOR = new Color(1f, 0.4f, 0.380392f);
	public static Color RED_COLOR = new Color(0.890196f, 0f, 0.223529f);
	public static Color DARK_RED_COLOR = new Color(0.584314f, 0.086275f, 0.211765f);
	public static Color PALE_GOLD_COLOR = new Color(0.937255f, 0.823529f, 0.482353f);
	public static Color LIGHT_GOLD_COLOR = new Color(0.8f, 0.674510f, 0.294118f);
	public static Color GOLD_COLOR = new Color(0.921569f, 0.662745f, 0.129412f);
	public static Color DARK_GOLD_COLOR = new Color(1f, 0.588235f, 0f);
	public static Color YELLOW_COLOR = new Color(0.925490f, 0.823529f, 0.149020f);
	public static Color DARK_YELLOW_COLOR = new Color(0.490196f, 0.431373f, 0.039216f);
	public static Color DARK_ORANGE_COLOR = new Color(0.737255f, 0.305882f, 0f);
	public static Color PALE_BLUE_COLOR = new Color(0.588235f, 0.835294f, 0.854902f);
	public static Color BLUE_COLOR = new Color(0.113725f, 0.815686f, 0.870588f);
	public static Color MED_BLUE_COLOR = new Color(0.301961f, 0.752941f, 0.788235f);
	public static Color DEEP_BLUE_COLOR = new Color(0.149020f, 0.584314f, 0.623529f);
	public static Color DARK_BLUE_COLOR = new Color(0.211765f, 0.427451f, 0.447059f);
	public static Color LIGHT_BLUE_COLOR = new Color(0.482353f, 0.894118f, 0.925490f);
	public static Color DARK_GREY_COLOR = new Color(0.600000f, 0.600000f, 0.600000f);
	public static Color MED_GRAY_COLOR = new Color(0.549020f, 0.549020f, 0.549020f);
	public static Color BEIGE_COLOR = new Color(0.870588f, 0.847059f, 0.741176f);

	//New colors
	public static Color HIGHLIGHT_ALLY_COLOR = BLUE_COLOR;
	public static Color HIGHLIGHT_ENEMY_COLOR = RED_COLOR;
	public static Color HIGHLIGHT_NEUTRAL_COLOR = WHITE_COLOR;
	/// <summary>
	/// Both opacities are 1.0, so active and inactive highlights currently look the same.
	/// </summary>
	public static float HIGHLIGHT_ACTIVE_OPACITY = 1.0f;
	public static float HIGHLIGHT_INACTIVE_OPACITY = 1.0f;

	public static Color TITLE_TEXT_COLOR = GOLD_COLOR;
	public static Color ABILITY_DESCRIPTION_TEXT_COLOR = PALE_BLUE_COLOR;
	
	public static Color ABILITY_TRAY_COLOR = PALE_BLUE_COLOR;
	public static float ABILITY_UNSELECTED_OPACITY = 0.34f;
	public static float ABILITY_TRAY_UNSELECTED_OPACITY = 0.4f;
	public static float ABILITY_SELECTED_OPACITY = 1.0f;

	public static Color MAJOR_WAYPOINT_COLOR = YELLOW_COLOR;
	public static Color MINOR_WAYPOINT_COLOR = PALE_BLUE_COLOR;
}

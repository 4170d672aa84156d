/// <summary>
/// The buttons printed on the control card. Each member's value is the raw pen code of its button
/// (89501 to 89529), so OIDCode casts a scanned code straight to this type. The dice digits are the
/// contiguous run CONTROL_CARD_DICE_START (0) to CONTROL_CARD_DICE_END (9).
/// </summary>
public enum ControlCardButton
{
	ControlCard_None = 0,
	ControlCard_GALogo = 89501,
	ControlCard_MainMenu = 89502,
	ControlCard_Map = 89503,
	ControlCard_AncientOnes = 89504,
	ControlCard_AO_Left = 89505,
	ControlCard_AO_Right = 89506,
	ControlCard_Armies = 89507,
	ControlCard_Armies_Left = 89508,
	ControlCard_Armies_Right = 89509,
	ControlCard_LuckyCharm_1 = 89510,
	ControlCard_LuckyCharm_2 = 89511,
	ControlCard_LuckyCharm_3 = 89512,
	ControlCard_LuckyCharm_4 = 89513,
	ControlCard_LuckyCharm_5 = 89514,
	ControlCard_EndTurn = 89515,
	ControlCard_Dice_EnterDice_0 = 89516,
	ControlCard_Dice_EnterDice_1 = 89517,
	ControlCard_Dice_EnterDice_2 = 89518,
	ControlCard_Dice_EnterDice_3 = 89519,
	ControlCard_Dice_EnterDice_4 = 89520,
	ControlCard_Dice_EnterDice_5 = 89521,
	ControlCard_Dice_EnterDice_6 = 89522,
	ControlCard_Dice_EnterDice_7 = 89523,
	ControlCard_Dice_EnterDice_8 = 89524,
	ControlCard_Dice_EnterDice_9 = 89525,
	ControlCard_Dice_Enter = 89526,
	ControlCard_Dice_Clear = 89527,
	ControlCard_Dice_EnterDice_Text = 89528,
	ControlCard_Dice_EnterDice_Image = 89529,
}

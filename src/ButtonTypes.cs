/// <summary>
/// The pen's buttons, as the button numbers that ButtonMessage carries.
/// </summary>
public enum ButtonTypes
{
	Confirm = (int)FakePen.EventID.BUTTON_PEN_UP,
	Cancel = (int)FakePen.EventID.BUTTON_GUI_CANCEL,
	DeepDive = (int)FakePen.EventID.BUTTON_DEEP_DIVE,
	Info = 4
}

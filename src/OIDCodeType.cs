/// <summary>
/// What a printed code names, by the code band it falls in (see OIDCode). The first member is the
/// default, which OIDCode keeps for a code that fits no band.
/// </summary>
public enum OIDCodeType
{
	OIDCode_Invalid,
	OIDCode_Golem,
	OIDCode_Region,
	OIDCode_Relic,
	OIDCode_Equipment,
	OIDCode_ControlCard,
	OIDCode_Logo,
	OIDCode_BannerClip,
	OIDCode_TEMP_NUB,
}

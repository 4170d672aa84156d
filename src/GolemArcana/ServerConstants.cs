namespace GolemArcana
{
	public static class ServerConstants
	{
		/// <summary>
		/// Which development states of content an account sees: masks of DevelopmentState bits.
		/// </summary>
		public static class DevState
		{
			public const int NONE = 0;
			public const int LIVE = (int)DevelopmentState.DevelopmentState_Released;
			public const int LIVE_BETA = LIVE | (int)DevelopmentState.DevelopmentState_BetaTest;
			public const int DEV = LIVE_BETA | (int)DevelopmentState.DevelopmentState_AlphaTest | (int)DevelopmentState.DevelopmentState_InternalTest;
		}
	}
}

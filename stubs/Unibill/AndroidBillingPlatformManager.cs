// Stand-in for the billing plug-in: which Android store bills this device. Off Android there is
// none; on Android the stand-in bills through the market.
using System;

namespace Unibill.Impl
{
	public static class AndroidBillingPlatformManager
	{
		public static AndroidBillingPlatform GetAndroidBillingPlatform()
		{
			return OperatingSystem.IsAndroid() ? AndroidBillingPlatform.Market : AndroidBillingPlatform.None;
		}
	}
}

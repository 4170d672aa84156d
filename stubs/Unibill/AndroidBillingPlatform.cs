// Stand-in for the billing plug-in's Android store choice.
namespace Unibill.Impl
{
	public enum AndroidBillingPlatform
	{
		None,
		Market,
		Amazon,
	}
}

using System;
using Xunit;

namespace Game.Tests
{
	// Pens: the main menu's stylus manager scans for pens on the Bluetooth LE link; with no pen in
	// range it lists none, and a press on its scan button again (CANCEL) stops the scan.
	public class StylusManagerTests
	{
		[Fact]
		public void AScanFindsNoPenAndIsCancelled()
		{
			MainMenuModuleV7 menu = MapBuilderTests.MainMenu(AccountTests.Player());
			menu.OnStylusManagerPress();
			StylusManagerV7 pens = MapBuilderTests.Find<StylusManagerV7>();
			UILabel[] labels = pens.GetComponentsInChildren<UILabel>(true);
			UILabel scan = Array.Find(labels, l => l.name == "scanButtonLabel");
			OIDManager link = SceneSingletonBehavior<OIDManager>.Instance;
			Assert.Equal("DETECT STYLUS", scan.text);

			pens.ScanClicked();
			Assert.Equal("CANCEL", scan.text);
			Assert.True(link.Scanning);
			Assert.False(TestSetup.RunFramesUntil(() => pens.GetComponentsInChildren<StylusWidgetV7>().Length > 0, 1), "a pen was found");
			pens.ScanClicked();

			Assert.Equal("DETECT STYLUS", scan.text);
			Assert.False(link.Scanning);
			Assert.True(Array.Find(labels, l => l.name == "helpText").gameObject.activeSelf);
			pens.OnClose();
		}
	}
}

using Xunit;

namespace ShipBuilder.Tests {
	public class MenuTests : HostTest {
		[Fact]
		public void MainMenuShowsItsButtons() {
			string screen = Run("frames 1");
			Assert.Contains("Button \"Builder\"", screen);
			Assert.Contains("Button \"Multiplayer\"", screen);
			Assert.Contains("Button \"Quit\"", screen);
		}
	}
}

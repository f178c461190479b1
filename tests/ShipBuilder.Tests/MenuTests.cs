using UnityEngine;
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

		[Fact]
		public void BuilderOpensWithAnEmptyShip() {
			Assert.StartsWith("[Builder]", Run("click Builder"));
			Assert.Equal(0, Ship.Parts.Count);
			Assert.Equal(0, Ship.People.Count);
			// The managers' OnEnable1 found the Ship that ShipManager.OnEnable0 gave them.
			Assert.NotNull(Ship.Jobs);
			Assert.NotNull(Ship.Colliders);
			Assert.NotNull(Ship.PathManager);
		}

		[Fact]
		public void MultiplayerOpensTheNetworkScreen() {
			string screen = Run("click Multiplayer");
			Assert.StartsWith("[NetworkMenu]", screen);
			Assert.Contains("Button \"Join\"", screen);
		}

		[Fact]
		public void QuitEndsTheProgram() {
			Assert.StartsWith("[MainMenu] quit", Run("click Quit"));
			Assert.True(Engine.QuitRequested);
		}
	}
}

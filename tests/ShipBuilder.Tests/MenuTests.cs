/*
 * Clicks main menu buttons: Builder opens on a ship with no parts or people, and Quit sets the
 * engine's quit request.
 */
using UnityEngine;
using Xunit;

namespace ShipBuilder.Tests {
	public class MenuTests : HostTest {
		[Fact]
		public void BuilderOpensWithAnEmptyShip() {
			Assert.StartsWith("[Builder]", Run("click Builder"));
			Assert.Equal(0, Ship.Parts.Count);
			Assert.Equal(0, Ship.People.Count);
		}

		[Fact]
		public void QuitEndsTheProgram() {
			Assert.StartsWith("[MainMenu] quit", Run("click Quit"));
			Assert.True(Engine.QuitRequested);
		}
	}
}

using System;
using System.IO;
using System.Linq;
using Xunit;

namespace ShipBuilder.Tests {
	/// <summary>Ship files saved and loaded through the builder, as the program does.</summary>
	public class SaveLoadTests : HostTest {
		/// <summary>The ship's parts (name column row rotation) and the parts its people stand in, sorted.</summary>
		private static string[] Contents() {
			return Ship.Parts.Select(p => p.OriginalPrefab.name + " " + p.Column + " " + p.Row + " " + p.Rotation)
				.Concat(Ship.People.Select(p => "person " + p.GetCurrentPart().Column + " " + p.GetCurrentPart().Row))
				.OrderBy(s => s, StringComparer.Ordinal).ToArray();
		}

		/// <summary>Writes the text as NAME.ship and loads it from the builder's Load list.</summary>
		private static void LoadFile(string name, string text) {
			File.WriteAllText(name + ".ship", text);
			Run("click Builder", "click Load", "click " + name);
		}

		[Fact]
		public void FileWithoutPeopleLoadsItsParts() {
			LoadFile("Bare", "Parts\n\t-\n\t\tColumn: 0\n\t\tRow: 0\n\t\tRotation: 0\n\t\tPrefabName: Cockpit\n" +
				"\t-\n\t\tColumn: 2\n\t\tRow: 0\n\t\tRotation: 1\n\t\tPrefabName: Hull\n");
			Assert.Equal(new[] { "Cockpit 0 0 0", "Hull 2 0 1" }, Contents());
		}

		[Fact]
		public void UnknownPartIsSkippedAndTheRestLoads() {
			LoadFile("Odd", "Parts\n\t-\n\t\tColumn: 0\n\t\tRow: 0\n\t\tRotation: 0\n\t\tPrefabName: Cockpit\n" +
				"\t-\n\t\tColumn: 2\n\t\tRow: 0\n\t\tRotation: 0\n\t\tPrefabName: \"Warp Drive\"\n" +
				"People\n\t-\n\t\tPartColumn: 0\n\t\tPartRow: 0\n");
			Assert.Equal(new[] { "Cockpit 0 0 0", "person 0 0" }, Contents());
		}

		[Fact]
		public void MalformedFileThrowsNamingTheLineAndPlacesNoPart() {
			Run("click Builder");
			var e = Assert.Throws<FormatException>(() => Ship.LoadFromString(
				"Parts\n\t-\n\t\tColumn: 0\n\t\tRow: 0\n\t\tRotation: 0\n\t\tPrefabName: Cockpit\n" +
				"\t-\n\t\tColumn: 2\n\t\tRow: x\n\t\tRotation: 0\n\t\tPrefabName: Hull\n"));
			Assert.Contains("Line 9", e.Message);
			Assert.Equal(0, Ship.Parts.Count);
		}
	}
}

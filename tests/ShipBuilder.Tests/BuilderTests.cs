/*
 * Drives the ship builder screen through scripted input commands passed to Run, checking the
 * returned screen text for control captions and states, and inspecting Ship, Person and Constants
 * directly for parts, crew and rotation. The helpers read the part at a grid cell, count its crew,
 * find a part prefab by name, and fetch the single builder shadow and the current tooltip box from
 * the last GUI pass. Run calls within one test build on each other: the selected tool, mouse cell
 * and held keys carry over from one call to the next.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace ShipBuilder.Tests {
	public class BuilderTests : HostTest {
		/// <summary>Opens the builder and places the Cockpit on cells (0,0)-(1,1) with its two crew, then runs the rest.</summary>
		private static string Cockpit(params string[] more) {
			// The opening commands are joined with the caller's into one Run, so the returned
			// screen shows the state after all of them.
			return Run(new[] { "click Builder", "cell 0 0", "press left" }.Concat(more).ToArray());
		}

		private static ShipPart PartAt(int column, int row) {
			// GetPartAt gives null where no part covers the cell, as the delete tests assert; a
			// 2x2 part is found from any of its cells.
			return Ship.Parts.GetPartAt(column, row);
		}

		private static int People(int column, int row) {
			// A null part throws here rather than giving zero, so use this only on an occupied
			// cell.
			return PartAt(column, row).CurrentPeople.Count();
		}

		private static ShipPart Prefab(string name) {
			// First throws if no prefab has that name.
			return Constants.Global.Parts.First(p => p.name == name);
		}

		private static BuilderShadow Shadow {
			// Single throws unless exactly one BuilderShadow exists, so this only works while the
			// builder is open.
			get { return Object.FindObjectsOfType<BuilderShadow>().Single(); }
		}

		private static GUIControl Tip {
			// The tooltip is the one Box in the last GUI pass with a non-empty caption;
			// SingleOrDefault gives null when none is shown and throws if two are.
			get { return GUIRecord.LastPass.SingleOrDefault(c => c.Kind == "Box" && c.Caption != ""); }
		}

		[Fact]
		public void PlacesPartsWithTheirCrewUnlessCIsHeld() {
			// Until a Cockpit exists, the Hull toggle is disabled and clicking it only reports
			// that.
			Assert.Contains("Toggle \"Hull\" [disabled]", Run("click Builder"));
			Assert.Equal("'Hull' is disabled\n", Run("click Hull"));

			// Placing the Cockpit enables Hull, and the Cockpit brings 2 crew.
			Assert.Contains("Toggle \"Hull\"\n", Run("cell 0 0", "press left"));
			Assert.Equal(2, People(0, 0));

			// A Supply part brings 1 person; holding C places the next one with none, so the
			// totals are 3 parts and 2 + 1 + 0 = 3 people.
			Run("click Supply", "cell 2 0", "press left");
			Assert.Equal(1, People(2, 0));
			Run("hold C", "cell 2 1", "press left", "release C");
			Assert.Equal(0, People(2, 1));
			Assert.Equal(3, Ship.Parts.Count);
			Assert.Equal(3, Ship.People.Count);
		}

		[Fact]
		public void RotationButtonsAndKeysTurnTheShadowAndThePlacedPart() {
			// Comma and < step the rotation up (0 to 1 to 2); > and Period step it down, so two
			// Periods from 1 go to 0 and then wrap to 3.
			Run("click Builder", "key Comma");
			Assert.Equal(1, Shadow.Rotation);
			Run("click <");
			Assert.Equal(2, Shadow.Rotation);
			Run("click >");
			Assert.Equal(1, Shadow.Rotation);
			Run("key Period", "key Period");
			Assert.Equal(3, Shadow.Rotation);

			// The placed part takes the shadow's rotation; step 3 reads as 270 degrees about z, so
			// each step is 90 degrees.
			Run("cell 0 0", "press left");
			Assert.Equal(3, PartAt(0, 0).Rotation);
			Assert.Equal(270, PartAt(0, 0).transform.eulerAngles.z, 2);
		}

		[Fact]
		public void DeleteToolAndHeldRightClickRemoveThePartWithItsCrew() {
			// Deleting at 1 1 hits the 2x2 Cockpit away from its origin cell, and its crew go with
			// it.
			Cockpit("click Hull", "cell 2 0", "press left", "click Delete Part", "cell 1 1", "press left");
			Assert.Null(PartAt(0, 0));
			Assert.Empty(Person.AllPeople);

			// Holding right over the Hull left at 2 0 removes it; with no Cockpit, the Hull toggle
			// stays selected but disabled.
			string screen = Run("click Hull", "cell 2 0", "hold right", "frames 1", "release right");
			Assert.Equal(0, Ship.Parts.Count);
			Assert.Contains("Toggle \"Hull\" [disabled] [on]", screen);
		}

		[Fact]
		public void CrewTabAddsAndRemovesPeopleOnThePartUnderTheMouse() {
			// In the Crew tab a left click adds a person to the part under the mouse and a right
			// click removes one; cell 1 0 is still the Cockpit.
			Cockpit("click Crew", "cell 1 0", "press left");
			Assert.Equal(3, People(0, 0));
			Run("press right");
			Assert.Equal(2, People(0, 0));

			// Delete Person swaps the buttons: left removes, right adds.
			Run("click Delete Person", "cell 0 1", "press left");
			Assert.Equal(1, People(0, 0));
			Run("press right");
			Assert.Equal(2, People(0, 0));
			// No part under the mouse: nothing to add to.
			Run("cell 5 5", "press right");
			Assert.Equal(2, Ship.People.Count);
		}

		[Fact]
		public void UndoAndRedoStepThroughPlacingCrewAndDeleting() {
			// The undo steps are the Cockpit, the Hull turned once at 2 0, a person on it, and its
			// deletion; clicking Structure adds no step, as the undo count below shows.
			Cockpit("click Hull", "key Comma", "cell 2 0", "press left", "click Crew", "cell 2 0", "press left",
				"click Structure", "click Delete Part", "cell 2 0", "press left");
			Assert.Null(PartAt(2, 0));

			// Undoing the deletion restores the Hull with both its rotation and its person.
			Run("click Undo");
			Assert.Equal(1, People(2, 0));
			Assert.Equal(1, PartAt(2, 0).Rotation);
			Run("key Z ctrl");
			Assert.Equal(0, People(2, 0));
			Run("key Z ctrl");
			Assert.Null(PartAt(2, 0));

			// Ctrl+Y and Ctrl+Shift+Z both redo.
			Run("key Y ctrl");
			Assert.Equal(1, PartAt(2, 0).Rotation);
			Run("key Z ctrl shift");
			Assert.Equal(1, People(2, 0));
			// Once all three steps are redone, Redo is disabled and the Hull is gone again,
			// leaving the Cockpit's two crew.
			Assert.Contains("Button \"Redo\" [disabled]", Run("click Redo"));
			Assert.Null(PartAt(2, 0));
			Assert.Equal(2, Ship.People.Count);
		}

		[Fact]
		public void StatsTooltipsAndValidityFollowTheShip() {
			// With no Cockpit the ship is invalid, and both save buttons are disabled.
			string screen = Run("click Builder");
			Assert.Contains("Label \"Ship has no Cockpit.\"", screen);
			Assert.Contains("Button \"Save\" [disabled]", screen);
			Assert.Contains("Button \"Save & Test\" [disabled]", screen);

			screen = Cockpit("click Propulsion", "cell 0 -1", "press left");
			// Cockpit plus Thruster: $230 is $130 of parts plus $100 for two crew, so each person
			// costs $50; the thruster limit is 32.
			Assert.Contains("Label \"Cost: $230 mil.\"\n  Label \"Parts: 2\"\n  Label \"Crew: 2\"\n  Label \"Thrusters: 1 / 32\"", screen);
			Assert.Contains("Button \"Save & Test\"\n", screen);
			Assert.DoesNotContain("Cockpit.", screen);
			// hover targets a control by its caption.
			Run("hover Cost: $230 mil.");
			Assert.EndsWith("Parts: $130\nPeople: $100", Tip.Caption);
			Run("hover Parts: 2");
			Assert.EndsWith("Mass: 5", Tip.Caption);
			// Hovering the Cockpit button shows its cost: held C drops its crew, $100 alone, and
			// without C two crew at $50 bring it to $200.
			Run("click Structure", "hold C", "hover Cockpit");
			Assert.EndsWith("Crew: 0 ($0)\nTotal Cost: $100", Tip.Caption);
			Run("release C");
			Assert.EndsWith("Crew: 2 ($100)\nTotal Cost: $200", Tip.Caption);

			// A Hull at 5 5 touches nothing, so the ship is not contiguous and saving is disabled.
			screen = Run("click Hull", "cell 5 5", "press left");
			Assert.Contains("Label \"Ship not contiguous.\"", screen);
			Assert.Contains("Button \"Save\" [disabled]", screen);
			Assert.Contains("Button \"Save & Test\" [disabled]", screen);
			ShipPart cut = PartAt(5, 5), cockpit = PartAt(0, 0);
			Assert.True(cut.IsInvalid);
			// The cut part's renderer uses the very InvalidMaterial instance, while connected
			// parts keep ValidMaterial.
			Assert.Same(cut.InvalidMaterial, cut.GetComponent<Renderer>().sharedMaterial);
			Assert.False(cockpit.IsInvalid);
			Assert.Same(cockpit.ValidMaterial, cockpit.GetComponent<Renderer>().sharedMaterial);
		}

		/// <summary>The Cockpit, a thruster below it turned once clockwise with one more person, saved as Scout.</summary>
		private static void SaveScout() {
			// Clicking > before placing turns the thruster down from 0 to rotation 3, as the saved
			// file shows; typing Scout sets the ship's name.
			Cockpit("click Propulsion", "click >", "cell 0 -1", "press left", "click Crew", "cell 0 -1", "press left", "type Scout", "click Save");
		}

		[Fact]
		public void SaveWritesTheNamedShipFileWithItsPartsAndPeople() {
			SaveScout();
			// The file is named after the typed name with .ship, in WorkDirectory.
			string file = File.ReadAllText(Path.Combine(WorkDirectory, "Scout.ship"));
			Assert.Contains("PrefabName: Cockpit", file);
			// Stripping \r makes the check hold for either line ending; the thruster's Rotation
			// line comes just before its PrefabName.
			Assert.Contains("Rotation: 3\n\t\tPrefabName: Thruster", file.Replace("\r", ""));
			// Splitting on PartColumn gives one more piece than there are occurrences, hence the
			// minus one.
			Assert.Equal(3, file.Split("PartColumn").Length - 1);
			Assert.Contains("PartRow: -1", file);
		}

		[Fact]
		public void LoadListsShipFilesAndOpensTheChosenOne() {
			SaveScout();
			File.WriteAllText(Path.Combine(WorkDirectory, "Other.txt"), "");
			// Other.txt in the same folder is not listed, so only .ship files appear.
			string screen = Run("click New", "click Load");
			Assert.Contains("Button \"Scout\"\n  ship", screen);
			Assert.DoesNotContain("Other", screen);

			// Choosing a file fills the name field and rebuilds the parts, rotations and crew.
			screen = Run("click Scout");
			Assert.Contains("TextField \"Scout\"", screen);
			Assert.Equal(2, Ship.Parts.Count);
			Assert.Equal(3, PartAt(0, -1).Rotation);
			Assert.Equal(2, People(0, 0));
			Assert.Equal(1, People(0, -1));

			// New empties the ship, and Main Menu leaves the builder, so BuilderUI.Current becomes
			// null.
			Run("click New");
			Assert.Equal(0, Ship.Parts.Count);
			Assert.StartsWith("[MainMenu]", Run("click Main Menu"));
			Assert.Null(BuilderUI.Current);
		}

		[Fact]
		public void HoveringAControlShowsItsTooltipBesideTheTopbarOrTheSidebar() {
			// Topbar tooltips sit just below the topbar and sidebar tooltips just right of the
			// sidebar; moving onto empty space clears the tip.
			Run("click Builder", "hover New");
			Assert.StartsWith("Clears the builder", Tip.Caption);
			Assert.Equal(BuilderUI.Current.TopbarHeight, Tip.Rect.y);
			Run("hover Crew");
			Assert.StartsWith("Crew are used", Tip.Caption);
			Assert.Equal(BuilderUI.Current.SidebarWidth, Tip.Rect.x);
			Run("mouse 600 300");
			Assert.Null(Tip);
		}

		[Fact]
		public void PlacementIsRefusedOnAnOccupiedCellOutsideTheBordersAndPastALimit() {
			Run("click Builder");
			// The Hull is placed directly, bypassing the tool and its checks.
			Ship.Parts.InstantiatePart(Prefab("Hull"), 1, 1, 0);
			// The 2x2 Cockpit's shadow covers the cell under the mouse and those above and right.
			Run("cell 0 0");
			Assert.False(Shadow.CanPlaceHere());
			Run("press left");
			Assert.Equal(1, Ship.Parts.Count);
			// At -1 -1 the shadow covers cells -1 and 0 on both axes, clear of the Hull.
			Run("cell -1 -1");
			Assert.True(Shadow.CanPlaceHere());
			// The 2x2 shadow at 48 -50 covers columns 48-49 and rows -50 to -49, still inside; 49
			// 0 reaches column 50 and 0 -51 reaches row -51, so both are refused.
			Run("cell 48 -50");
			Assert.True(Shadow.CanPlaceHere());
			Run("cell 49 0");
			Assert.False(Shadow.CanPlaceHere());
			Run("cell 0 -51");
			Assert.False(Shadow.CanPlaceHere());

			// After a Cockpit is placed at -1 -1, another is refused even on free cells, unlike
			// the Hull placed apart earlier.
			Run("cell -1 -1", "press left", "cell 5 5");
			Assert.False(Shadow.CanPlaceHere());

			Run("click Propulsion");
			// 31 thrusters placed directly at row -10, plus one by the tool, reach the limit of
			// 32, so the next press places nothing.
			for (int i = 0; i < 31; i++)
				Ship.Parts.InstantiatePart(Prefab("Thruster"), i - 16, -10, 0);
			Run("cell 6 6");
			Assert.True(Shadow.CanPlaceHere());
			Run("press left");
			Assert.Contains("Thrusters: 32 / 32", Run("cell 7 7", "press left"));
			Assert.Null(PartAt(7, 7));
		}

		[Fact]
		public void PartsCutOffByRemovingAMiddlePartAreInvalidUntilJoinedAgain() {
			// Hulls at 2 0, 3 0 and 4 0, then 4 1 and 3 1, form a chain from the Cockpit.
			Cockpit("click Hull", "cell 2 0", "press left", "cell 3 0", "press left", "cell 4 0", "press left",
				"cell 4 1", "press left", "cell 3 1", "press left");
			// Removing 3 0 cuts off 4 0 and 3 1, which reached the Cockpit only through it, while
			// 2 0 still touches the Cockpit.
			string screen = Run("cell 3 0", "press right");
			Assert.Contains("Ship not contiguous.", screen);
			Assert.False(PartAt(2, 0).IsInvalid);
			Assert.True(PartAt(4, 0).IsInvalid);
			Assert.True(PartAt(3, 1).IsInvalid);

			// A Hull at 2 1 links 3 1 to the Cockpit side again, so no part stays invalid.
			screen = Run("cell 2 1", "press left");
			Assert.DoesNotContain("Ship not contiguous.", screen);
			Assert.DoesNotContain(Ship.Parts, p => p.IsInvalid);
		}

		[Fact]
		public void UndoingAPartPlacedWithCrewRemovesItsCrewFirst() {
			// This adds a third person to the Cockpit's two.
			Cockpit("click Crew", "cell 0 0", "press left");
			Assert.Equal(3, People(0, 0));
			// The deferred removals of the Cockpit's two crew both pick the same person.
			Run("key Z ctrl", "key Z ctrl");
			Assert.Equal(0, Ship.Parts.Count);
			Assert.Empty(Object.FindObjectsOfType<Person>());
			Assert.Equal(0, Ship.People.Count);

			// Redo brings back the Cockpit with its two crew only.
			Run("key Y ctrl");
			Assert.Equal(2, People(0, 0));
		}
	}
}

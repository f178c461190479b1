/*
 * Plays built ships through Save & Test and checks flight, weapons, damage, splitting, the black
 * hole, the camera and the thruster solver by running frames and inspecting components. Play
 * places the Cockpit at 0 0, adds the given commands (often the Thrusters or Gun lists), saves the
 * ship as T and runs one frame; tests then reach the playing ship through Ship. Put moves bodies
 * and sets their velocity. Asteroids are the scene's Target components, and tests park the ones
 * they don't want far away at -500, -500 rather than removing them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace ShipBuilder.Tests {
	public class GameTests : HostTest {
		// A Cockpit at (0,0) with two thrusters below it pushing up; a bullet turret and an ammo supplier right of it.
		static readonly string[] Thrusters = { "click Propulsion", "click Thruster", "click >", "cell 0 -1", "press left", "cell 1 -1", "press left" };
		/// <summary>
		/// Gun places the turret at 2 1 and the supplier at 2 0, just right of the Cockpit's two
		/// columns.
		/// </summary>
		static readonly string[] Gun = { "click Weapons", "click Bullet Turret", "cell 2 1", "press left", "click Supply", "click Ammo Supplier", "cell 2 0", "press left" };

		/// <summary>Builds a Cockpit and the parts the commands place, then Save &amp; Test.</summary>
		static string Play(params string[] parts) {
			Run("click Builder", "cell 0 0", "press left");
			Run(parts);
			// The ship is saved as T.ship, which a later test loads again as an enemy; one frame
			// then runs in the game.
			return Run("type T", "click Save & Test", "frames 1");
		}

		static T[] All<T>(ShipManager ship) where T : Component {
			// Searching each part and its children finds components that sit on child objects,
			// such as a turret.
			return ship.Parts.SelectMany(p => p.GetComponentsInChildren<T>()).ToArray();
		}

		/// <summary>Puts a body somewhere, moving at a velocity.</summary>
		static void Put(Component c, float x, float y, float vx = 0, float vy = 0) {
			c.transform.position = new Vector3(x, y, 0);
			// Setting the velocity too means a moved body carries no old motion; the defaults
			// leave it at rest.
			c.rigidbody.velocity = new Vector3(vx, vy, 0);
		}

		static Target[] Asteroids() { return Object.FindObjectsOfType<Target>(); }

		static void ClearAsteroids() {
			foreach (Target t in Asteroids())
				Put(t, -500, -500);
		}

		[Fact]
		public void SaveAndTestOpensTheShipAsBuiltAndMainMenuLeaves() {
			Run("click Builder", "cell 0 0", "press left");
			Run(Gun);
			// The builder's parts, compared by name, cell and rotation, and its crew count must
			// match the playing ship.
			var built = BuilderUI.Current.Ship.Parts.Select(p => p.name + p.Column + p.Row + p.Rotation).ToList();
			int people = BuilderUI.Current.Ship.People.Count();
			string screen = Run("type T", "click Save & Test");
			Assert.Contains("Label \"Shots fired: 0\"", screen);
			Assert.Equal(built, Ship.Parts.Select(p => p.name + p.Column + p.Row + p.Rotation));
			Assert.Equal(people, Ship.People.Count());
			// Leaving to the main menu clears GameLogic.Current and every ship.
			Assert.Contains("Button \"Builder\"", Run("click Main Menu"));
			Assert.Null(GameLogic.Current);
			Assert.Empty(ShipManager.AllShips);
		}

		[Fact]
		public void VerticalThrustsRotateTurnsAndARightClickFliesThere() {
			Play(Thrusters);
			Thruster[] thrusters = All<Thruster>(Ship);
			// Full vertical input for 30 frames raises each thruster past 0.9 activation with its
			// flame and light on, and the ship climbs.
			Run("axis Vertical 1", "frames 30");
			Assert.All(thrusters, t => Assert.True(t.ActivationLevel > 0.9f && t.FlameEmitter.emit && t.Light.intensity > 0.5f));
			Assert.True(Ship.rigidbody.velocity.y > 0.1f);
			Run("axis Vertical 0", "axis Rotate 1", "frames 60");
			Assert.True(Ship.rigidbody.angularVelocity.z > 0.02f);
			// A right click at cell 0 40 sets a goal; after 600 frames the centre of mass must be
			// at least 10 units nearer to it.
			Run("axis Rotate 0", "cell 0 40", "press right");
			Vector2 goal = Ship.WorldPointAtColRow(new Halfling.Geometry.Dim2.ColRow(0, 40));
			float before = (goal - (Vector2)Ship.rigidbody.worldCenterOfMass).magnitude;
			Run("frames 600");
			Assert.True((goal - (Vector2)Ship.rigidbody.worldCenterOfMass).magnitude < before - 10);
		}

		[Fact]
		public void ACrewedTurretFiresAtAnAsteroidAutoFiresAndKeepsAManualTarget() {
			Play(Gun);
			BulletTurret turret = All<BulletTurret>(Ship)[0];
			// The asteroid starting at x = -12 is moved away, leaving the other as the turret's
			// target.
			Target other = Asteroids().Single(t => t.transform.position.x == -12);
			Put(other, -500, -500);
			Run("frames 300");
			int shots = GameLogic.Current.ShotsFired;
			Assert.True(shots > 0 && turret.AmmoConsumer.CurAmmo < turret.AmmoConsumer.MaxAmmo);
			Assert.InRange(turret.transform.localEulerAngles.z, 14.6f, 16.6f);
			// Some bullet has travelled past x = 4, beyond the turret's column.
			Assert.Contains(Object.FindObjectsOfType<Bullet>(), b => b.transform.position.x > 4);
			// Selected, the turret takes the asteroid right-clicked over the nearer one, and draws its line.
			Put(other, 0, 15);
			Run("cell 2 1", "press left", "cell 0 14", "press right", "frames 60");
			Assert.Equal(other.transform.position, turret.ManualTarget.Position);
			Assert.InRange(turret.transform.localEulerAngles.z, 99.5f, 101.5f);
			// The selected turret's line runs from the turret's centre at 2.5, 1.5 to the manual
			// target at 0, 15.
			Assert.Contains(GL.Recorded, g => g.Vertices.Count == 2 && g.Vertices[0] == new Vector3(2.5f, 1.5f, 0) && g.Vertices[1] == new Vector3(0, 15, 0));
			// With every asteroid parked, only Auto Fire keeps the turret shooting.
			ClearAsteroids();
			Run("click Auto Fire");
			shots = GameLogic.Current.ShotsFired;
			Run("frames 240");
			Assert.True(GameLogic.Current.ShotsFired > shots);
		}

		[Fact]
		public void BulletsBeamsAndAsteroidsDamageParts() {
			Play(Gun);
			Run("click Main Menu", "click Builder", "click New", "cell 0 0", "press left", "click Weapons", "click Beam Turret", "cell 2 1", "press left",
				"click Supply", "click Ammo Supplier", "cell 2 0", "press left", "type B", "click Save & Test");
			ShipManager ship = Ship;
			ShipPart cockpit = ship.Bridge.ShipPart;
			Target asteroid = Asteroids().Single(t => t.transform.position.x == 15);
			// One hit as it comes in: the lighter mass (the asteroid's 5) times 5 units a second.
			Put(asteroid, 1, 3.2f, 0, -5);
			Run("frames 20");
			// An asteroid mass of 5 at 5 units a second takes 25 off the Cockpit's structure.
			Assert.Equal(cockpit.MaxStructuralHealth - 25, cockpit.StructuralHealth);
			ClearAsteroids();
			// An enemy (T.ship, the bullet turret's ship) turned to face it, spawned as GameLogic spawns a ship.
			var enemy = (ShipManager)OrderedBehavior.Instantiate(Constants.Global.EmptyShipPrefab, new Vector3(7, 0, 0), Quaternion.Euler(0, 0, 180));
			enemy.Allegiance = 1;
			// The enemy loads T.ship saved by the first Play, so it carries the bullet turret,
			// while the player's B ship has the beam.
			enemy.LoadFromFile("T.ship");
			int health = ship.Parts.Sum(p => p.StructuralHealth);
			Run("frames 600");
			Assert.True(enemy.Parts.Sum(p => p.StructuralHealth) < enemy.Parts.Sum(p => p.MaxStructuralHealth)); // beam
			Assert.True(ship.Parts.Sum(p => p.StructuralHealth) < health); // bullets
		}

		[Fact]
		public void PartDamageKillsThenDestroysAndACutShipSplitsWithItsPeopleAndJobs() {
			Play("click Structure", "click Hull", "cell 2 0", "press left", "click Weapons", "click Bullet Turret", "cell 3 0", "press left",
				"click Supply", "click Ammo Supplier", "cell 3 1", "press left");
			ShipManager ship = Ship;
			ShipPart hull = ship.Parts.GetPartAt(2, 0), turret = ship.Parts.GetPartAt(3, 0), supplier = ship.Parts.GetPartAt(3, 1);
			Run("frames 300");
			int people = ship.People.Count();
			// Damage equal to its operational health kills the turret: it can no longer operate
			// and has no jobs, yet it stays in the grid.
			turret.OnDamage(turret.MaxOperationalHealth, 0);
			Assert.False(turret.IsAlive || turret.CanOperate);
			Assert.Empty(turret.CurrentJobs);
			Assert.Same(turret, ship.Parts.GetPartAt(3, 0));
			// The turret's and supplier's crew and the supplier's jobs are taken before the cut,
			// to check they move with the split piece.
			var moving = turret.CurrentPeople.Concat(supplier.CurrentPeople).ToList();
			var jobs = supplier.CurrentJobs.ToList();
			// Destroying the Hull at 2 0, the only link, splits 3 0 and 3 1 off; after the frame
			// the Hull compares equal to null.
			hull.OnDamage(0, hull.MaxStructuralHealth);
			Run("frames 1");
			Assert.True(hull == null);
			ShipManager piece = ShipManager.AllShips.Single(s => s != ship);
			Assert.Equal(new[] { ship.Bridge.ShipPart }, ship.Parts);
			Assert.Equal(new[] { turret, supplier }, piece.Parts.OrderBy(p => p.Row));
			Assert.True(moving.Count > 0 && new HashSet<Person>(moving).SetEquals(piece.People));
			// No person is lost: both ships together hold the count from before the split.
			Assert.Equal(people, ship.People.Count() + piece.People.Count());
			Assert.Equal(jobs, piece.Jobs);
		}

		[Fact]
		public void TheBlackHolePullsAndDestroys() {
			Play(Thrusters);
			ShipManager ship = Ship;
			Target asteroid = Asteroids().OrderBy(t => t.transform.position.x).Last();
			// At x = 50 the ship and the rightmost asteroid both gain positive x velocity; moved
			// to 79, -1, the ship loses every part and person within 5 frames.
			Put(ship, 50, 0);
			Run("frames 30");
			Assert.True(ship.rigidbody.velocity.x > 0 && asteroid.rigidbody.velocity.x > 0);
			Put(ship, 79, -1);
			Run("frames 5");
			Assert.Equal(0, ship.Parts.Count);
			Assert.Empty(Object.FindObjectsOfType<Person>());
		}

		[Fact]
		public void TheCameraZoomsPansDragsFollowsAndTheSceneIsDrawn() {
			Play(Thrusters);
			var cam = Camera.main.GetComponent<CameraController>();
			// Zoom input grows ViewSize, horizontal input pans right, and a 100-pixel
			// middle-button drag to the right moves the view left by more than a unit.
			float size = cam.ViewSize;
			Run("axis Camera Zoom 1", "frames 10", "axis Camera Zoom 0");
			Assert.True(cam.ViewSize > size);
			Vector3 at = cam.transform.position;
			Run("axis Camera Horizontal 1", "frames 10", "axis Camera Horizontal 0");
			Assert.True(cam.transform.position.x > at.x);
			at = cam.transform.position;
			Run("mouse 500 400", "hold middle", "mouse 600 400", "release middle");
			Assert.True(cam.transform.position.x < at.x - 1);
			Run("cell 0 10", "press right");
			// GL.Recorded holds only the last frame's primitives, so these checks read the frame
			// of the right click.
			var gl = GL.Recorded;
			Assert.Contains(gl, g => g.Mode == GL.QUADS); // background
			Assert.Contains(gl, g => g.Mode == GL.LINES && g.Vertices.Count > 20); // grid
			Assert.Contains(gl, g => g.Vertices.Count == 8 && Near(g.Vertices[0], cam.ScreenToWorldPoint(Vector2.zero))); // minimap's view outline
			Assert.Contains(gl, g => g.Vertices.Count == 4 && Near(g.Vertices[0] + g.Vertices[1], 2 * Ship.WorldPointAtColRow(new Halfling.Geometry.Dim2.ColRow(0, 10)))); // move-to cross
			// In follow mode the camera tracks the ship moved to x = 30 and passes x = 10 within
			// 60 frames.
			Run("press Follow Mode");
			Put(Ship, 30, 0);
			Run("frames 60");
			Assert.True(cam.FollowActive && cam.transform.position.x > 10);
		}

		[Fact]
		public void ThrusterControllerMeetsWhatTheThrustersAllow() {
			Play(Thrusters);
			var c = Ship.GetComponent<ThrusterController>();
			// Small forward and turn requests are met in full; SetDesiredSRA returns what the
			// thrusters actually deliver.
			AssertNear(new Vector3(0, 0.1f, 0), c.SetDesiredSRA(new Vector3(0, 0.1f, 0)));
			AssertNear(new Vector3(0, 0, 0.01f), c.SetDesiredSRA(new Vector3(0, 0, 0.01f)));
			// Sideways they cannot push; forward no more than both at full.
			AssertNear(new Vector3(0, 2 / Ship.rigidbody.mass, 0), c.SetDesiredSRA(new Vector3(5, 10, 0)));
		}

		/// <summary>
		/// Compares the length of the difference, within 0.001 by default.
		/// </summary>
		static bool Near(Vector3 a, Vector3 b, float within = 1e-3f) { return (a - b).magnitude < within; }

		/// <summary>The solver's few iterations leave a small remainder.</summary>
		static void AssertNear(Vector3 expected, Vector3 actual) { Assert.True(Near(expected, actual, 0.01f), actual.x + " " + actual.y + " " + actual.z); }

		[Fact]
		public void TurretsFireOnlyReloadedWithAmmoOnTargetAndNeverThroughTheirShip() {
			// Only a turret is added, with no ammo supplier.
			Play("click Weapons", "click Bullet Turret", "cell 2 1", "press left");
			BulletTurret turret = All<BulletTurret>(Ship)[0];
			AmmoConsumer ammo = turret.AmmoConsumer;
			ClearAsteroids();
			Target asteroid = Asteroids()[0];
			Put(asteroid, 15, 5);
			Run("frames 300");
			// Nothing fires in the first 300 frames, although the asteroid sits at 15, 5.
			Assert.Equal(0, GameLogic.Current.ShotsFired);
			turret.AmmoUsedPerShot = 2;
			// 1 ammo is less than the 2 a shot now needs, so nothing fires.
			ammo.CurAmmo = 1;
			Run("frames 60");
			Assert.Equal(0, GameLogic.Current.ShotsFired);
			// With 10 ammo the shots at 0 s and 1 s use 2 each, leaving 6.
			ammo.CurAmmo = 10;
			Run("frames 88"); // 90 frames: shots at 0 and 1 s
			Assert.Equal(2, GameLogic.Current.ShotsFired);
			Assert.Equal(6, ammo.CurAmmo);
			// Turning slowly toward an asteroid above, the turret stays outside its fire angle and
			// holds fire; a threshold of 180 lets one shot out.
			turret.RotationSpeed = 10;
			Put(asteroid, 2.5f, 15);
			Run("frames 120");
			Assert.Equal(2, GameLogic.Current.ShotsFired);
			turret.FireAngleThreshold = 180;
			Run("frames 30");
			Assert.Equal(3, GameLogic.Current.ShotsFired);
			// At -8, 1.5 the line of fire crosses the Cockpit, so even a fast, aimed turret holds
			// fire.
			turret.RotationSpeed = 360;
			turret.FireAngleThreshold = 1;
			Put(asteroid, -8, 1.5f);
			Run("frames 180");
			Assert.Equal(3, GameLogic.Current.ShotsFired);
		}

		[Fact]
		public void BulletTurretsLeadAMovingTargetFromAMovingShip() {
			Play(Gun);
			BulletTurret turret = All<BulletTurret>(Ship)[0];
			Target asteroid = Asteroids()[0];
			Put(asteroid, 10, 1.5f, 0, 2);
			Ship.rigidbody.velocity = new Vector3(3, 0, 0);
			Run("frames 1");
			Vector3 aim = asteroid.GetTargetInfo().GetCorrectedPos(turret);
			// Ship velocity (3, 0) and asteroid velocity (0, 2) give a relative velocity of (-3,
			// 2), length 3.606; flight time is the distance less the spawn offset, divided by the
			// muzzle speed.
			float flight = (Vector3.Distance(aim, turret.transform.position) - turret.BulletSpawnDist) / turret.InitialBulletVelocity;
			// Bullets take the ship's velocity, so the lead is by the asteroid's velocity relative to the ship
			// (within what the lead's two refinements leave).
			Vector3 lead = aim - asteroid.transform.position;
			Assert.True(Near(lead.normalized, new Vector3(-3, 2, 0).normalized) && Mathf.Abs(lead.magnitude - 3.606f * flight) < 0.1f);
		}
	}
}

/*
 * Builds ships by replaying builder clicks, then checks how people are given jobs, walk to parts,
 * carry ammo and die. FarTurret leaves a Beam Turret uncrewed, Turret places one with its crew,
 * and Supplied puts an Ammo Supplier under the turret. Game builds a ship and plays it for 60
 * frames in Save & Test. Tests then find parts with Part and Of, and either run more frames or
 * step the logic by hand through UpdateJobs, OnArrived, CurrentJob and LateUpdatePerson.
 */
using System.Linq;
using Halfling.Geometry.Dim2;
using Xunit;

namespace ShipBuilder.Tests {
	/// <summary>
	/// The crew and their jobs. The Cockpit brings two people and needs one, so every
	/// ship here has one spare person. Beam Turrets reach no asteroid from the start.
	/// </summary>
	public class CrewTests : HostTest {
		// Cockpit at (0,0) (2x2), Hull at (2,0), a Beam Turret at (3,0) placed without its crew.
		private static readonly string[] FarTurret = { "click Builder", "cell 0 0", "press left", "click Hull", "cell 2 0", "press left",
			"click Weapons", "click Beam Turret", "hold C", "cell 3 0", "press left", "release C" };
		// Cockpit, a Beam Turret at (2,0) with its crew.
		private static readonly string[] Turret = { "click Builder", "cell 0 0", "press left", "click Weapons", "click Beam Turret", "cell 2 0", "press left" };
		// Cockpit, an Ammo Supplier at (-1,0) and a Beam Turret above it at (-1,1).
		private static readonly string[] Supplied = { "click Builder", "cell 0 0", "press left", "click Supply", "click Ammo Supplier", "cell -1 0", "press left",
			"click Weapons", "click Beam Turret", "cell -1 1", "press left" };

		/// <summary>
		/// Builds the ship from the given clicks, then starts Save &amp; Test and plays 60 frames
		/// so that crews and jobs are assigned before the test reads them.
		/// </summary>
		private static void Game(string[] build) {
			Run(build);
			Run("click Save & Test", "frames 60");
		}

		/// <summary>
		/// Matches by name prefix and takes the first match, so with two parts of one kind, such as
		/// two Ammo Suppliers, it returns whichever Ship.Parts lists first. First throws if no part
		/// matches.
		/// </summary>
		private static ShipPart Part(string name) {
			return Ship.Parts.First(p => p.name.StartsWith(name));
		}

		private static T Of<T>(string part) where T : ShipPartComponent {
			return Part(part).GetComponent<T>();
		}

		[Fact]
		public void CrewWalkToTheCockpitAndTurretWhichOperate() {
			Run(FarTurret);
			Assert.Empty(Part("Beam Turret").CurrentPeople);
			// In the builder the turret stays empty. Only after Save & Test does the spare person
			// walk to it, ending in cell (3,0).
			Run("click Save & Test", "frames 180");
			Person walker = Assert.Single(Part("Beam Turret").CurrentPeople);
			Assert.Equal(new ColRow(3, 0), walker.CurrentColRow);
			Assert.Equal(new[] { walker }, Of<Crewable>("Beam Turret").CurrentCrew);
			Assert.Single(Of<Crewable>("Cockpit").CurrentCrew);
			Assert.True(Part("Cockpit").CanOperate);
			Assert.True(Part("Beam Turret").CanOperate);
		}

		[Fact]
		public void ThePersonCarriesAmmoFromTheSupplierUntilTheTurretIsFull() {
			Game(Supplied);
			AmmoConsumer ammo = Of<AmmoConsumer>("Beam Turret");
			Assert.Same(Of<AmmoSupplier>("Ammo Supplier"), ammo.CurrentAmmoSupplier);
			bool carried = false;
			// Checks up to 30 times, every 30 frames (at most 900 frames), and stops once the
			// turret is full. carried records whether someone was ever seen carrying ammo on an
			// AmmoFetchJob at one of these checks.
			for (int i = 0; i < 30 && ammo.CurAmmo < ammo.MaxAmmo; i++) {
				Run("frames 30");
				carried |= Ship.People.Any(p => p.CarryingAmmo && p.CurrentJob is AmmoFetchJob);
			}
			Assert.True(carried);
			Assert.Equal(ammo.MaxAmmo, ammo.CurAmmo);
			// Another 120 frames after the turret is full leave the ammo at MaxAmmo, so it is
			// never filled past it.
			Run("frames 120");
			Assert.Equal(ammo.MaxAmmo, ammo.CurAmmo);
		}

		[Fact]
		public void ATurretWithoutAnAmmoSupplierGetsNoAmmo() {
			Game(Turret);
			// These 300 frames come on top of Game's 60.
			Run("frames 300");
			AmmoConsumer ammo = Of<AmmoConsumer>("Beam Turret");
			Assert.True(Part("Beam Turret").CanOperate);
			Assert.Null(ammo.CurrentAmmoSupplier);
			Assert.Equal(0, ammo.CurAmmo);
			Assert.DoesNotContain(Ship.People, p => p.CarryingAmmo);
		}

		[Fact]
		public void NobodyWalksInTheBuilder() {
			Run(FarTurret);
			var before = Ship.People.Select(p => p.transform.position).ToList();
			// The screen line lists two people and no jobs, and nobody's position changes in 180
			// frames.
			string screen = Run("frames 180");
			Assert.Contains("people 2 jobs 0", screen);
			Assert.Equal(before, Ship.People.Select(p => p.transform.position));
			Assert.All(Ship.People, p => Assert.Null(p.CurrentJob));
			Assert.Empty(Part("Beam Turret").CurrentPeople);
		}

		[Fact]
		public void AJobIsStaffedOnlyWithAllItWantsAfterTheDelayAndTakesOnlyFromLowerPriorities() {
			Game(Turret);
			Crewable crew = Of<Crewable>("Beam Turret");
			Job job = crew.CurrentJobs.Single(), fetch = Of<AmmoConsumer>("Beam Turret").CurrentJobs.Single();
			Person spare = fetch.AssignedPeople.Single();
			// Two more wanted, only the spare is free for it: nobody is assigned.
			crew.MinCrew = 3;
			// Assigns jobs once, right away, instead of waiting for a frame, so
			// LastUnsuccesfulAssignmentTime must equal the current Time.time.
			Ship.Jobs.UpdateJobs();
			Assert.Single(job.AssignedPeople);
			Assert.Same(fetch, spare.CurrentJob);
			Assert.Equal(UnityEngine.Time.time, job.LastUnsuccesfulAssignmentTime);
			// One wanted now, but the job waits out UnsuccesfulAssignmentDelay (1 s).
			crew.MinCrew = 2;
			// The spare still fetches after 40 frames and has joined the crew by 80.
			Run("frames 40");
			Assert.Same(fetch, spare.CurrentJob);
			Run("frames 40");
			Assert.Same(job, spare.CurrentJob);
			// The fetch job ranks below the crews' jobs: it takes none of them.
			Run("frames 120");
			Assert.Empty(fetch.AssignedPeople);
			Assert.Equal(2, job.AssignedPeople.Count);
			Assert.Single(Of<Crewable>("Cockpit").CurrentCrew);
		}

		[Fact]
		public void AmmoFetchJobGoesBetweenSupplierAndTurretAndRanksByAmmo() {
			// A second supplier at (2,0), right of the Cockpit.
			Game(Supplied.Concat(new[] { "click Supply", "click Ammo Supplier", "cell 2 0", "press left" }).ToArray());
			ShipPart near = Ship.Parts.GetPartAt(-1, 0), far = Ship.Parts.GetPartAt(2, 0);
			AmmoConsumer ammo = Of<AmmoConsumer>("Beam Turret");
			var job = (AmmoFetchJob)ammo.CurrentJobs.Single();
			Person fetcher = job.AssignedPeople.Single(), other = Of<Crewable>("Cockpit").CurrentCrew.Single();
			// Without ammo the fetcher is sent to the nearer supplier's rectangle. Arriving there
			// loads ammo, and the next destination is the turret.
			fetcher.CarryingAmmo = false;
			Assert.Equal(near.IntRect, job.GetDestination(fetcher));
			job.OnArrived(fetcher);
			Assert.True(fetcher.CarryingAmmo);
			Assert.Equal(Part("Beam Turret").IntRect, job.GetDestination(fetcher));
			// Arriving with 9 ammo delivers one, giving 10. Arriving again at 10 still empties the
			// fetcher's hands but adds nothing.
			ammo.CurAmmo = 9;
			job.OnArrived(fetcher);
			Assert.False(fetcher.CarryingAmmo);
			Assert.Equal(10, ammo.CurAmmo);
			fetcher.CarryingAmmo = true;
			job.OnArrived(fetcher);
			Assert.False(fetcher.CarryingAmmo);
			Assert.Equal(10, ammo.CurAmmo);

			// Ammo plus the people on their way: 10 or more lowest, 2 or less highest.
			Assert.Equal(ammo.MinJobPriority, job.SeekingPriority, 3);
			ammo.CurAmmo = 5;
			// At 5 ammo, the job's own SeekingPriority is 0.5, while a person not yet on it gets
			// 0.625.
			Assert.Equal(0.5f, job.SeekingPriority, 3);
			Assert.Equal(0.625f, job.GetPriorityFor(other), 3);
			ammo.CurAmmo = 0;
			Assert.Equal(ammo.MaxJobPriority, job.GetPriorityFor(fetcher), 3);

			// The nearest supplier dies: the other one serves; then it dies too: nowhere to fetch
			// from, so nothing more arrives.
			near.OnDamage(near.MaxOperationalHealth, 0);
			Assert.Same(far.GetComponent<AmmoSupplier>(), ammo.CurrentAmmoSupplier);
			Assert.Equal(far.IntRect, job.GetDestination(fetcher));
			far.OnDamage(far.MaxOperationalHealth, 0);
			Assert.Null(ammo.CurrentAmmoSupplier);
			Assert.Null(job.GetDestination(fetcher));
			// With no destination, arriving neither loads nor delivers ammo.
			job.OnArrived(fetcher);
			Run("frames 120");
			Assert.Equal(0, ammo.CurAmmo);
			Assert.False(fetcher.CarryingAmmo);
		}

		[Fact]
		public void CrewJobKeepsIntendedAndCurrentCrewAcrossAssignArriveAndUnassign() {
			Game(Turret);
			Crewable crew = Of<Crewable>("Beam Turret");
			Job job = crew.CurrentJobs.Single(), fetch = Of<AmmoConsumer>("Beam Turret").CurrentJobs.Single();
			Person gunner = crew.CurrentCrew.Single();
			// Moving the gunner to the fetch job takes them out of the crew job's intended and
			// current crew, and the turret stops operating.
			gunner.CurrentJob = fetch;
			Assert.Empty(crew.IntendedCrew);
			Assert.Empty(crew.CurrentCrew);
			Assert.Contains(gunner, fetch.AssignedPeople);
			Assert.False(Part("Beam Turret").CanOperate);
			gunner.CurrentJob = job;
			Assert.DoesNotContain(gunner, fetch.AssignedPeople);
			Assert.Equal(new[] { gunner }, crew.IntendedCrew);
			Assert.Empty(crew.CurrentCrew);
			Assert.Equal(0, job.DesiredPeople);
			// Arriving twice still lists the gunner once in CurrentCrew.
			job.OnArrived(gunner);
			job.OnArrived(gunner);
			Assert.Equal(new[] { gunner }, crew.CurrentCrew);
			Assert.True(Part("Beam Turret").CanOperate);
			// After unassigning, the crew job wants one person again.
			gunner.CurrentJob = null;
			Assert.Empty(crew.IntendedCrew);
			Assert.Empty(crew.CurrentCrew);
			Assert.Equal(1, job.DesiredPeople);
		}

		[Fact]
		public void PeopleManagerMapFollowsAPersonToAnotherCellAndDropsItWhenKilled() {
			Game(Turret);
			Person pilot = Of<Crewable>("Cockpit").CurrentCrew.Single();
			ColRow from = pilot.CurrentColRow, to = new ColRow(2, 0);
			// Moving the transform alone does not update the cell. LateUpdatePerson reads the new
			// cell and moves the pilot in the people map.
			pilot.transform.position = Ship.WorldPointAtColRow(to);
			pilot.LateUpdatePerson();
			Assert.Equal(to, pilot.CurrentColRow);
			Assert.DoesNotContain(pilot, Ship.People.GetPeopleAt(from));
			Assert.Contains(pilot, Ship.People.GetPeopleAt(to));
			Assert.Same(Part("Beam Turret"), pilot.GetCurrentPart());
			// After one frame the killed pilot is gone from the map and the count drops from 3 to
			// 2, leaving one body in AllDeadPeople.
			pilot.OnDamage(10);
			Run("frames 1");
			Assert.DoesNotContain(pilot, Ship.People.GetPeopleAt(to));
			Assert.Equal(2, Ship.People.Count);
			// The body stays until damaged again.
			Assert.Single(DeadPerson.AllDeadPeople).OnDamage(10);
			Run("frames 1");
			Assert.Empty(DeadPerson.AllDeadPeople);
		}
	}
}

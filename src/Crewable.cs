/*
 * Tracks a part's crew as current, which counts toward AllowOperation, or intended, which is only
 * assigned. While the part is alive it runs one CrewJob.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace ShipBuilder
{
	[AddComponentMenu("Ship/Parts/Crewable")]
	public class Crewable : ShipPartComponent
	{
		public AmmoConsumer LinkedAmmoConsumer;

		public int MinCrew = 1;
		public float JobPriority = 1f;

		/// <summary>
		/// While BuilderUI.Current is set, people on the part are counted instead of the crew list.
		/// For example, with MinCrew 2 and one person, operation is refused.
		/// </summary>
		public override bool AllowOperation => BuilderUI.Current != null ?
			this.ShipPart.CurrentPeople.Count() >= MinCrew :
			CurrentCrew.Count >= MinCrew;

		private readonly List<Person> _currentCrew = new List<Person>();
		public ReadOnlyCollection<Person> CurrentCrew => _currentCrew.AsReadOnly();
												
		private readonly List<Person> _intendedCrew = new List<Person>();
		public ReadOnlyCollection<Person> IntendedCrew => _intendedCrew.AsReadOnly();

		public void AddCurrentCrew(Person person)
		{
			// The change sits between PreCheckCanOperate and CheckCanOperate because
			// AllowOperation reads this list.
			ShipPart.PreCheckCanOperate();
			_currentCrew.Add(person);
			ShipPart.CheckCanOperate();
		}

		public void RemoveCurrentCrew(Person person)
		{
			ShipPart.PreCheckCanOperate();
			_currentCrew.Remove(person);
			ShipPart.CheckCanOperate();
		}

		public void AddIntendedCrew(Person person)
		{
			// Intended crew never affects AllowOperation, so no operability check surrounds this.
			_intendedCrew.Add(person);
		}

		public void RemoveIntendedCrew(Person person)
		{
			_intendedCrew.Remove(person);
		}

		public override void OnAlive()
		{
			StartJobs();
		}

		public override void OnDead()
		{
			StopJobs();
		}

		protected override IEnumerable<Job> CreateJobs()
		{
			yield return new CrewJob(this);
		}
	}
}

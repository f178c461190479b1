using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace ShipBuilder {
	/// <summary>
	/// Marks this object as a dead person.
	/// </summary>
	[AddComponentMenu("People/Dead Person")]
	public class DeadPerson : OrderedBehavior {
		/// <summary>
		/// Gets all of the dead people.
		/// </summary>
		public static ReadOnlyCollection<DeadPerson> AllDeadPeople {
			get {
				return _allDeadPeople.AsReadOnly();
			}
		}

		public void OnEnable0() {
			_allDeadPeople.Add(this);
		}

		public override void OnDisable() {
			base.OnDisable();

			_allDeadPeople.Remove(this);
		}

		/// <summary>
		/// Called when we take damage.
		/// </summary>
		public void OnDamage(int damage) {
			// Only the owning peer destroys the body, and only once; zero or negative damage is
			// ignored.
			if (_isDead || damage <= 0 || !this.networkView.isMine) {
				return;
			}

			// This removes the object on every peer; _isDead stops a second destroy call if more
			// damage comes in before removal.
			Network.Destroy(this.networkView.viewID);
			_isDead = true;
		}

		private static readonly List<DeadPerson> _allDeadPeople = new List<DeadPerson>();

		private bool _isDead;
	}
}

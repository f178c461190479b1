using System.Collections.Generic;
using UnityEngine;

namespace ShipBuilder {
	/// <summary>
	/// Ammo store of a part (a turret). Its AmmoFetchJob has people carry ammo to it from the
	/// nearest operating AmmoSupplier of its ship while the part is alive.
	/// </summary>
	[AddComponentMenu("Ship/Parts/Ammo Consumer")]
	public class AmmoConsumer : ShipPartComponent {
		public int CurAmmo;
		public int MaxAmmo = 10;
		/// <summary>
		/// Below this the fetch job seeks people at MaxJobPriority.
		/// </summary>
		public int MinUsableAmmo = 3;
		public float MinJobPriority = 0.25f;
		public float MaxJobPriority = 0.75f;

		public AmmoSupplier CurrentAmmoSupplier { get; private set; }

		/// <summary>
		/// Takes the ship's operating supplier whose part centre is nearest; none if there is none.
		/// PartManager calls this whenever the ship's suppliers change.
		/// </summary>
		public void ChooseAmmoSupplier() {
			AmmoSupplier nearest = null;
			if (Ship != null && Ship.Parts != null) {
				Vector2 here = Centre(ShipPart);
				float best = float.MaxValue;
				foreach (AmmoSupplier supplier in Ship.Parts.AmmoSuppliers) {
					float distance = (Centre(supplier.ShipPart) - here).sqrMagnitude;
					if (distance < best) {
						best = distance;
						nearest = supplier;
					}
				}
			}
			SetAmmoSupplier(nearest);
		}

		/// <summary>
		/// Keeps the suppliers' consumer lists in step.
		/// </summary>
		internal void SetAmmoSupplier(AmmoSupplier supplier) {
			if (ReferenceEquals(supplier, CurrentAmmoSupplier))
				return;
			if (CurrentAmmoSupplier != null)
				CurrentAmmoSupplier.RemoveAmmoConsumer(this);
			CurrentAmmoSupplier = supplier;
			if (supplier != null)
				supplier.AddAmmoConsumer(this);
		}

		public override void OnAlive() {
			StartJobs();
		}

		public override void OnDead() {
			StopJobs();
		}

		protected override IEnumerable<Job> CreateJobs() {
			yield return new AmmoFetchJob(this);
		}

		private static Vector2 Centre(ShipPart part) {
			return new Vector2(part.IntRect.X + part.IntRect.Width / 2f, part.IntRect.Y + part.IntRect.Height / 2f);
		}
	}
}

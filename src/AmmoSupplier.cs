/*
 * A ship part that keeps its own list of ammo consumers and registers itself with the ship's parts
 * as an ammo source only while it can operate. OnCanOperate adds it, OnCannotOperate removes it,
 * and each step is skipped while Ship.Parts is null.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace ShipBuilder {
    [AddComponentMenu("Ship/Parts/Ammo Supplier")]
    public class AmmoSupplier : ShipPartComponent {
        public float BaseJobPriority = 1.5f;
        public float AdditionalConsumerJobFactor = 0.99f;
        public float AdditionalJobPerConsumerFactor = 0.5f;

        private readonly List<AmmoConsumer> _currentAmmoConsumers = new List<AmmoConsumer>();

        public ReadOnlyCollection<AmmoConsumer> CurrentAmmoConsumers {
            get {
                // AsReadOnly wraps the live list, so later Add and Remove calls show through an
                // already returned collection.
                return _currentAmmoConsumers.AsReadOnly();
            }
        }
        
        public void AddAmmoConsumer(AmmoConsumer part) {
            // No duplicate check: adding a consumer twice lists it twice, and each Remove drops
            // one entry.
            _currentAmmoConsumers.Add(part);
        }

        public void RemoveAmmoConsumer(AmmoConsumer part) {
            _currentAmmoConsumers.Remove(part);
        }

        public override void OnCanOperate() {
            if (Ship.Parts != null)
                Ship.Parts.AddPartSupplyingAmmo(this);
        }

        public override void OnCannotOperate() {
            if (Ship.Parts != null)
                Ship.Parts.RemovePartSupplyingAmmo(this);
        }
    }
}

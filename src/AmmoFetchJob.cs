/*
 * Keeps an AmmoConsumer stocked by sending one person back and forth between the consumer's ship
 * part and its current ammo supplier. GetDestination sends an empty-handed person to the supplier
 * and a person with CarryingAmmo set back to the consumer. OnArrived then flips that flag or adds
 * one round. Both priority figures map an ammo count onto the consumer's job-priority range,
 * rising as the count falls toward MinUsableAmmo.
 */
using System;

using Halfling.Geometry.Dim2;

using UnityEngine;

namespace ShipBuilder
{

    public class AmmoFetchJob : Job
    {

        #region Private Fields

        private readonly AmmoConsumer _consumer;

        #endregion

        #region Properties

        public override int DesiredPeople
        {
            get { return 1; }
        }

        public override float SeekingPriority
        {
            get
            {
                // Assigned people count as rounds already on the way, so each assignee lowers the
                // urge to seek more.
                int ammo = _consumer.CurAmmo + AssignedPeople.Count;

                // InverseLerp clamps to 0..1: with MaxAmmo 10, MinUsableAmmo 3 and ammo 6, t is
                // (6-10)/(2-10) = 0.5; at 2 or below t is 1, giving MaxJobPriority.
                float priority_t = Mathf.InverseLerp(_consumer.MaxAmmo, _consumer.MinUsableAmmo - 1, ammo);
                return Mathf.Lerp(_consumer.MinJobPriority, _consumer.MaxJobPriority, priority_t);
            }
        }

        public override IntRect SearchOrigin
        {
            get { return _consumer.ShipPart.IntRect; }
        }

        #endregion

        #region Constructors
        
        public AmmoFetchJob(AmmoConsumer consumer) : base(consumer.ShipPart)
        {
            if (consumer == null)
                throw new ArgumentNullException("consumer");

            _consumer = consumer;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns null when the supplier is missing, on another ship or unable to operate, so the
        /// person has nowhere to go.
        /// </summary>
        public override IntRect? GetDestination(Person person)
        {
            if (person == null)
                throw new ArgumentNullException("person");

            // We can always move to ourself.
            if (person.CarryingAmmo)
                return _consumer.ShipPart.IntRect;

            // Check to see whether we can go to our current ammo supplier.
            else if (_consumer.CurrentAmmoSupplier != null && _consumer.CurrentAmmoSupplier.Ship == person.Ship && _consumer.CurrentAmmoSupplier.ShipPart.CanOperate)
                return _consumer.CurrentAmmoSupplier.ShipPart.IntRect;

            // Otherwise we have no valid destinations.
            else
                return null;
        }

        public override void OnArrived(Person person)
        {
            if (person == null)
                throw new ArgumentNullException("person");

            // Check to see whether we came to ourself or our ammo supplier.
            if (person.CarryingAmmo)
            {
                // Drop-off our ammo.
                person.CarryingAmmo = false;

                // A round delivered to a full consumer is discarded, since the carry flag is
                // already cleared.
                if (_consumer.CurAmmo < _consumer.MaxAmmo)
                    _consumer.CurAmmo += 1;
            }

            // Check to see if our ammo suppler can supply ammo.
            else if (_consumer.CurrentAmmoSupplier != null && _consumer.CurrentAmmoSupplier.ShipPart.CanOperate)
            {
                // Get an ammo.
                person.CarryingAmmo = true;
            }
        }
        
        public override float GetPriorityFor(Person person)
        {
            // Each person counts only those assigned before them; someone not assigned gets
            // IndexOf -1, one round lower and so a slightly higher priority.
            int ammo = _consumer.CurAmmo + AssignedPeople.IndexOf(person);

            float priority_t = Mathf.InverseLerp(_consumer.MaxAmmo, _consumer.MinUsableAmmo - 1, ammo);            
            return Mathf.Lerp(_consumer.MinJobPriority, _consumer.MaxJobPriority, priority_t);
        }

        #endregion

    }
}

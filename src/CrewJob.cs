/*
 * Staffs a Crewable part. It asks for MinCrew less the people already assigned, and seeks them at
 * the crewable's JobPriority. Each person is sent to the part's whole rectangle. An assigned
 * person joins the intended crew and joins the current crew on arrival; unassigning drops them
 * from both.
 */
using System;
using Halfling.Geometry.Dim2;

namespace ShipBuilder
{
    /// <summary>
    /// Staffs a Crewable part: people assigned are its intended crew, and become its current crew
    /// once they reach it.
    /// </summary>
    public class CrewJob : Job
    {
        private readonly Crewable _crewable;

        public override int DesiredPeople
        {
            // This goes to zero or below once enough people are assigned: MinCrew 2 with 3
            // assigned gives -1.
            get { return _crewable.MinCrew - AssignedPeople.Count; }
        }

        public override float SeekingPriority
        {
            get { return _crewable.JobPriority; }
        }

        public override IntRect SearchOrigin
        {
            get { return _crewable.ShipPart.IntRect; }
        }

        public CrewJob(Crewable crewable) : base(crewable.ShipPart)
        {
            _crewable = crewable;
        }

        /// <summary>
        /// Every person gets the same destination, the part's full rectangle; a null person throws.
        /// </summary>
        public override IntRect? GetDestination(Person person)
        {
            if (person == null)
                throw new ArgumentNullException("person");

            return _crewable.ShipPart.IntRect;
        }

        public override void OnArrived(Person person)
        {
            base.OnArrived(person);

            // Arriving again while on station changes nothing.
            if (!_crewable.CurrentCrew.Contains(person))
                _crewable.AddCurrentCrew(person);
        }

        public override float GetPriorityFor(Person person)
        {
            return _crewable.JobPriority;
        }

        protected override void OnPersonAssigned(Person person)
        {
            _crewable.AddIntendedCrew(person);
        }

        protected override void OnPersonUnassigned(Person person)
        {
            // A person who leaves the job is dropped from both crews, whether or not they had
            // reached the part.
            _crewable.RemoveCurrentCrew(person);
            _crewable.RemoveIntendedCrew(person);
        }
    }
}

/*
 * Base for work that people are assigned to: it keeps the list of assigned people and leaves
 * subclasses to report how many people are wanted and how urgently. Subclasses also supply where
 * to search from, where each person should go and each person's own priority. AssignPerson and
 * UnassignPerson reject duplicates and unknown people, then call a hook. CompareTo orders jobs by
 * descending SeekingPriority, and the debug GUI methods print the current figures.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Halfling.Geometry.Dim2;

using UnityEngine;

namespace ShipBuilder
{

    /// <summary>
    /// The base-class for all jobs.
    /// </summary>
    public abstract class Job : IComparable<Job>
    {

        #region Private Fields

        /// <summary>
        /// May be null, in which case IsValid rejects every person.
        /// </summary>
        private readonly ShipPart      _part;
        private readonly List<Person>  _assignedPeople = new List<Person>();

        #endregion

        #region Properties

        public ReadOnlyCollection<Person> AssignedPeople
        {
            // Each call wraps the live list, so a held wrapper still sees later assignments.
            get { return _assignedPeople.AsReadOnly(); }
        }
        
        public float LastUnsuccesfulAssignmentTime { get; set; }

        public abstract int DesiredPeople { get; }

        public abstract float SeekingPriority { get; }

        public abstract IntRect SearchOrigin { get; }

        #endregion

        #region Constructors

        protected Job(ShipPart part)
        {
            _part = part;
            // Starts at the lowest float, earlier than any real time stamp stored here later.
            LastUnsuccesfulAssignmentTime = float.MinValue;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Returns whether the specified person may be assigned to this job.
        /// </summary>
        public bool IsValid(Person person)
        {
            if (person == null)
                throw new ArgumentNullException("person");

            // A person qualifies only when the job's part exists and sits on the person's ship.
            return (_part != null) && (_part.Ship == person.Ship);
        }

        /// <summary>
        /// Returns the destination for the specified person.
        /// </summary>
        public abstract IntRect? GetDestination(Person person);

        /// <summary>
        /// Called when the specified person has arrived.
        /// </summary>
        public virtual void OnArrived(Person person)
        {
            if (person == null)
                throw new ArgumentNullException("person");
        }
        
        /// <summary>
        /// Assigns the specified person to this job.
        /// </summary>
        public void AssignPerson(Person person)
        {
            if (person == null)
                throw new ArgumentNullException("person");
            
            if (_assignedPeople.Contains(person))
                throw new InvalidOperationException("The specified person was already assigned to this job.");

            _assignedPeople.Add(person);
            // The hook runs after the list changes, so overrides already see the person in
            // AssignedPeople.
            OnPersonAssigned(person);
        }

        /// <summary>
        /// Unassigns the specified person from this job.
        /// </summary>
        public void UnassignPerson(Person person)
        {
            if (person == null)
                throw new ArgumentNullException("person");

            if (!_assignedPeople.Contains(person))
                throw new InvalidOperationException("The specified person is not assigned to this job.");

            _assignedPeople.Remove(person);
            // Runs after removal, so AssignedPeople no longer holds the person inside the hook.
            OnPersonUnassigned(person);
        }
        
        /// <summary>
        /// Returns the specified person's priority for this job.
        /// </summary>
        public abstract float GetPriorityFor(Person person);
        
        /// <summary>
        /// Operands are swapped for descending order: seeking priorities 2 and 5 put the 5 job
        /// first in a sort.
        /// </summary>
        public int CompareTo(Job job)
        {
            // Compare by seek-for-job priority.
            return job.SeekingPriority.CompareTo(SeekingPriority);            
        }
        
        public virtual void OnPersonDebugGUI(Person person)
        {
            if (person == null)
                throw new ArgumentNullException("person");

            // Guards GetPriorityFor below, which subclasses may compute from the person's place in
            // AssignedPeople.
            if (!_assignedPeople.Contains(person))
                throw new InvalidOperationException("The specified person is not assigned to this job.");
            
            GUILayout.Label("  Priority: " + GetPriorityFor(person));
        }
        
        public virtual void OnJobManagerDebugGUI()
        {
            GUILayout.Label("  Assigned People: " + _assignedPeople.Count);
            GUILayout.Label("  Desired People: " + DesiredPeople);
            GUILayout.Label("  Seeking Priority: " + SeekingPriority);
        }

        #region Event Handlers

        protected virtual void OnPersonAssigned(Person person)
        {
        }

        protected virtual void OnPersonUnassigned(Person person)
        {
        }
        #endregion

        #endregion

    }

}

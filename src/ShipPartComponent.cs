/*
 * Creates and registers a ship part's jobs only while the component has asked for them and the
 * owning part has jobs enabled. StartJobs and StopJobs record that request, and OnJobsEnabled and
 * OnJobsDisabled react to the part's flag. Both paths go through DoStartJobs and DoStopJobs, which
 * fill or empty the local job list and update the ship's job registry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Job = ShipBuilder.Job;

namespace ShipBuilder
{
    /// <summary>
    /// Base class for components that are part of ship parts.
    /// </summary>
	public abstract class ShipPartComponent : ShipComponent
	{
        [NonSerialized] public ShipPart ShipPart;

        public virtual bool AllowOperation { get { return true; } }


        #region Jobs
        private readonly List<Job> _jobs = new List<Job>();
        /// <summary>
        /// True from StartJobs until StopJobs, whether or not the part currently has jobs enabled.
        /// </summary>
        private bool _jobsStarted;

        /// <summary>
        /// Gets the jobs created by this ship part.
        /// </summary>
	    public System.Collections.ObjectModel.ReadOnlyCollection<Job> CurrentJobs
	    {
	        get { return _jobs.AsReadOnly(); }
	    }
        #endregion
		
        public virtual void DrawSelectionOverlay() { }

        public virtual void OnAlive () { }
		
		public virtual void OnDead () { }

		public virtual void OnCanOperate () { }
		
		public virtual void OnCannotOperate () { }

        public virtual void OnJobsEnabled()
        {
            if (_jobsStarted) DoStartJobs();
        }

        public virtual void OnJobsDisabled()
        {
            if (_jobsStarted) DoStopJobs();
        }

        protected void StartJobs() {
            _jobsStarted = true; 
            if(ShipPart.JobsEnabled) DoStartJobs();
        }
        protected void StopJobs() { 
            _jobsStarted = false; 
            if (ShipPart.JobsEnabled) DoStopJobs();
        }

        private void DoStartJobs()
        {
            if (GameLogic.Current != null && !Ship.SuppressAutoJobStartStop)
            {
                // The created jobs are kept here so the same instances can later be removed from
                // the ship.
                _jobs.AddRange(CreateJobs());
                Ship.Jobs.AddJobs(_jobs);
            }
        }
        private void DoStopJobs()
        {
            if (GameLogic.Current != null && !Ship.SuppressAutoJobStartStop)
            {
                if (Ship.Jobs != null) Ship.Jobs.RemoveJobs(_jobs);
                _jobs.Clear();
            }
        }
        /// <summary>
        /// Yields no jobs by default, so subclasses override this to supply them.
        /// </summary>
        protected virtual IEnumerable<Job> CreateJobs() { yield break; }
    }
}

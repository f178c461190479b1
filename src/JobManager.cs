/*
 * Keeps a ship's list of jobs and, on each UpdateJobs call, staffs a limited number of them with
 * people found through the ship's path manager. The list is shuffled first. Jobs that want people
 * and are not cooling down after a failure go into a MinQueue and are dequeued in its order. A job
 * gets people only when exactly the wanted number is found; otherwise its failure time is stamped.
 * Adding, removing and transferring jobs all edit the one shared list, and OnEnable1 claims
 * Ship.Jobs only when that slot is empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Halfling.Geometry.Dim2;
using Halfling.Collections;

namespace ShipBuilder {
    [AddComponentMenu("People/Job Manager")]
    public class JobManager : ShipComponent, IEnumerable<Job> {
        /// <summary>
        /// Caps how many jobs are dequeued per UpdateJobs call; at zero or below, no job is tried.
        /// </summary>
        public int JobAssignmentsPerFrame = 1;

        /// <summary>
        /// Seconds a job sits out after a failed attempt: a failure at time 10 with 1.0 keeps it
        /// out of the queue until Time.time reaches 11.
        /// </summary>
        public float UnsuccesfulAssignmentDelay = 1.0f;

        public int Count {
            get { return _jobs.Count; }
        }

        public void OnEnable1() {
            if( Ship.Jobs == null )
                Ship.Jobs = this;
        }

        public override void OnDisable() {
            base.OnDisable();

            if( Ship.Jobs == this )
                Ship.Jobs = null;
        }

        public void UpdateJobs() {
            Profiler.BeginSample("RandomizeJobs");
            // Rebuilds the queue's input from a fresh random order on every call.
            RandomizeJobs();
            Profiler.EndSample();

            Profiler.BeginSample("Get jobs by priority.");
            // Jobs wanting zero people are skipped entirely, as are jobs still within their retry
            // delay.
            var jobQueue = new MinQueue<Job>(_jobs.Where(j => j.DesiredPeople > 0 && Time.time >= j.LastUnsuccesfulAssignmentTime + UnsuccesfulAssignmentDelay));
            Profiler.EndSample();

            var foundPeople = new List<Person>();

            Profiler.BeginSample("Do job assignments.");
            for( int i = 0; i < JobAssignmentsPerFrame && jobQueue.Count > 0; i++ ) {
                var job = jobQueue.Dequeue();

                int needed = job.DesiredPeople;
                Profiler.BeginSample("FindAvailablePeople");
                // Fills foundPeople in place; the job itself is passed along with its search
                // origin, priority and count.
                FindAvailablePeople(foundPeople, job.SearchOrigin, job.SeekingPriority, needed, job);
                Profiler.EndSample();

                // All-or-nothing: if 2 people are wanted and only 1 is found, nobody is assigned
                // and the job waits out the delay.
                if( foundPeople.Count == needed ) {
                    foreach( var person in foundPeople )
                        person.CurrentJob = job;
                } else {
                    job.LastUnsuccesfulAssignmentTime = Time.time;
                }

                // The list is reused for the next job, so leftovers would break the count check
                // above.
                foundPeople.Clear();
            }
            Profiler.EndSample();
        }

        public void AddJob(Job job) {
            if( job == null )
                throw new ArgumentNullException("job");
            // Duplicates are rejected so one job never appears twice in the queue.
            if( _jobs.Contains(job) )
                throw new InvalidOperationException("JobManager already contains the specified job.");

            _jobs.Add(job);
        }

        public void AddJobs(IEnumerable<Job> jobs) {
            if( jobs == null )
                throw new ArgumentNullException("jobs");

            foreach( var job in jobs )
                AddJob(job);
        }

        public void RemoveJob(Job job) {
            if( job == null )
                throw new ArgumentNullException("job");
            if( !_jobs.Contains(job) )
                throw new InvalidOperationException("JobManager does not contain the specified job.");

            // A copy is enumerated so the loop does not walk AssignedPeople while each person's
            // CurrentJob is being cleared.
            foreach( var person in new List<Person>(job.AssignedPeople) )
                person.CurrentJob = null;

            _jobs.Remove(job);
        }

        public void RemoveJobs(IEnumerable<Job> jobs) {
            if( jobs == null )
                throw new ArgumentNullException("jobs");

            foreach( var job in jobs )
                RemoveJob(job);
        }

        public void TransferJob(Job job, JobManager otherShip) {
            if( job == null )
                throw new ArgumentNullException("job");
            if( otherShip == null )
                throw new ArgumentNullException("otherShip");
            if( !_jobs.Contains(job) )
                throw new InvalidOperationException("JobManager does not contain the specified job.");

            // The other ship will handle our assigned people.  They'll be unassigned if they become unavailable.
            _jobs.Remove(job);
            otherShip._jobs.Add(job);
        }

        public void TransferJobs(IEnumerable<Job> jobs, JobManager otherShip) {
            if( jobs == null )
                throw new ArgumentNullException("jobs");
            if( otherShip == null )
                throw new ArgumentNullException("otherShip");

            // Jobs moved before one that throws stay with the other manager; the batch is not
            // rolled back.
            foreach( var job in jobs )
                TransferJob(job, otherShip);
        }

        public IEnumerator<Job> GetEnumerator() {
            return _jobs.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        private void RandomizeJobs() {
            for( int i = 0; i < _jobs.Count; i++ ) {
                // Random.Range with ints excludes the upper bound, so j lies in [i, Count-1]; with
                // 3 jobs, slot 0 draws from 0..2, slot 1 from 1..2, slot 2 only from 2.
                int j = UnityEngine.Random.Range(i, _jobs.Count);

                var temp = _jobs[j];
                _jobs[j] = _jobs[i];
                _jobs[i] = temp;
            }
        }

        private void FindAvailablePeople(List<Person> people, IntRect searchOrigin, float priority, int count, Job job) {
            Ship.PathManager.FindPersonForJob(people, searchOrigin, priority, count, job);
        }

        private readonly List<Job> _jobs = new List<Job>();
    }
}

using System;
using System.Collections.Generic;
using UnityEngine;

namespace ShipBuilder
{
    /// <summary>
    /// This class uses an iterative solver to try to null-out a desired SRF with the minimum number of thrusters.
    /// </summary>
    [AddComponentMenu("Ship/Thruster Controller")]
    public class ThrusterController : ShipComponent
    {
        /// <summary>
        /// Helper struct for sorting thrusters
        /// </summary>
        private struct SortedThruster : IComparable<SortedThruster>
        {
            /// <summary>
            /// SRF components are x and y force and z torque, in the ship's frame.
            /// </summary>
            public readonly Thruster Thruster;
            public readonly Vector3 SRF;
            public readonly Vector3 FSRF;

            /// <summary>
            /// Squared distance between unit directions, 0 (aligned) to 4 (opposite);
            /// float.MaxValue when the thruster cannot move either way.
            /// </summary>
            private readonly float _distToDesired;

            public SortedThruster(Thruster thruster, Vector3 srf, Vector3 fsrf, float distToDesired)
            {
                Thruster = thruster;
                SRF = srf;
                FSRF = fsrf;
                _distToDesired = distToDesired;
            }

            public int CompareTo(SortedThruster st)
            {
                return _distToDesired.CompareTo(st._distToDesired);
            }
        }

        // This is the maximum number of iterations of the solver. It can often finish in just one.
        public int SolverIterations = 3;

        // The factors applied to the desired SRFs for weighting.
        public Vector3 SRFFactors = new Vector3(1.0f, 1.0f, 1.0f);

        // A shared internal list of sorted thrusters to avoid allocating memory every solve.
        private static readonly List<SortedThruster> _sortedThrusters = new List<SortedThruster>(32);

        public Vector3 SetDesiredSRF(Vector3 desiredSRF)
        {
            Profiler.BeginSample("SetDesiredSRF");
            // Every thruster is reset to zero first, so each solve starts fresh and does not build
            // on last frame's levels.
            var thrusters = Ship.Parts.AllThrusters;

            // Zero all out for starts.
            foreach (var thruster in thrusters)
            {
                thruster.ActivationLevel = 0;
            }

            // If it's just all zero we're done.
            if (desiredSRF == Vector3.zero)
            {
                Profiler.EndSample();
                return Vector3.zero;
            }

            var originalSRF = desiredSRF;

            Vector3[] srfs = new Vector3[thrusters.Count], fsrfs = new Vector3[thrusters.Count], fsrfNormals = new Vector3[thrusters.Count];
            for (int i = 0; i < thrusters.Count; i++)
            {
                srfs[i] = thrusters[i].GetSRF();
                fsrfs[i] = FactorSRF(srfs[i], false);
                fsrfNormals[i] = fsrfs[i].normalized;
            }

            for (int iteration = 0; iteration < SolverIterations; iteration++)
            {
                // The first pass ignores torque so force is placed before the rotation is
                // corrected in later passes.
                var zeroTorque = (iteration == 0);

                var desiredFSRF = FactorSRF(desiredSRF, zeroTorque);
                var desiredFSRFNormal = desiredFSRF.normalized;

                // Sort by distance from min/max to our desired value, in the order we want them to apply power
                _sortedThrusters.Clear();
                for (int i = 0; i < thrusters.Count; i++)
                {
                    var thruster = thrusters[i];

                    var srf = srfs[i];
                    var fsrf = zeroTorque ? FactorSRF(srfs[i], true) : fsrfs[i];
                    var fsrfNormal = zeroTorque ? fsrf.normalized : fsrfNormals[i];

                    // Thrusters can be sorted by how closely their direction, pushed forward or
                    // eased back, matches what is still unmet.
                    float dist = float.MaxValue;
                    // If it can go faster then we can speed up by reducing fsrf error
                    if (thruster.ActivationLevel < thruster.MaxActivation)
                        dist = (fsrfNormal - desiredFSRFNormal).sqrMagnitude;
                    // If it can contribute to slowing down then we can investigate using it for slowing
                    if (thruster.ActivationLevel > thruster.MinActivation)
                        dist = Mathf.Min(dist, (-fsrfNormal - desiredFSRFNormal).sqrMagnitude);

                    _sortedThrusters.Add(new SortedThruster(thruster, srf, fsrf, dist));
                }
                _sortedThrusters.Sort();

                // Try to make each thruster cancel out what it can
                foreach (var t in _sortedThrusters)
                {
                    var oldActivationLevel = t.Thruster.ActivationLevel;
                    // We normalize before computing dot to prevent thrusters from being prematurely extinguished
                    // just because they dot with the SRF poorly
                    var inc = Vector3.Dot(desiredFSRF, t.FSRF) / t.FSRF.sqrMagnitude;

                    t.Thruster.ActivationLevel += inc;

                    // We may have increased outside the allowed activation for this thruster, so subtract off this
                    // thruster's current SRF
                    var deltaActivationLevel = (t.Thruster.ActivationLevel - oldActivationLevel);
                    desiredSRF -= deltaActivationLevel * t.SRF;
                    desiredFSRF -= deltaActivationLevel * t.FSRF;
                }
            }

            Profiler.EndSample();

            // Returns the part of the request that was met, not what remains unmet.
            return originalSRF - desiredSRF;
        }

        public Vector3 SetDesiredWRF(Vector3 desiredWRF)
        {
            // Rotates x and y by minus the ship's z angle; z passes through unchanged because the
            // turn axis is the same in both frames.
            var theta = -Ship.transform.eulerAngles.z * Mathf.Deg2Rad;
            var c = Mathf.Cos(theta);
            var s = Mathf.Sin(theta);
            var srf = new Vector3((desiredWRF.x * c) - (desiredWRF.y * s), (desiredWRF.x * s) + (desiredWRF.y * c), desiredWRF.z);

            var remainingSRF = SetDesiredSRF(srf);

            // Rotates back by the opposite angle so the result is in world terms again.
            c = Mathf.Cos(-theta);
            s = Mathf.Sin(-theta);
            return new Vector3((remainingSRF.x * c) - (remainingSRF.y * s), (remainingSRF.x * s) + (remainingSRF.y * c), remainingSRF.z);
        }

        public Vector3 SetDesiredSRA(Vector3 desiredSRA)
        {
            // F = m·a for x and y and torque = I·α about z, using only the z inertia because
            // motion stays in the plane.
            var srf = new Vector3(desiredSRA.x * Ship.rigidbody.mass, desiredSRA.y * Ship.rigidbody.mass, desiredSRA.z * Ship.rigidbody.inertiaTensor.z);
            var remainingSRF = SetDesiredSRF(srf);
            return new Vector3(remainingSRF.x / Ship.rigidbody.mass, remainingSRF.y / Ship.rigidbody.mass, remainingSRF.z / Ship.rigidbody.inertiaTensor.z);
        }

        public Vector3 SetDesiredWRA(Vector3 desiredWRA)
        {
            var srf = new Vector3(desiredWRA.x * Ship.rigidbody.mass, desiredWRA.y * Ship.rigidbody.mass, desiredWRA.z * Ship.rigidbody.inertiaTensor.z);
            var remainingSRF = SetDesiredWRF(srf);
            return new Vector3(remainingSRF.x / Ship.rigidbody.mass, remainingSRF.y / Ship.rigidbody.mass, remainingSRF.z / Ship.rigidbody.inertiaTensor.z);
        }

        public void SetDesiredSRV(Vector3 desiredSRV)
        {
            // Convert this to an acceleration at our current velocity.
            var srv = new Vector3(Ship.rigidbody.velocity.x, Ship.rigidbody.velocity.y, Ship.rigidbody.angularVelocity.z);

            // Convert from WRF to SRF
            var theta = -Ship.transform.eulerAngles.z * Mathf.Deg2Rad;
            var c = Mathf.Cos(theta);
            var s = Mathf.Sin(theta);
            var rotatedSRV = new Vector3((srv.x * c) - (srv.y * s), (srv.x * s) + (srv.y * c), srv.z);

            // The difference from current velocity is passed directly as one acceleration, sized
            // to close the whole gap in one time unit.
            var acc = desiredSRV - rotatedSRV;
            SetDesiredSRA(acc);
        }

        public void SetDesiredWRV(Vector3 desiredWRV)
        {
            // Convert this to an acceleration at our current velocity.
            var wrv = new Vector3(Ship.rigidbody.velocity.x, Ship.rigidbody.velocity.y, Ship.rigidbody.angularVelocity.z);
            var acc = desiredWRV - wrv;
            SetDesiredWRA(acc);
        }

        private Vector3 FactorSRF(Vector3 srf, bool zeroTorque)
        {
            return new Vector3(srf.x * SRFFactors.x,
                               srf.y * SRFFactors.y,
                               zeroTorque ? 0 : srf.z * SRFFactors.z);
        }
    }
}

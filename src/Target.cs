/*
 * Adds each target to a static list in OnEnable0 and removes it in OnDisable, so turrets can query
 * the list. Each target also gives turrets a reused info object that caches an aim point and a
 * squared distance. For bullet turrets the aim point leads the target by its velocity relative to
 * the turret and is refined by repeated approximation. Other turrets aim at the current position.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace ShipBuilder {
    [AddComponentMenu("Misc/Target")]
    public class Target : OrderedBehavior {
        /// <summary>
        /// Queryable list of all targets in a scene.
        /// </summary>
        public static ReadOnlyCollection<Target> AllTargets { get { return _allTargets.AsReadOnly(); } }
        private static readonly List<Target> _allTargets = new List<Target>();

        private TargetInfo _targetInfo;

        public void Awake0() {
            _targetInfo = new TargetInfo(this);
        }
        
        public void OnEnable0() {
            _allTargets.Add(this);
        }

        public override void OnDisable() {
            // Call the base version so that OnEnable won't be called again automatically
            base.OnDisable();
            _allTargets.Remove(this);
        }

        /// <summary>
        /// Always the same instance. Its cache ignores which turret is passed, so this Reset keeps
        /// a turret from getting values computed for another.
        /// </summary>
        public TurretBase.TargetInfo GetTargetInfo() {
            _targetInfo.Reset();
            return _targetInfo;
        }

        private class TargetInfo : TurretBase.TargetInfo {
            private readonly Target _target;
            
            private Vector3? _correctedPos;
            private float? _squareDistance;

            /// <summary>
            /// Unity's overloaded null check makes this false once the target object is destroyed.
            /// </summary>
            public override bool IsAlive { get { return _target != null; } }
            public override Vector3 Position { get { return _target.transform.position; } }

            public TargetInfo(Target target) { _target = target; }

            public override Vector3 GetCorrectedPos(TurretBase turret) {
                if (turret is BulletTurret) {
                    BulletTurret bullet = (BulletTurret)turret;
                    if (_correctedPos == null) {
                        // Precalculate target interception position
                        float distance = Vector3.Distance(_target.transform.position, turret.transform.position) - bullet.BulletSpawnDist;
                        // Calculate relative velocity
                        Vector3 relVelocity = _target.rigidbody.velocity - bullet.CurVelocity;
                        // First guess: flight time is the distance beyond the spawn point divided
                        // by bullet speed. For example, with 100 units, a spawn distance of 2 and
                        // a speed of 49, the flight takes 2 s, so a relative velocity of 5 units/s
                        // shifts the aim by 10 units.
                        _correctedPos = _target.transform.position + relVelocity * (distance / bullet.InitialBulletVelocity);
                        // Recursively approximate correct value
                        for (int i = 0; i < 2; i++) {
                            // Each pass measures to the latest aim point, which updates the flight
                            // time and moves the estimate toward the true intercept.
                            distance = Vector3.Distance(_correctedPos.Value, turret.transform.position) - bullet.BulletSpawnDist;
                            _correctedPos = _target.transform.position + relVelocity * (distance / bullet.InitialBulletVelocity);
                        }
                    }
                    return _correctedPos.Value;
                } else {
                    return _target.transform.position;
                }
            }

            /// <summary>
            /// Measured to the corrected aim point, so for bullet turrets this is the distance to
            /// where the shot must go.
            /// </summary>
            public override float GetSquareDistance(TurretBase turret) {
                if (_squareDistance == null)
                    _squareDistance = (GetCorrectedPos(turret) - turret.transform.position).sqrMagnitude;
                return _squareDistance.Value;
            }

            public override void Reset() {
                _correctedPos = null;
                _squareDistance = null;
            }
        }
    }
}

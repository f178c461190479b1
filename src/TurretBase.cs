using System;
using System.Collections.Generic;
using Halfling.Geometry.Dim2;
using UnityEngine;
using Random = UnityEngine.Random;

namespace ShipBuilder
{
    [RequireComponent(typeof(NetworkView))]
    public abstract class TurretBase : ShipPartComponent
    {
        #region Target Info
        /// <summary>
        /// Represents a potential target. This target may or may not be alive. The target
        /// should also be reset at the beginning of every frame.
        /// </summary>
        public abstract class TargetInfo
        {
            /// <summary>
            /// Gets a bool that is true if this target is still alive, false otherwise.
            /// </summary>
            public abstract bool IsAlive { get; }

            /// <summary>
            /// The actual position of this target. May take some time to compute,
            /// <see cref="GetCorrectedPos"/> should normally be sufficient.
            /// </summary>
            public abstract Vector3 Position { get; }

            /// <summary>
            /// Resets the state of this target information to prepare it for the next frame.
            /// </summary>
            public abstract void Reset();

            /// <summary>
            /// Gets the position of this target, corrected for the velocity of the turret and
            /// the velocity of the projectile it fires. Expected to be called often.
            /// </summary>
            public abstract Vector3 GetCorrectedPos(TurretBase turret);

            /// <summary>
            /// Gets the square of the distance to this target from the specified turret. Expected
            /// to be called often.
            /// </summary>
            public abstract float GetSquareDistance(TurretBase turret);
        }
        #endregion

        public AmmoConsumer AmmoConsumer;
        public Material TargetLine;

        #region Tunables
        public float RotationArc = 360;
        public float RotationSpeed = 360;
        public float FireAngleThreshold = 1;
        public float ReloadTime = 1;
	    public int AmmoUsedPerShot = 1;
        public float TargetSearchInterval = 1;
        public int MaxSearchesPerFrame = 10;
	    #endregion

        [NonSerialized]
        public TurretBase.TargetInfo ManualTarget;

        private float _range, _sqrRange;
        private float _naturalRotation;
        private float _reloadTimeRemaining;
        private float _lastTargetSearchTime = -1000f;
	    private TargetInfo _curTarget;

        private static readonly List<TargetInfo> _tempTargetList = new List<TargetInfo>();
        private static readonly HashSet<ShipPart> _tempPartSet = new HashSet<ShipPart>();

	    protected abstract float GetRange();
        protected abstract Vector3 GetSpawnLoc();
        protected abstract Vector3 GetSpawnDirection();
        protected abstract void FireWeapon();

        // Made virtual in case the child class needs to override the Awake()/Update() method.
        public virtual void Awake0()
        {
            _range = GetRange();
            // The squared range lets the distance check skip a square root; a range of 10 gives
            // 100.
            _sqrRange = _range*_range;
            // The starting local z angle is the centre of the firing arc and the resting direction
            // when there is no target.
            _naturalRotation = transform.localEulerAngles.z;
        }
        public virtual void Update0()
        {
            // Only the owning instance aims and fires; other instances receive rotation and ammo
            // through OnSerializeNetworkView.
            if(!ShipPart.CanOperate || !networkView.isMine) return;

	        bool isTargetAvailable;

            if(GameLogic.Current != null && GameLogic.Current.AutoFire)
            {
                // Autofire mode.
                isTargetAvailable = true;
            }
            else if (RotationArc > 0)
            {
                // If we have a turret with a limited rotation arc, we need to actually find valid
                // targets in our arc. This isn't expected to happen often, since rotating turrets
                // are relatively rare.
                _curTarget = FindBestTarget();

                var localRot = transform.localEulerAngles;
                var desiredRot = FindDesiredRotation(_curTarget);
                // Turning is limited to RotationSpeed degrees per second; MoveTowardsAngle takes
                // the shorter way around.
                localRot.z = Mathf.MoveTowardsAngle(localRot.z, desiredRot, RotationSpeed * Time.deltaTime);
                transform.localEulerAngles = localRot;

                // Fires only when the turret is within FireAngleThreshold degrees of the desired
                // angle, so it cannot fire while still turning toward the target.
                isTargetAvailable = _curTarget != null &&
                    Mathf.Abs(Mathf.DeltaAngle(desiredRot, localRot.z)) <= FireAngleThreshold;
            }
            else
            {
                // If this turret cannot turn, we only have to raycast along the turret's facing direction
                // to find targets. This is significantly faster than the above behaviour, and is
                // expected to be more common.
                RaycastHit hit;
                int enemyMask = Layers.GetEnemyMask(Ship.Allegiance) | Layers.AsteroidsMask;
	            if(Physics.Raycast(GetSpawnLoc(), GetSpawnDirection(), out hit, _range, enemyMask))
	            {
                    // If we hit an enemy, we have to make sure that we don't hit a friendly
                    // ship first, otherwise we would fire through friendlies.
	                RaycastHit friendlyCheck;
                    int allegianceMask = Layers.GetAllegianceMask(Ship.Allegiance);
	                // A second ray on the own allegiance layer; firing is allowed only if the
	                // enemy is hit before any friendly object.
	                if(Physics.Raycast(GetSpawnLoc(), GetSpawnDirection(), out friendlyCheck, _range, allegianceMask))
	                {
	                    isTargetAvailable = hit.distance < friendlyCheck.distance;
	                }
	                else
	                {
	                    isTargetAvailable = true;
	                }
	            }
	            else
	            {
	                isTargetAvailable = false;
	            }
	        }

	        // While firing is blocked, the reload timer counts down and is clamped at zero so it
	        // never goes negative.
	        if(_reloadTimeRemaining <= 0 &&
                AmmoUsedPerShot <= AmmoConsumer.CurAmmo &&
                isTargetAvailable)
	        {
	            FireWeapon();
                // On a shot the timer restarts at ReloadTime, so the interval between shots is at
                // least ReloadTime.
                _reloadTimeRemaining = ReloadTime;
                AmmoConsumer.CurAmmo -= AmmoUsedPerShot;
                if(GameLogic.Current != null) GameLogic.Current.ShotsFired++;
            }
            else
	        {
	            _reloadTimeRemaining -= Time.deltaTime;
                _reloadTimeRemaining = Mathf.Max(0, _reloadTimeRemaining);
	        }
        }

        /// <summary>
        /// Both sides must serialize the same values in the same order: rotation, then ammo.
        /// </summary>
        public virtual void OnSerializeNetworkView(BitStream stream)
        {
            var rot = new Quaternion();
	        int ammo = 0;
	        if(stream.isWriting)
	        {
	            rot = transform.rotation;
                ammo = AmmoConsumer.CurAmmo;
	        }
            stream.Serialize(ref rot);
            stream.Serialize(ref ammo);
	        if(stream.isReading)
	        {
	            transform.rotation = rot;
                AmmoConsumer.CurAmmo = ammo;
	        }
        }

        #region Rendering
        public override void DrawSelectionOverlay()
        {
            DrawTargetLine(1f);
        }

        public void DrawTargetLine(float alpha)
        {
            if (ManualTarget != null && ManualTarget.IsAlive)
            {
                GL.PushMatrix();
                GL.LoadProjectionMatrix(Camera.current.projectionMatrix);
                GL.modelview = Camera.current.worldToCameraMatrix;

                Color oldCol = TargetLine.color;
                // Alpha is multiplied into the shared material color and put back after drawing,
                // so other users of TargetLine keep their color.
                if (alpha != 1f)
                {
                    Color c = TargetLine.color;
                    c.a *= alpha;
                    TargetLine.color = c;
                }
                TargetLine.SetPass(0);

                GL.Begin(GL.LINES);
                GL.Vertex(ShipPart.transform.position);
                GL.Vertex(ManualTarget.Position);
                GL.End();
                
                if (alpha != 1f) TargetLine.color = oldCol;
                
                GL.PopMatrix();
            }
        }
        #endregion

        #region Target Selection
        public bool IsValidTarget(TargetInfo target)
        {
            // Cheaper checks run first; the linecast for blocking parts runs only if range and arc
            // pass.
            return target != null && target.IsAlive && target.GetSquareDistance(this) < _sqrRange &&
                IsTargetInArc(target.GetCorrectedPos(this)) && !IsPathToTargetBlocked(target);
        }

        private float FindDesiredRotation(TargetInfo target)
        {
            if (target != null)
            {
                Vector2 targetDir = transform.parent.InverseTransformPoint(target.GetCorrectedPos(this));
                return Mathf.Atan2(targetDir.y, targetDir.x) * Mathf.Rad2Deg;
            }
            else
            {
                return _naturalRotation;
            }
        }
        private TargetInfo FindBestTarget()
        {
            if (ManualTarget != null)
            {
                // Targets are expected to be reset each frame before their positions or distances
                // are read again.
                ManualTarget.Reset();
                if (IsValidTarget(ManualTarget)) return ManualTarget;
            }

            // The current target is kept while it stays valid, so the turret does not switch
            // targets every search.
            if (_curTarget != null)
            {
                _curTarget.Reset();
                if (IsValidTarget(_curTarget)) return _curTarget;
            }

            // Between searches, with no valid manual or current target, this returns null and the
            // turret turns back to its natural rotation.
            if (Time.time - _lastTargetSearchTime < TargetSearchInterval) return null;
            // Backdating by a random part of the interval staggers searches so turrets do not all
            // search on the same frame; the next search comes after between zero and one full
            // interval.
            _lastTargetSearchTime = Time.time - Random.Range(0f, TargetSearchInterval);
            TargetInfo closest = null;

            GetAvailableTargets(_tempTargetList);
            // Samples random candidates, at most MaxSearchesPerFrame of them, and takes the first
            // valid one rather than the nearest, which bounds the cost per frame.
            for (int i = 0; i < MaxSearchesPerFrame && _tempTargetList.Count > 0; i++)
            {
                int index = Random.Range(0, _tempTargetList.Count);
                TargetInfo target = _tempTargetList[index];
                if (IsValidTarget(target))
                {
                    closest = target;
                    break;
                }
                else
                {
                    // Swap-remove drops a rejected candidate in constant time; order does not
                    // matter because picks are random.
                    _tempTargetList[index] = _tempTargetList[_tempTargetList.Count - 1];
                    _tempTargetList.RemoveAt(_tempTargetList.Count - 1);
                }
            }
            // The list is static and shared by all turrets, so it must be emptied before
            // returning.
            _tempTargetList.Clear();

            return closest;
        }

        private void GetAvailableTargets(List<TargetInfo> targets)
        {
            int enemyMask = Layers.GetEnemyMask(Ship.Allegiance) | Layers.AsteroidsMask;
            Collider[] colliders = Physics.OverlapSphere(transform.position, _range, enemyMask);
            foreach (Collider collider in colliders)
            {
                var trg = collider.GetComponent<Target>();
                if (trg != null) targets.Add(trg.GetTargetInfo());

                var combColl = collider.GetComponent<CombinedPartCollider>();
                if (combColl != null)
                {
                    foreach (ColRow cr in combColl.ColRowGrid())
                    {
                        ShipPart part = combColl.Ship.Parts.GetPartAt(cr);
                        if (part != null && !_tempPartSet.Contains(part))
                        {
                            _tempPartSet.Add(part);
                            targets.Add(part.GetTargetInfo());
                        }
                    }
                    // The set only removes duplicate parts within one combined collider and is
                    // static, so it is cleared after each collider.
                    _tempPartSet.Clear();
                }
            }
        }

        private bool IsTargetInArc(Vector2 correctedTargetPos)
        {
            Vector2 localTargetDir = transform.parent.InverseTransformPoint(correctedTargetPos);
            float localTargetRot = Mathf.Atan2(localTargetDir.y, localTargetDir.x) * Mathf.Rad2Deg;
            // The arc is centred on the natural rotation: a RotationArc of 90 allows targets
            // within 45 degrees either side.
            return Mathf.Abs(Mathf.DeltaAngle(_naturalRotation, localTargetRot)) <= RotationArc / 2;
        }

        private bool IsPathToTargetBlocked(TargetInfo target)
        {
            // Looks for any part in the allegiance layer of this turret's ship that are in the
            // way of this turret and the target.
            return Physics.Linecast(GetSpawnLoc(), target.GetCorrectedPos(this), Layers.GetAllegianceMask(Ship.Allegiance));
        }
        #endregion
    }
}

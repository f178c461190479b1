/*
 * Fires physical bullets from BulletSpawn. Each bullet's velocity is a muzzle speed along the
 * spawn's facing plus the ship's velocity at that point. The firing peer computes position,
 * rotation and velocity once and sends them by RPC, so every peer spawns the bullet with the same
 * values. CurVelocity is refreshed every Update0.
 */
using UnityEngine;

namespace ShipBuilder
{
    [AddComponentMenu("Ship/Parts/Bullet Turret")]
    public class BulletTurret : TurretBase
    {
        public Bullet BulletPrefab;
        public Transform BulletSpawn;
        public float InitialBulletVelocity = 10;
        public float InitialBulletSpin = 10;

        [System.NonSerialized]
        public Vector3 CurVelocity;
        [System.NonSerialized]
        public float BulletSpawnDist;

        public override void Awake0()
        {
            base.Awake0();
            // Measured once at wake-up, so it assumes BulletSpawn keeps a fixed offset from the
            // turret afterwards.
            BulletSpawnDist = Vector3.Distance(transform.position, BulletSpawn.position);
        }

        public override void Update0()
        {
            // The targets' lead takes off this velocity, which the bullets inherit from the ship.
            CurVelocity = Ship.rigidbody != null ? Ship.rigidbody.GetPointVelocity(BulletSpawn.position) : Vector3.zero;
            // CurVelocity is assigned before base.Update0 runs, so any use of it there sees this
            // frame's value.
            base.Update0();
        }

        protected override float GetRange()
        {
            return BulletPrefab.Range;
        }

        protected override Vector3 GetSpawnLoc()
        {
            return BulletSpawn.position;
        }

        protected override Vector3 GetSpawnDirection()
        {
            // There is no 90 degree offset here, so bullets leave along BulletSpawn's local right
            // axis. For example, a z rotation of 90 gives (0, 1).
            float r = BulletSpawn.eulerAngles.z * Mathf.Deg2Rad;
            return new Vector3(Mathf.Cos(r), Mathf.Sin(r));
        }

        protected override void FireWeapon()
        {
            float r = BulletSpawn.eulerAngles.z * Mathf.Deg2Rad;
            var initVelocity = InitialBulletVelocity * new Vector2(Mathf.Cos(r), Mathf.Sin(r));
            // Casting to Vector2 drops the ship velocity's z part. For example, a speed of 10 at
            // rotation 0 plus a point velocity of (2, 3) gives (12, 3, 0).
            var shipVelocity = Ship.rigidbody != null ?
                                (Vector2)Ship.rigidbody.GetPointVelocity(BulletSpawn.position) :
                                Vector2.zero;
            Vector3 totalVelocity = initVelocity + shipVelocity;
            networkView.RPC("FireBulletRPC", RPCMode.All,
                BulletSpawn.position,
                BulletSpawn.rotation,
                totalVelocity
            );
        }

        [RPC]
        private void FireBulletRPC(Vector3 spawnPos, Quaternion spawnRot, Vector3 velocity)
        {
            // The spawn depth is replaced with the prefab's own z, so bullets stay on the prefab's
            // plane whatever the turret's depth.
            spawnPos.z = BulletPrefab.transform.position.z;
            var bullet = (Bullet)Bullet.Instantiate(BulletPrefab, spawnPos, spawnRot);
            bullet.SourceShip = Ship;
            bullet.rigidbody.velocity = velocity;
            bullet.rigidbody.angularVelocity = new Vector3(0, 0, InitialBulletSpin);
            // The same velocity and spin are also stored on the bullet as its constant values,
            // alongside the rigidbody's starting motion.
            bullet.ConstantVelocity = velocity;
            bullet.ConstantSpin = InitialBulletSpin;
        }
    }
}

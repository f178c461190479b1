/*
 * Fires a beam that stays attached to the turret. FireWeapon broadcasts an RPC to every peer, and
 * each peer either re-energizes the beam it already holds or spawns one parented to BeamParent.
 * Range comes from the beam prefab, and aim comes from BeamParent's rotation.
 */
using UnityEngine;

namespace ShipBuilder
{
    [AddComponentMenu("Ship/Parts/Beam Turret")]
    public class BeamTurret : TurretBase
    {
        public Beam BeamPrefab;
        public Transform BeamParent;

        private Beam _curBeam;

        protected override float GetRange()
        {
            return BeamPrefab.Range;
        }

        protected override Vector3 GetSpawnLoc()
        {
            return BeamParent.position;
        }

        protected override Vector3 GetSpawnDirection()
        {
            // The extra 90 degrees points the beam along BeamParent's local up axis. For example,
            // a z rotation of 0 gives (0, 1).
            var r = (BeamParent.eulerAngles.z + 90) * Mathf.Deg2Rad;
            return new Vector3(Mathf.Cos(r), Mathf.Sin(r));
        }

        protected override void FireWeapon()
        {
            networkView.RPC("FireBeamRPC", RPCMode.All);
        }

        [RPC]
        private void FireBeamRPC()
        {
            // Unity's overloaded null check also treats a destroyed beam as null, so a new beam is
            // spawned after the old one is gone.
            if (_curBeam != null)
            {
                _curBeam.ReEnergize();
            }
            else
            {
                _curBeam = (Beam)Beam.Instantiate(BeamPrefab);
                // Zeroing the local position and rotation after parenting makes the beam follow
                // BeamParent exactly.
                _curBeam.transform.parent = BeamParent;
                _curBeam.transform.localPosition = Vector3.zero;
                _curBeam.transform.localRotation = Quaternion.identity;
                _curBeam.SourceShip = Ship;
            }
        }
    }
}

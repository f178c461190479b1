using UnityEngine;

namespace ShipBuilder
{
    [AddComponentMenu("Misc/Network Rigidbody")]
    [RequireComponent(typeof(NetworkView))]
    public class NetworkRigidbody : OrderedBehavior
    {
        /// <summary>
        /// Contains the state of a position and a rotation.
        /// </summary>
        private struct State
        {
            public double Timestamp;
            public Vector3 PosInWorld;
            public Vector3 PosOnShip;
            public Vector3 Velocity;
            public Quaternion Rot;
            public Vector3 AngularVelocity;
        }

        // We play the state this far back in time to make interpolation/extrapolation easier.
        public double InterpolationBackTime = 0.1;

        // We do not want to extrapolate for more than half a second.
        public double ExtrapolationLimit = 0.5;

        /// <summary>
        /// A child transform used to work out where the ship-local centre of mass lands under a
        /// given rotation without moving the body.
        /// </summary>
        private Transform _transformHelper;

        private readonly State[] _bufferedStates = new State[20];
        private int _bufferedStateCount;

        public void OnEnable0()
        {
            // A fresh helper is created on every enable, and OnDisable destroys it.
            _transformHelper = new GameObject("NetworkRigidbody Transform Helper").transform;
            _transformHelper.parent = transform;
            _transformHelper.localPosition = Vector3.zero;
            _transformHelper.localRotation = Quaternion.identity;
            // With unit local scale the helper takes on the body's own scale, which matches the
            // local space that centerOfMass is given in.
            _transformHelper.localScale = Vector3.one;
        }

        public override void OnDisable()
        {
            base.OnDisable();

            if (_transformHelper != null)
                Destroy(_transformHelper.gameObject);
        }

        public void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info)
        {
            Vector3 posInWorld, posOnShip;
            Quaternion rot;
            Vector3 velocity, angularVelocity;

            // Always send transform (depending on reliability of the network view)
            if (stream.isWriting)
            {
                if (rigidbody == null)
                    return;

                // Both the world and local centres of mass are sent, so the receiver can place the
                // body by its centre of mass rather than by its transform origin.
                posInWorld = rigidbody.worldCenterOfMass;
                posOnShip = rigidbody.centerOfMass;
                rot = transform.rotation;
                velocity = rigidbody.velocity;
                angularVelocity = rigidbody.angularVelocity;

                // This order must match the reading branch exactly.
                stream.Serialize(ref posInWorld);
                stream.Serialize(ref posOnShip);
                stream.Serialize(ref velocity);
                stream.Serialize(ref rot);
                stream.Serialize(ref angularVelocity);
            }

            // Receive latest state information
            else
            {
                posInWorld = Vector3.zero;
                posOnShip = Vector3.zero;
                velocity = Vector3.zero;
                rot = Quaternion.identity;
                angularVelocity = Vector3.zero;

                stream.Serialize(ref posInWorld);
                stream.Serialize(ref posOnShip);
                stream.Serialize(ref velocity);
                stream.Serialize(ref rot);
                stream.Serialize(ref angularVelocity);

                // Shift the buffer sideways, deleting state 20
                for (var i = _bufferedStates.Length - 1; i >= 1; i--)
                {
                    _bufferedStates[i] = _bufferedStates[i - 1];
                }

                // Record current state in slot 0
                State state;
                state.Timestamp = info.timestamp;
                state.PosInWorld = posInWorld;
                state.Velocity = velocity;
                state.PosOnShip = posOnShip;
                state.Rot = rot;
                state.AngularVelocity = angularVelocity;
                _bufferedStates[0] = state;

                // Update used slot count, however never exceed the buffer size
                // Slots aren't actually freed so this just makes sure the buffer is
                // filled up and that uninitalized slots aren't used.
                _bufferedStateCount = Mathf.Min(_bufferedStateCount + 1, _bufferedStates.Length);

                // Check if states are in order
                for (var i = 0; i < _bufferedStateCount - 1; i++)
                {
                    // Out-of-order states are only logged, never reordered.
                    if (_bufferedStates[i].Timestamp < _bufferedStates[i + 1].Timestamp)
                        Debug.Log("State inconsistent");
                }
            }
        }

        // We have a window of interpolationBackTime where we basically play 
        // By having interpolationBackTime the average ping, you will usually use interpolation.
        // And only if no more data arrives we will use extrapolation
        public void FixedUpdate0()
        {
            // Sender and owner can always manipulate their own transform without lag

            if (networkView.isMine || rigidbody == null)
                return;

            // Runs in the physics step, so MovePosition and MoveRotation apply through the
            // rigidbody.
            double currentTime = Network.time;
            double interpolationTime = currentTime - InterpolationBackTime;

            // Interpolate if the newest entry is newer than the point in time that we want to play,
            // otherwise extrapolate.
            if (_bufferedStates[0].Timestamp > interpolationTime)
                UpdateByInterpolation(interpolationTime);

            else
                UpdateByExtrapolation(interpolationTime);
        }

        private void UpdateByInterpolation(double interpolationTime)
        {
            for (int i = 0; i < _bufferedStateCount; i++)
            {
                // Find the state which matches the interpolation time (time-0.1) 
                // or use last state and directly set position
                if (_bufferedStates[i].Timestamp <= interpolationTime || i == (_bufferedStateCount - 1))
                {
                    // At i = 0 both refer to slot 0, so the length is 0 and t stays 0.
                    State latest = _bufferedStates[Mathf.Max(i - 1, 0)];
                    State oldest = _bufferedStates[i];

                    // Use the time between the two slots to determine if interpolation is necessary
                    double length = latest.Timestamp - oldest.Timestamp;
                    float t = 0.0F;

                    if (length > 0.0001)
                    {
                        t = (float)((interpolationTime - oldest.Timestamp) / length);
                    }

                    // Slerp and Lerp clamp t to 0..1, so when every buffered state is newer than
                    // interpolationTime the oldest state is used.
                    Quaternion rot = Quaternion.Slerp(oldest.Rot, latest.Rot, t);
                    rigidbody.MoveRotation(rot);

                    // Rotation happens around the rigidbody's position on the ship, therefore the position
                    // must be adjusted after rotation.
                    _transformHelper.position = transform.position;
                    _transformHelper.rotation = rot;

                    Vector3 posOnShip = Vector3.Lerp(oldest.PosOnShip, latest.PosOnShip, t);
                    Vector3 actPosInWorld = _transformHelper.TransformPoint(posOnShip);

                    Vector3 posInWorld = Vector3.Lerp(oldest.PosInWorld, latest.PosInWorld, t);
                    // The offset between the received centre of mass and where the rotation alone
                    // would put it.
                    Vector3 corPosInWorld = (posInWorld - actPosInWorld);

                    rigidbody.MovePosition(transform.position + corPosInWorld);

                    if (rigidbody != null)
                    {
                        // Velocities are copied as well, so physics keeps moving the body the same
                        // way between updates.
                        rigidbody.velocity = Vector3.Lerp(oldest.Velocity, latest.Velocity, t);
                        rigidbody.angularVelocity = Vector3.Lerp(oldest.AngularVelocity, latest.AngularVelocity, t);
                    }

                    return;
                }
            }
        }

        private void UpdateByExtrapolation(double interpolationTime)
        {
            // No interpolation is possible
            State latest = _bufferedStates[0];

            // don't extrapolate for more than 500 ms, you would need to do that carefully
            float extrapolationLength = (float)(interpolationTime - latest.Timestamp);
            // Beyond the limit nothing is set, and physics continues from the body's current
            // velocities.
            if (extrapolationLength < ExtrapolationLimit)
            {
                // AngleAxis takes degrees. Example: 0.2 s at 2 rad/s is 0.4 rad, about 22.9°.
                float angle = extrapolationLength * latest.AngularVelocity.magnitude * Mathf.Rad2Deg; // radians to degrees
                Quaternion offsetRot = Quaternion.AngleAxis(angle, latest.AngularVelocity);
                // The offset multiplies on the left, so the spin is applied about the world-space
                // angular velocity axis. A zero angular velocity gives a zero angle and no change.
                Quaternion rot = offsetRot * latest.Rot;

                rigidbody.MoveRotation(rot);

                // Rotation happens around the rigidbody's position on the ship, therefore the position
                // must be adjusted after rotation.
                _transformHelper.position = transform.position;
                _transformHelper.rotation = rot;

                Vector3 actPosInWorld = _transformHelper.TransformPoint(latest.PosOnShip);
                // Straight-line projection. Example: (0,0,0) moving at (5,0,0) for 0.2 s gives
                // (1,0,0).
                Vector3 posInWorld = latest.PosInWorld + latest.Velocity * extrapolationLength;
                Vector3 corPosInWorld = (posInWorld - actPosInWorld);

                rigidbody.MovePosition(transform.position + corPosInWorld);

                if (rigidbody != null)
                {
                    rigidbody.velocity = latest.Velocity;
                    rigidbody.angularVelocity = latest.AngularVelocity;
                }
            }
        }
    }
}

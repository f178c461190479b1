using UnityEngine;

namespace ShipBuilder
{
    [AddComponentMenu("Misc/Network Transform")]
    public class NetworkTransform : OrderedBehavior
    {
        /// <summary>
        /// Contains the state of a position and a rotation.
        /// </summary>
        private struct State
        {
            public double Timestamp;
            public Vector3 Pos;
            public Quaternion Rot;
        }

        // We play the state this far back in time to make interpolation/extrapolation easier.
        public double InterpolationBackTime = 0.1;

        // We do not want to extrapolate for more than half a second.
        public double ExtrapolationLimit = 0.5;

        /// <summary>
        /// Newest state is kept in slot 0 and older ones in higher slots; at most 20 are kept.
        /// </summary>
        private readonly State[] _bufferedStates = new State[20];
        private int _bufferedStateCount;

        /// <summary>
        /// The reading branch must serialize the same fields in the same order as the writing
        /// branch.
        /// </summary>
        public void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info)
        {
            Vector3 position;
            Quaternion rotation;

            // Always send transform (depending on reliability of the network view)
            if (stream.isWriting)
            {
                position = transform.localPosition;
                rotation = transform.localRotation;
                stream.Serialize(ref position);
                stream.Serialize(ref rotation);
            }
                // Receive latest state information
            else
            {
                // These values only seed the ref arguments; Serialize overwrites them with the
                // received data.
                position = Vector3.zero;
                rotation = Quaternion.identity;
                stream.Serialize(ref position);
                stream.Serialize(ref rotation);

                // Shift the buffer sideways, deleting state 20
                for (var i = _bufferedStates.Length - 1; i >= 1; i--)
                {
                    _bufferedStates[i] = _bufferedStates[i - 1];
                }

                // Record current state in slot 0
                State state;
                state.Timestamp = info.timestamp;
                state.Pos = position;
                state.Rot = rotation;
                _bufferedStates[0] = state;

                // Update used slot count, however never exceed the buffer size
                // Slots aren't actually freed so this just makes sure the buffer is
                // filled up and that uninitalized slots aren't used.
                _bufferedStateCount = Mathf.Min(_bufferedStateCount + 1, _bufferedStates.Length);

                // Check if states are in order
                for (var i = 0; i < _bufferedStateCount - 1; i++)
                {
                    // Out-of-order states are only logged; they stay in the buffer in arrival
                    // order.
                    if (_bufferedStates[i].Timestamp < _bufferedStates[i + 1].Timestamp)
                        Debug.Log("State inconsistent");
                }
            }
        }

        // We have a window of interpolationBackTime where we basically play 
        // By having interpolationBackTime the average ping, you will usually use interpolation.
        // And only if no more data arrives we will use extrapolation
        public void Update0()
        {
            // Sender and owner can always manipulate their own transform without lag

            if (networkView.isMine)
                return;

            // Example: at Network.time 10.0 with InterpolationBackTime 0.1, the state shown is the
            // one at 9.9.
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
                    // The state one slot newer than slot i; at i = 0 both refer to slot 0, the
                    // length is 0 and t stays 0.
                    State latest = _bufferedStates[Mathf.Max(i - 1, 0)];
                    State oldest = _bufferedStates[i];

                    // Use the time between the two slots to determine if interpolation is necessary
                    double length = latest.Timestamp - oldest.Timestamp;
                    float t = 0.0F;

                    // Avoids dividing by a near-zero gap when two states share almost the same
                    // timestamp.
                    if (length > 0.0001)
                    {
                        // Example: oldest 9.85, latest 9.95, interpolationTime 9.9 gives t = 0.5.
                        // Lerp and Slerp clamp t to 0..1, so when every buffered state is newer
                        // than interpolationTime the oldest one is shown.
                        t = (float)((interpolationTime - oldest.Timestamp) / length);
                    }

                    //if t=0 => lhs is used directly
                    transform.localPosition = Vector3.Lerp(oldest.Pos, latest.Pos, t);
                    transform.localRotation = Quaternion.Slerp(oldest.Rot, latest.Rot, t);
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
            // Within the limit the latest pose is held without being projected forward; past the
            // limit the transform is left unchanged.
            if (extrapolationLength < ExtrapolationLimit)
            {
                transform.localPosition = latest.Pos;
                transform.localRotation = latest.Rot;
            }
        }
    }
}

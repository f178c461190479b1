/*
 * Keeps a static registry of every enabled RigidbodyRef and exposes their rigidbodies as one
 * lazily enumerated sequence.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ShipBuilder {
    /// <summary>
    /// Class that holds only a reference to a rigidbody - nothing more.
    /// </summary>
    [AddComponentMenu("Misc/Rigidbody Reference")]
    public class RigidbodyRef : MonoBehaviour {
        private static readonly List<RigidbodyRef> _allRigidbodyRefs = new List<RigidbodyRef>();
        public static IEnumerable<Rigidbody> AllRigidbodies {
            get {
                foreach (RigidbodyRef rigidbodyRef in _allRigidbodyRefs) {
                    // Refs whose game object has no rigidbody are skipped, so the sequence never
                    // yields null.
                    if (rigidbodyRef.rigidbody != null) {
                        yield return rigidbodyRef.rigidbody;
                    }
                }
            }
        }

        /// <summary>
        /// Membership follows the enable state, so a disabled ref drops out of AllRigidbodies until
        /// it is enabled again.
        /// </summary>
        public void OnEnable() {
            _allRigidbodyRefs.Add(this);
        }

        public void OnDisable() {
            _allRigidbodyRefs.Remove(this);
        }

    }
}

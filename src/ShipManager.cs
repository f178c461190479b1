/*
 * Runs one ship. It registers the ship in a static list, sends damaging collisions to the part at
 * the contact cell, and saves and loads parts and crew as tree data. It also converts between grid
 * cells and ship, world and screen points. Rigidbody rebuilds and splits of disconnected parts are
 * requested through flags and carried out by HandleShipChanges in FixedUpdate0 and LateUpdate0. On
 * the owning peer, a split allocates network view IDs and sends them to the other peers before the
 * split RPC, and those peers then dequeue the IDs in the same order.
 */
using Halfling.Geometry.Dim2;
using Halfling.Serialization;
using Halfling.TreeData;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace ShipBuilder
{
    [AddComponentMenu("Ship/Ship Manager")]
    [RequireComponent(typeof(NetworkView))]
    public class ShipManager : ShipComponent
    {
        #region Public Fields
        [NonSerialized]
        public PartManager Parts;
        [NonSerialized]
        public ColliderManager Colliders;
        [NonSerialized]
        public PeopleManager People;
        [NonSerialized]
        public JobManager Jobs;
        [NonSerialized]
        public Bridge Bridge;
        [NonSerialized]
        public PlayerInput PlayerInput;
        [NonSerialized]
        public PathManager PathManager;
        [NonSerialized]
        public string Filepath;
        [NonSerialized]
        public int Allegiance;
        public float RigidbodyDrag = 0.05f;
        public float RigidbodyAngularDrag = 0.05f;
        #endregion // Public Fields

        #region Private/Protected Fields
        /// <summary>
        /// This list is shared by all ships. OnEnable0 adds each ship and OnDisable removes it.
        /// </summary>
        private static readonly List<ShipManager> _allShips = new List<ShipManager>();
        public static ReadOnlyCollection<ShipManager> AllShips
        {
            get
            {
                // The read-only wrapper is a view over the live list, so it reflects later
                // additions and removals.
                return _allShips.AsReadOnly();
            }
        }
        /// <summary>
        /// These flags are set by the Signal methods and cleared only once HandleShipChanges has
        /// done the work.
        /// </summary>
        private bool _resetRigidbody;
        private bool _splitNonContiguous;
        /// <summary>
        /// Velocities are saved when the rigidbody is destroyed and restored when a new one is
        /// added. A split also seeds them on a new ship so it keeps the original motion.
        /// </summary>
        private Vector3 _oldVelocity = Vector3.zero;
        private Vector3 _oldAngVelocity = Vector3.zero;
        /// <summary>
        /// This queue holds IDs the owner sent through EnqueueNvidRPC. On non-owning peers,
        /// GetNewNvid consumes them in arrival order.
        /// </summary>
        private readonly Queue<NetworkViewID> _nvidQueue = new Queue<NetworkViewID>();
        #endregion // Private/Protected Fields

        #region Properties
        /// <summary>
        /// A ship with zero parts counts as not existing.
        /// </summary>
        public bool Exists { get { return Parts.Count > 0; } }
        public bool IsLocalEnemy
        {
            get
            {
                return Allegiance != GameLogic.Current.LocalAllegiance;
            }
        }
        /// <summary>
        /// During SplitNonContiguousParts this is held true on both ships while parts, people and
        /// jobs move between them. Only this class can change it.
        /// </summary>
        private bool _suppressAutoJobStartStop;
        public bool SuppressAutoJobStartStop
        {
            get { return _suppressAutoJobStartStop; }
            private set { _suppressAutoJobStartStop = value; }
        }
        #endregion // Properties

        #region Methods
        #region Unity Messages
        public void OnEnable0()
        {
            _allShips.Add(this);
            // GetComponentsInChildren also returns this object's own ShipManager, so the ship's
            // Ship field points to itself as well.
            foreach (ShipComponent child in GetComponentsInChildren<ShipComponent>())
                child.Ship = this;
        }

        public override void OnDisable()
        {
            base.OnDisable();
            _allShips.Remove(this);
        }

        public void FixedUpdate0()
        {
            HandleShipChanges();
        }

        public void Update0()
        {
            // Jobs are updated before people each frame.
            Jobs.UpdateJobs();
            People.UpdatePeople();
        }

        public void LateUpdate0()
        {
            // This also runs in LateUpdate, so changes flagged during Update take effect in the
            // same frame instead of waiting for the next physics step.
            HandleShipChanges();
            People.LateUpdatePeople();
        }
        #endregion // Unity Messages

        public void OnCollisionEnter(Collision c)
        {
            // The first contact frame is handled the same way as continuing contact.
            OnCollisionStay(c);
        }
        public void OnCollisionStay(Collision c)
        {
            // Only the owning peer turns collisions into part damage.
            if (!networkView.isMine)
                return;
            // The other body's mass is needed below, so contacts without a rigidbody are ignored.
            if (c.contacts.Length == 0 || c.rigidbody == null) return;

            int layer = c.gameObject.layer;
            // Only the asteroid layer or an allegiance layer can hurt parts.
            if (layer != Layers.Asteroids &&
                ((1 << layer) & Layers.AllAllegiancesMask) == 0)
                return;

            // Only the first contact picks the part. Both masses are split across the contacts, so
            // a mass of 10 with 2 contacts passes 5.
            var combinedCollider = c.contacts[0].thisCollider
                .GetComponent<CombinedPartCollider>();
            if (combinedCollider != null)
            {
                var colRow = combinedCollider.GetContactColRow(c.contacts[0].point);
                var cp = Parts.GetPartAt(colRow);
                if (cp != null)
                {
                    cp.OnCollision(
                        rigidbody.mass / c.contacts.Length,
                        c.rigidbody.mass / c.contacts.Length,
                        c.impactForceSum
                    );
                }
            }
        }

        /// <summary>
        /// Each person is saved only as the cell of their current part, and loading spawns one
        /// person on that part per entry.
        /// </summary>
        public void SaveToFile(string filepath)
        {
            this.Filepath = filepath;
            var tf = new TreeFile();
            var partData = new List<SerializedPartData>(Parts.Count);
            foreach (var part in Parts)
            {
                partData.Add(new SerializedPartData(part));
            }
            Serializer.Default.TreeSerialize(tf, "Parts", partData);

            var personData = new List<SerializedPersonData>(People.Count);
            foreach (var person in People)
            {
                personData.Add(new SerializedPersonData(person.GetCurrentPart()));
            }
            Serializer.Default.TreeSerialize(tf, "People", personData);

            tf.Format(Formatters.Normal);
            tf.SaveAs(filepath);
        }

        public void LoadFromFile(string filepath)
        {
            this.Filepath = filepath;
            var tf = new TreeFile(filepath);
            this.LoadFromTreeData(tf);
        }

        public void LoadFromString(string str)
        {
            // ASCII encoding turns any non-ASCII character into a question mark before parsing.
            var bytes = Encoding.ASCII.GetBytes(str);
            var ms = new MemoryStream(bytes);
            var sr = new StreamReader(ms);
            var tf = new TreeFile(sr);
            this.LoadFromTreeData(tf);
        }

        /// <summary>
        /// Parts are added to the ship's current parts without clearing them. Each saved name is
        /// matched against Constants.Global.Parts, and unknown names are logged and skipped. People
        /// are placed after all parts, so their cells can resolve.
        /// </summary>
        public void LoadFromTreeData(INode node)
        {
            var partData = Serializer.Default.TreeDeserialize<List<SerializedPartData>>(node, "Parts");
            foreach (var spd in partData)
            {
                var prefab = Constants.Global.Parts
                    .FirstOrDefault(p => p.name == spd.PrefabName);
                if (prefab != null)
                {
                    Parts.InstantiatePart(prefab, spd.Column, spd.Row, spd.Rotation);
                }
                else
                {
                    Debug.Log("Tried loading part '" + spd.PrefabName +
                              "' but there is no such part.");
                }
            }
            // The People section is optional, so files that hold only parts still load.
            if (node.ValidatePath("People"))
            {
                var personData = Serializer.Default.TreeDeserialize<List<SerializedPersonData>>
                    (node, "People");
                foreach (var spd in personData)
                {
                    var part = Parts.GetPartAt(spd.PartColumn, spd.PartRow);
                    if (part != null)
                    {
                        part.SpawnOnePerson();
                    }
                    else
                    {
                        Debug.Log("Tried spawning person at at (" + spd.PartColumn + "," + spd.PartRow +
                                  ") but there is no part there.");
                    }
                }
            }
        }

        /// <summary>
        /// The rebuild is deferred to HandleShipChanges, so several requests in one frame cause a
        /// single rebuild.
        /// </summary>
        public void SignalResetRigidbody()
        {
            _resetRigidbody = true;
        }
        public void SignalSplitNonContiguousParts()
        {
            // Only the owner flags a split. Other peers split when SplitNonContiguousPartsRPC
            // arrives.
            if (!networkView.isMine)
                return;
            _splitNonContiguous = true;
        }

        public void UpdateAllegianceColors()
        {
            foreach (var recolor in GetComponentsInChildren<AllegianceRecolorize>())
                recolor.UpdateAllegianceColor();
        }

        public ColRow ColRowAtShipPoint(Vector2 shipPoint)
        {
            // An int cast truncates toward zero, and the offset turns that into flooring for
            // points above -10000. For example, -0.5 becomes 9999.5, then 9999, then -1. Without
            // the offset it would become 0 and merge cells -1 and 0.
            shipPoint += new Vector2(10000f, 10000f);
            return new ColRow((int)shipPoint.x - 10000,
                              (int)shipPoint.y - 10000);
        }

        public ColRow ColRowAtWorldPoint(Vector2 worldPoint)
        {
            var shipPoint = (Vector2)transform.InverseTransformPoint(worldPoint);
            return ColRowAtShipPoint(shipPoint);
        }

        public ColRow ColRowAtScreenPoint(Vector2 screenPoint)
        {
            // This needs the main camera to carry a CameraController.
            var cam = Camera.main.GetComponent<CameraController>();
            var worldPoint = cam.ScreenToWorldPoint(screenPoint);
            return ColRowAtWorldPoint(worldPoint);
        }

        public Vector3 ShipPointAtColRow(ColRow cr)
        {
            // This returns the cell's center, so it round-trips with ColRowAtShipPoint. For
            // example, cell (2, -1) gives (2.5, -0.5).
            return new Vector3(cr.Column + 0.5f, cr.Row + 0.5f);
        }

        public Vector3 WorldPointAtColRow(ColRow cr)
        {
            return transform.TransformPoint(ShipPointAtColRow(cr));
        }

        public Vector3 ScreenPointAtColRow(ColRow cr)
        {
            return Camera.main.WorldToScreenPoint(
                    this.WorldPointAtColRow(cr)
                );
        }

        public bool IsEnemyOf(ShipManager ship)
        {
            // A null ship counts as an enemy.
            return ship == null || ship.Allegiance != this.Allegiance;
        }
        #endregion // Methods

        #region Private/Protected Methods
        private void HandleShipChanges()
        {
            // The flag stays set until GameLogic.Current exists, so the reset is retried on each
            // later call.
            if (_resetRigidbody && GameLogic.Current != null)
                ResetRigidbody();
            if (_splitNonContiguous)
                SplitNonContiguousParts(this);
        }

        private void ResetRigidbody()
        {
            bool useBridgePosition;
            Vector3 oldBridgePosition;
            // The world center of mass is recorded before the rebuild. Afterwards its shift is
            // passed to the bridge's PlayerInput; for example, a move from (0, 0) to (1, 0) passes
            // (1, 0).
            if (this.rigidbody && Ship.Bridge)
            {
                oldBridgePosition = this.rigidbody.worldCenterOfMass;
                useBridgePosition = true;
            }
            else
            {
                useBridgePosition = false;
                oldBridgePosition = Vector3.zero;
            }

            DestroyRigidbody();
            AddRigidbody();

            if (useBridgePosition)
            {
                var newBridgePosition = this.rigidbody.worldCenterOfMass;
                var displacement = newBridgePosition - oldBridgePosition;
                var playerInput = Ship.Bridge.GetComponent<PlayerInput>();
                playerInput.ShiftMoveToPosition(displacement);
            }
        }

        private void DestroyRigidbody()
        {
            if (rigidbody)
            {
                _oldVelocity = rigidbody.velocity;
                _oldAngVelocity = rigidbody.angularVelocity;
                // DestroyImmediate removes the component right away, which lets AddRigidbody
                // attach a new one in the same call. Its velocities are saved first so they can be
                // restored.
                DestroyImmediate(rigidbody);
            }
            _resetRigidbody = true;
        }

        private void AddRigidbody()
        {
            // Pending collider cells are processed first, so the new body is created over the
            // current colliders.
            Colliders.ProcessNewColRows();
            gameObject.AddComponent<Rigidbody>();
            rigidbody.drag = RigidbodyDrag;
            rigidbody.angularDrag = RigidbodyAngularDrag;
            rigidbody.useGravity = false;
            rigidbody.isKinematic = false;
            rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
            rigidbody.freezeRotation = false;
            rigidbody.collisionDetectionMode = CollisionDetectionMode.Discrete;
            rigidbody.velocity = _oldVelocity;
            rigidbody.angularVelocity = _oldAngVelocity;
            // The small floor keeps the mass positive even when the parts total zero.
            rigidbody.mass = Mathf.Max(Parts.GetTotalMass(), 0.0000001f);
            // Together these keep the ship in the plane. It can rotate only about z and move only
            // in x and y.
            rigidbody.constraints =
                RigidbodyConstraints.FreezeRotationX |
                RigidbodyConstraints.FreezeRotationY |
                RigidbodyConstraints.FreezePositionZ;
            _resetRigidbody = false;
        }

        /// <summary>
        /// The split starts from the bridge, or from the first part if there is no bridge, and
        /// marks every part connected to it. All other parts move to a new empty ship. That new
        /// ship then splits itself again, so three separate islands end up as three ships.
        /// </summary>
        private void SplitNonContiguousParts(ShipManager topLevelShip)
        {
            if (this.Parts.Count == 0)
                return;
            ShipPart startPart;
            if (this.Bridge != null)
                startPart = this.Bridge.GetComponent<ShipPart>();
            else
                startPart = this.Parts.First();

            var contiguousPartSet = new HashSet<ShipPart>();
            startPart.MarkContiguousParts(contiguousPartSet);

            var nonContiguousParts = new List<ShipPart>();
            this.Parts.GetPartsNotInSet(contiguousPartSet, nonContiguousParts);

            if (nonContiguousParts.Count > 0)
            {
                this.SuppressAutoJobStartStop = true;
                var newShip = (ShipManager)Instantiate(Constants.Global.EmptyShipPrefab,
                                                       this.transform.position,
                                                       this.transform.rotation);
                newShip.SuppressAutoJobStartStop = true;
                // Every ship created in one split draws its ID from the top-level ship. This keeps
                // the owner's allocations and the other peers' dequeues in the same order.
                newShip.networkView.viewID = topLevelShip.GetNewNvid();
                newShip.Allegiance = topLevelShip.Allegiance;
                // Copying the velocities into the saved fields makes the new ship's rigidbody
                // start moving like this one.
                newShip._oldVelocity = this.rigidbody != null ? this.rigidbody.velocity : this._oldVelocity;
                newShip._oldAngVelocity = this.rigidbody != null ? this.rigidbody.angularVelocity : this._oldAngVelocity;
                newShip.PathManager.LoadArraysFrom(this.PathManager);

                foreach (var part in nonContiguousParts)
                {
                    // The people list is copied before RemovePart, so the loop works from its own
                    // list while people are moved.
                    var people = new List<Person>(part.CurrentPeople);
                    this.Parts.RemovePart(part);
                    foreach (var person in people)
                    {
                        this.People.RemovePerson(person);
                        person.transform.parent = newShip.People.transform;
                        newShip.People.AddPerson(person);
                    }
                    // Jobs follow their part to the new ship. The part is then reparented under
                    // the new ship's PartManager and registered there.
                    this.Jobs.TransferJobs(part.CurrentJobs, newShip.Jobs);
                    part.transform.parent = newShip.Parts.transform;
                    newShip.Parts.AddPart(part);
                }
                
                // The new ship's suppression is lifted before it splits itself, and that nested
                // split sets and clears it again.
                newShip.SuppressAutoJobStartStop = false;
                newShip.SplitNonContiguousParts(topLevelShip);
                newShip.SignalResetRigidbody();

                this.SignalResetRigidbody();
                this.SuppressAutoJobStartStop = false;
                // Only the outermost call on the owner broadcasts the split. Other peers run it
                // from the RPC with themselves as the top level.
                if (topLevelShip == this && this.networkView.isMine)
                    networkView.RPC("SplitNonContiguousPartsRPC", RPCMode.Others);
            }
            _splitNonContiguous = false;
            // Any IDs left over here are only logged.
            if (this._nvidQueue.Count > 0)
                Debug.LogWarning("NVID queue has items in it: " + this._nvidQueue.Count);
        }

        private NetworkViewID GetNewNvid()
        {
            // The owner allocates an ID and sends it to the other peers before using it. Other
            // peers dequeue instead, and Dequeue on an empty queue throws.
            if (networkView.isMine)
            {
                var nvid = Network.AllocateViewID();
                networkView.RPC("EnqueueNvidRPC", RPCMode.Others, nvid);
                return nvid;
            }
            else
            {
                return _nvidQueue.Dequeue();
            }
        }

        [RPC]
        private void OnPartDamageRPC(int partCol, int partRow, int operationalDamage, int structuralDamage)
        {
            // Damage aimed at an empty cell is ignored.
            var part = this.Parts.GetPartAt(partCol, partRow);
            if (part != null)
                part.OnDamage(operationalDamage, structuralDamage);
        }

        [RPC]
        private void SplitNonContiguousPartsRPC()
        {
            SplitNonContiguousParts(this);
        }

        [RPC]
        private void EnqueueNvidRPC(NetworkViewID nvid)
        {
            _nvidQueue.Enqueue(nvid);
        }
        #endregion // Private/Protected Methods

        #region Helper Classes
        /// <summary>
        /// The Serial fields are what the tree serializer writes. PrefabName comes from the part's
        /// original prefab name and is matched against Constants.Global.Parts on load.
        /// </summary>
        [AutoSerializable]
        public struct SerializedPartData
        {
            [Serial]
            public readonly int Column;
            [Serial]
            public readonly int Row;
            [Serial]
            public readonly int Rotation;
            [Serial]
            public readonly string PrefabName;
            public SerializedPartData(int col, int row, int rot, string prefabName)
            {
                Column = col;
                Row = row;
                Rotation = rot;
                PrefabName = prefabName;
            }
            public SerializedPartData(ShipPart part)
            {
                Column = part.Column;
                Row = part.Row;
                Rotation = part.Rotation;
                PrefabName = part.OriginalPrefab.name;
            }
        }

        [AutoSerializable]
        public struct SerializedPersonData
        {
            [Serial]
            public readonly int PartColumn;
            [Serial]
            public readonly int PartRow;
            public SerializedPersonData(int partColumn, int partRow)
            {
                PartColumn = partColumn;
                PartRow = partRow;
            }
            /// <summary>
            /// Only the part's cell is stored, not which person it was.
            /// </summary>
            public SerializedPersonData(ShipPart part)
            {
                PartColumn = part.Column;
                PartRow = part.Row;
            }
        }
        #endregion // Helper Classes
    }
}

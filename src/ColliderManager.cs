/*
 * Packs a ship's occupied grid cells into as few rectangular colliders as it can, with each
 * rectangle capped at a maximum size. Cells are queued by AddColRow. RemoveColRow destroys the
 * collider that covers a cell and queues that collider's other cells again. ProcessNewColRows then
 * grows rectangles out of the queue, creates one child CombinedPartCollider per rectangle, maps
 * each covered cell to its collider, and recomputes the overall bounding rectangle. The map and
 * the bounds only reflect adds and removes after ProcessNewColRows has run.
 */
using Halfling.Geometry.Dim2;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ShipBuilder {
    [AddComponentMenu("Ship/Collider Manager")]
    public class ColliderManager : ShipComponent, IEnumerable<CombinedPartCollider> {
        /// <summary>
        /// Growth along the horizontal axis stops once the width reaches this value, so with 10 no
        /// collider grows past 10 columns.
        /// </summary>
        public int MaxColliderWidth = 10;
        public int MaxColliderHeight = 10;
        private Rect _boundingRect;

        private readonly HashSet<CombinedPartCollider> _colliders = new HashSet<CombinedPartCollider>();
        private readonly Dictionary<ColRow, CombinedPartCollider> _colliderMap = new Dictionary<ColRow, CombinedPartCollider>();
        private readonly HashSet<ColRow> _newColRows = new HashSet<ColRow>();

        /// <summary>
        /// Counts child transforms rather than entries in _colliders, so any other children of this
        /// object are included.
        /// </summary>
        public int Count {
            get { return transform.childCount; }
        }

        public Rect BoundingRect {
            get { return _boundingRect; }
        }

        /// <summary>
        /// Registers this manager on the ship only when no manager is registered yet.
        /// </summary>
        public void OnEnable1() {
            if(Ship.Colliders == null) Ship.Colliders = this;
        }

        public override void OnDisable() {
            base.OnDisable();

            // Clears the ship's reference only when it points at this instance, so another
            // manager's registration is left in place.
            if(Ship.Colliders == this) Ship.Colliders = null;
        }

        /// <summary>
        /// The cell gets no collider until ProcessNewColRows runs.
        /// </summary>
        public void AddColRow(ColRow cr) {
            _newColRows.Add(cr);
            Ship.SignalResetRigidbody();
        }

        /// <summary>
        /// Removing a cell tears down the whole rectangle that covered it. For example, removing
        /// column 1 from a 3x1 collider over columns 0 to 2 queues columns 0 and 2 again, and the
        /// next ProcessNewColRows builds them as two 1x1 colliders.
        /// </summary>
        public void RemoveColRow(ColRow cr) {
            if(_colliderMap.ContainsKey(cr)) {
                CombinedPartCollider oldCPC = _colliderMap[cr];
                _colliders.Remove(oldCPC);
                foreach(ColRow gridCR in oldCPC.ColRowGrid()) {
                    _colliderMap.Remove(gridCR);
                    // The removed cell itself is left out of the queue so that it is not rebuilt.
                    if(gridCR != cr) _newColRows.Add(gridCR);
                }

                if(oldCPC && oldCPC.gameObject) Destroy(oldCPC.gameObject);
                Ship.SignalResetRigidbody();
            }

            // Also drops a cell that was queued but never built into a collider.
            if(_newColRows.Contains(cr)) _newColRows.Remove(cr);
        }

        public void ProcessNewColRows() {
            // Clump them up
            while(_newColRows.Count > 0) {
                // HashSet order is unspecified, so the seed cell, and therefore the shapes of the
                // clumps, depend on iteration order.
                ColRow cr = _newColRows.First();
                IntRect rect = new IntRect(cr.Column, cr.Row, 1, 1);
                bool addLeft = true;
                bool addBottom = true;
                bool addRight = true;
                bool addTop = true;
                // Each pass tries to push every still-open side out by one cell. A side closes
                // when any cell along the new edge is not queued, or when its axis reaches the
                // maximum. For example, queued cells in a 2x2 block seeded at the bottom-left
                // close left and bottom at once, grow right then top, and end as one 2x2
                // rectangle.
                while(addLeft || addBottom || addRight || addTop) {
                    // Test left
                    if(addLeft) {
                        // The whole column just left of the rectangle, across its current rows,
                        // must be queued before it can be absorbed.
                        for(int r = rect.Y; r < rect.Top; r++) {
                            if(!_newColRows.Contains(new ColRow(rect.X - 1, r))) {
                                addLeft = false;
                                break;
                            }
                        }
                        if(addLeft) {
                            rect.Left--;
                            // Reaching the width cap closes both horizontal sides, because either
                            // one would widen the rectangle further.
                            if(rect.Width >= MaxColliderWidth) {
                                addLeft = false;
                                addRight = false;
                            }
                        }
                    }

                    // Test bottom
                    if(addBottom) {
                        for(int c = rect.X; c < rect.Right; c++) {
                            if(!_newColRows.Contains(new ColRow(c, rect.Y - 1))) {
                                addBottom = false;
                                break;
                            }
                        }
                        if(addBottom) {
                            rect.Bottom--;
                            if(rect.Height >= MaxColliderHeight) {
                                addBottom = false;
                                addTop = false;
                            }
                        }
                    }

                    // Test right
                    if(addRight) {
                        for(int r = rect.Y; r < rect.Top; r++) {
                            if(!_newColRows.Contains(new ColRow(rect.Right, r))) {
                                addRight = false;
                                break;
                            }
                        }
                        if(addRight) {
                            rect.Right++;
                            if(rect.Width >= MaxColliderWidth) {
                                addLeft = false;
                                addRight = false;
                            }
                        }
                    }

                    // Test top
                    if(addTop) {
                        for(int c = rect.X; c < rect.Right; c++) {
                            if(!_newColRows.Contains(new ColRow(c, rect.Top))) {
                                addTop = false;
                                break;
                            }
                        }
                        if(addTop) {
                            rect.Top++;
                            if(rect.Height >= MaxColliderHeight) {
                                addBottom = false;
                                addTop = false;
                            }
                        }
                    }

                }
                GameObject go = new GameObject("Collider");
                // The layer comes from the ship's allegiance, so colliders share the ship's
                // collision layer.
                go.layer = Layers.GetAllegianceLayer(Ship.Allegiance);
                go.transform.parent = transform;
                CombinedPartCollider cpc = go.AddComponent<CombinedPartCollider>();
                cpc.Column = rect.X;
                cpc.Row = rect.Y;
                cpc.Width = rect.Width;
                cpc.Height = rect.Height;
                cpc.Ship = Ship;
                // Grid position, size and ship are all set before the collider is built from them.
                cpc.RefreshCollider();

                _colliders.Add(cpc);
                // Taking the covered cells out of the queue is what lets the outer loop end, and
                // every covered cell now resolves to this collider.
                foreach(ColRow gridCR in cpc.ColRowGrid()) {
                    _newColRows.Remove(gridCR);
                    _colliderMap.Add(gridCR, cpc);
                }
            }

            _newColRows.Clear();

            // The first collider seeds the bounds and later ones only widen them. A 2x1 collider
            // at (0,0) and a 1x1 at (3,2) give x from 0 to 4 and y from 0 to 3. With no colliders,
            // the previous bounds are kept.
            bool boundingRectFirst = true;
            foreach(CombinedPartCollider cpc in _colliders) {
                if(boundingRectFirst) {
                    _boundingRect = new Rect(cpc.Column, cpc.Row, cpc.Width, cpc.Height);
                    boundingRectFirst = false;
                } else {
                    float cpcXMin = cpc.Column;
                    float cpcXMax = cpc.Column + cpc.Width;
                    float cpcYMin = cpc.Row;
                    float cpcYMax = cpc.Row + cpc.Height;
                    _boundingRect.xMin = Mathf.Min(_boundingRect.xMin, cpcXMin);
                    _boundingRect.xMax = Mathf.Max(_boundingRect.xMax, cpcXMax);
                    _boundingRect.yMin = Mathf.Min(_boundingRect.yMin, cpcYMin);
                    _boundingRect.yMax = Mathf.Max(_boundingRect.yMax, cpcYMax);
                }
            }
        }

        /// <summary>
        /// Enumerates the tracked colliders, not the child transforms counted by Count.
        /// </summary>
        public IEnumerator<CombinedPartCollider> GetEnumerator() {
            return _colliders.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        /// <summary>
        /// Returns null for any cell that is not covered, including cells that are queued but not
        /// yet processed.
        /// </summary>
        public CombinedPartCollider GetCPCAtColRow(ColRow cr) {
            if(_colliderMap.ContainsKey(cr)) return _colliderMap[cr];
            return null;
        }
    }
}

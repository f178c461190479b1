using System.Collections.Generic;
using System.Linq;
using Halfling.Geometry.Dim2;
using UnityEngine;

namespace ShipBuilder {
	/// <summary>
	/// A part on a ship's grid: its prefab data, where it is placed, its health and whether it can
	/// operate. It passes its state on to the ShipPartComponents on it.
	/// </summary>
	[AddComponentMenu("Ship/Ship Part")]
	public class ShipPart : ShipComponent {
		public int Width = 1, Height = 1;
		public float Mass = 1;
		public int Cost;
		public string Description;
		public int PeopleToSpawn;
		public Texture BuilderIcon;
		public BuilderShadow BuilderShadow;
		public PartLimitType LimitByType;
		public int MaxOperationalHealth = 100, MaxStructuralHealth = 100;
		public Material ValidMaterial, InvalidMaterial;

		/// <summary>
		/// Placed state, set by PartManager.InstantiatePart: the bottom-left cell of the part and
		/// its quarter turns counter-clockwise (0 to 3).
		/// </summary>
		public int Column { get; internal set; }
		public int Row { get; internal set; }
		public int Rotation { get; internal set; }
		public ShipPart OriginalPrefab { get; internal set; }

		public int OperationalHealth { get; private set; }
		public int StructuralHealth { get; private set; }

		/// <summary>
		/// A part with no operational health is dead: still there, but it cannot operate.
		/// </summary>
		public bool IsAlive { get { return OperationalHealth > 0; } }

		/// <summary>
		/// Set by the builder for parts cut off from the bridge; UpdateMaterial shows it.
		/// </summary>
		public bool IsInvalid { get; set; }

		/// <summary>
		/// True while the part is in a ship's PartManager.
		/// </summary>
		public bool JobsEnabled { get; private set; }

		/// <summary>
		/// On a ship, alive, and every component allows it.
		/// </summary>
		public bool CanOperate {
			get { return JobsEnabled && IsAlive && Components.All(c => c.AllowOperation); }
		}

		/// <summary>
		/// Odd rotations swap width and height.
		/// </summary>
		public IntRect IntRect {
			get {
				return Rotation % 2 == 0 ? new IntRect(Column, Row, Width, Height) : new IntRect(Column, Row, Height, Width);
			}
		}

		/// <summary>
		/// The people standing on the part's cells, as a snapshot; destroyed ones are left out.
		/// </summary>
		public IEnumerable<Person> CurrentPeople {
			get {
				var people = new List<Person>();
				if (Ship != null && Ship.People != null)
					foreach (ColRow cr in ColRowGrid())
						foreach (Person person in Ship.People.GetPeopleAt(cr))
							if (person != null)
								people.Add(person);
				return people;
			}
		}

		public IEnumerable<Job> CurrentJobs {
			get { return Components.SelectMany(c => c.CurrentJobs).ToList(); }
		}

		/// <summary>
		/// The components on the part, each told that this is its ShipPart on first use.
		/// </summary>
		internal ShipPartComponent[] Components {
			get {
				if (_components == null) {
					_components = GetComponentsInChildren<ShipPartComponent>();
					foreach (ShipPartComponent c in _components)
						c.ShipPart = this;
				}
				return _components;
			}
		}

		private ShipPartComponent[] _components;
		private bool _couldOperate;
		private PartTargetInfo _targetInfo;

		/// <summary>
		/// Awake0 fills the health and Awake2, after the components' own Awake slots, tells them
		/// the part is alive.
		/// </summary>
		public void Awake0() {
			OperationalHealth = MaxOperationalHealth;
			StructuralHealth = MaxStructuralHealth;
		}

		public void Awake2() {
			foreach (ShipPartComponent c in Components)
				c.OnAlive();
			CheckCanOperate();
		}

		/// <summary>
		/// A part destroyed with Destroy leaves its ship's PartManager. People still standing on
		/// the part go with it: the builder's removals of its crew are deferred, so each of them
		/// may have picked the same person.
		/// </summary>
		public void OnDestroy() {
			foreach (Person person in CurrentPeople)
				Destroy(person.gameObject);
			if (Ship != null && Ship.Parts != null)
				Ship.Parts.RemovePart(this);
		}

		public IEnumerable<ColRow> ColRowGrid() {
			IntRect rect = IntRect;
			for (int c = rect.X; c < rect.Right; c++)
				for (int r = rect.Y; r < rect.Top; r++)
					yield return new ColRow(c, r);
		}

		/// <summary>
		/// Crewable calls it before a change. Nothing to do: CheckCanOperate compares with what the
		/// components were last told, since a pair nested in another (Crewable's, when a dying
		/// part drops its crew) would hide the change from the outer pair.
		/// </summary>
		public void PreCheckCanOperate() {
		}

		/// <summary>
		/// Tells the components when CanOperate differs from what they were last told.
		/// </summary>
		public void CheckCanOperate() {
			bool canOperate = CanOperate;
			if (canOperate == _couldOperate)
				return;
			_couldOperate = canOperate;
			foreach (ShipPartComponent c in Components) {
				if (canOperate)
					c.OnCanOperate();
				else
					c.OnCannotOperate();
			}
		}

		/// <summary>
		/// PartManager turns jobs on when the part joins a ship and off when it leaves.
		/// </summary>
		internal void SetJobsEnabled(bool enabled) {
			if (JobsEnabled == enabled)
				return;
			JobsEnabled = enabled;
			foreach (ShipPartComponent c in Components) {
				if (enabled)
					c.OnJobsEnabled();
				else
					c.OnJobsDisabled();
			}
			CheckCanOperate();
		}

		/// <summary>
		/// Flood fill over the parts that share an edge with this one, through the ship's
		/// PartManager; parts already in the set are not entered again.
		/// </summary>
		public void MarkContiguousParts(HashSet<ShipPart> marked) {
			if (!marked.Add(this))
				return;
			var pending = new Stack<ShipPart>();
			pending.Push(this);
			while (pending.Count > 0) {
				IntRect rect = pending.Pop().IntRect;
				var neighbours = new List<ColRow>();
				for (int c = rect.X; c < rect.Right; c++) {
					neighbours.Add(new ColRow(c, rect.Y - 1));
					neighbours.Add(new ColRow(c, rect.Top));
				}
				for (int r = rect.Y; r < rect.Top; r++) {
					neighbours.Add(new ColRow(rect.X - 1, r));
					neighbours.Add(new ColRow(rect.Right, r));
				}
				foreach (ColRow cr in neighbours) {
					ShipPart part = Ship.Parts.GetPartAt(cr);
					if (part != null && marked.Add(part))
						pending.Push(part);
				}
			}
		}

		/// <summary>
		/// The new person stands on the centre of the part's least crowded cell.
		/// </summary>
		public void SpawnOnePerson() {
			ColRow best = new ColRow(Column, Row);
			int fewest = int.MaxValue;
			foreach (ColRow cr in ColRowGrid()) {
				int count = Ship.People.GetPeopleAt(cr).Count();
				if (count < fewest) {
					fewest = count;
					best = cr;
				}
			}
			Ship.People.InstantiatePerson(Constants.Global.PersonPrefab, Ship.ShipPointAtColRow(best));
		}

		public void UpdateMaterial() {
			Material material = IsInvalid ? InvalidMaterial : ValidMaterial;
			Renderer r = GetComponent<Renderer>();
			if (r != null && material != null)
				r.sharedMaterial = material;
		}

		/// <summary>
		/// Collision damage goes to every peer, as BlackHole's does, so each copy of the ship takes
		/// the same.
		/// </summary>
		public void OnCollision(float mass1, float mass2, Vector3 impactForceSum) {
			int operational = Constants.Global.GetCollisionOperationalDamage(mass1, mass2, impactForceSum);
			int structural = Constants.Global.GetCollisionStructuralDamage(mass1, mass2, impactForceSum);
			if (operational > 0 || structural > 0)
				Ship.networkView.RPC("OnPartDamageRPC", RPCMode.All, Column, Row, operational, structural);
		}

		/// <summary>
		/// At no operational health the part dies; at no structural health it is destroyed. It
		/// leaves the PartManager at once rather than when Destroy lands, so the split that the
		/// ship is told to do already sees the gap.
		/// </summary>
		public void OnDamage(int operationalDamage, int structuralDamage) {
			if (StructuralHealth <= 0)
				return;
			bool wasAlive = IsAlive;
			OperationalHealth = Mathf.Max(0, OperationalHealth - operationalDamage);
			StructuralHealth = Mathf.Max(0, StructuralHealth - structuralDamage);
			if (wasAlive && !IsAlive)
				foreach (ShipPartComponent c in Components)
					c.OnDead();
			CheckCanOperate();

			if (StructuralHealth <= 0) {
				if (Ship != null) {
					if (Ship.Parts != null)
						Ship.Parts.RemovePart(this);
					Ship.SignalSplitNonContiguousParts();
				}
				Destroy(gameObject);
			}
		}

		public TurretBase.TargetInfo GetTargetInfo() {
			if (_targetInfo == null)
				_targetInfo = new PartTargetInfo(this);
			_targetInfo.Reset();
			return _targetInfo;
		}

		/// <summary>
		/// A part as a turret's target, modelled on Target's: the part's centre, led by the ship's
		/// motion for bullet turrets.
		/// </summary>
		private class PartTargetInfo : TurretBase.TargetInfo {
			private readonly ShipPart _part;

			private Vector3? _correctedPos;
			private float? _squareDistance;

			/// <summary>
			/// A dead part can still be shot apart, so only a destroyed one is not a target.
			/// </summary>
			public override bool IsAlive { get { return _part != null && _part.StructuralHealth > 0; } }
			public override Vector3 Position { get { return _part.transform.position; } }

			public PartTargetInfo(ShipPart part) { _part = part; }

			public override Vector3 GetCorrectedPos(TurretBase turret) {
				var bullet = turret as BulletTurret;
				if (bullet == null)
					return Position;
				if (_correctedPos == null) {
					Rigidbody body = _part.Ship.rigidbody;
					Vector3 velocity = body != null ? body.GetPointVelocity(Position) : Vector3.zero;
					Vector3 relVelocity = velocity - bullet.CurVelocity;
					_correctedPos = Position;
					// Lead by the bullet's flight time, refined as Target does.
					for (int i = 0; i < 3; i++) {
						float distance = Vector3.Distance(_correctedPos.Value, turret.transform.position) - bullet.BulletSpawnDist;
						_correctedPos = Position + relVelocity * (distance / bullet.InitialBulletVelocity);
					}
				}
				return _correctedPos.Value;
			}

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

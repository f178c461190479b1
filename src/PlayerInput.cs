using System.Collections.Generic;
using UnityEngine;

namespace ShipBuilder {
	/// <summary>
	/// Flies the player's selected ship and commands its turrets; on the Cockpit part, and the
	/// ship's PlayerInput while it lives. Forward is the ship's local +Y, and a positive "Rotate"
	/// turns it counter-clockwise.
	/// </summary>
	[AddComponentMenu("Ship/Parts/Player Input")]
	public class PlayerInput : ShipComponent {
		/// <summary>
		/// The velocity wanted toward the move-to point per unit of distance left.
		/// </summary>
		public float MoveToSpeedFactor = 0.5f;
		public float MoveToMarkerSize = 0.5f;
		public Material MoveToMaterial;

		private static readonly Vector3[] _axes = { new Vector3(1, 0, 0), new Vector3(0, 1, 0), new Vector3(0, 0, 1) };

		/// <summary>
		/// The most acceleration the thrusters give along +x, -x, +y, -y, +z, -z, for the
		/// rigidbody in _cachedFor; a new rigidbody or a thruster change computes them again.
		/// </summary>
		private readonly float[] _maxAccelerations = new float[6];
		private Rigidbody _cachedFor;

		private bool _hasMoveTo;
		private Vector2 _moveTo;
		private readonly List<ShipPart> _selectedParts = new List<ShipPart>();

		public void OnEnable1() {
			if (Ship.PlayerInput == null)
				Ship.PlayerInput = this;
		}

		public override void OnDisable() {
			base.OnDisable();
			if (Ship.PlayerInput == this)
				Ship.PlayerInput = null;
		}

		public void Update0() {
			if (GameLogic.Current == null || GameLogic.Current.SelectedShip != Ship || Ship.rigidbody == null)
				return;
			var controller = Ship.GetComponent<ThrusterController>();
			Vector2 mouse = Camera.main.GetComponent<CameraController>().ScreenToWorldPoint(Input.mousePosition);
			_selectedParts.RemoveAll(p => p == null);

			if (Util.LeftClickDown) {
				ShipPart part = Ship.Parts.GetPartAt(Ship.ColRowAtWorldPoint(mouse));
				// Shift adds to the selection; a click beside the ship clears it.
				if (!Util.ShiftKey)
					_selectedParts.Clear();
				if (part != null && !_selectedParts.Contains(part))
					_selectedParts.Add(part);
			}
			if (Util.RightClickDown)
				OnRightClick(mouse);

			if (_cachedFor != Ship.rigidbody)
				CacheAccelerations(controller);
			var input = new Vector3(Input.GetAxisRaw("Horizontal"), Input.GetAxisRaw("Vertical"), Input.GetAxisRaw("Rotate"));
			if (input != Vector3.zero) {
				// Flying by hand cancels the move-to point.
				_hasMoveTo = false;
				controller.SetDesiredSRA(new Vector3(Scale(input.x, 0), Scale(input.y, 1), Scale(input.z, 2)));
			} else if (_hasMoveTo) {
				// No faster than it can stop in the distance left, braking with reverse thrust, or
				// turned round with forward thrust when it has none.
				Vector2 delta = _moveTo - (Vector2)Ship.rigidbody.worldCenterOfMass;
				float brake = _maxAccelerations[3] > 0 ? _maxAccelerations[3] : _maxAccelerations[2];
				float speed = Mathf.Min(delta.magnitude * MoveToSpeedFactor, Mathf.Pow(2 * brake * delta.magnitude, 0.5f));
				Vector2 desired = delta.normalized * speed;
				// The ship turns its nose to the change of velocity wanted, so its main thrusters
				// both speed it up and brake it.
				Vector2 change = desired - (Vector2)Ship.rigidbody.velocity;
				float turn = 0;
				if (change.magnitude > 0.5f) {
					float facing = Ship.transform.eulerAngles.z + 90;
					turn = Mathf.DeltaAngle(facing, Mathf.Atan2(change.y, change.x) * Mathf.Rad2Deg) * Mathf.Deg2Rad;
				}
				controller.SetDesiredWRV(new Vector3(desired.x, desired.y, turn));
			} else {
				controller.SetDesiredSRA(Vector3.zero);
			}
		}

		/// <summary>
		/// An enemy part or a Target becomes the selected turrets' manual target; empty space
		/// becomes the move-to point.
		/// </summary>
		private void OnRightClick(Vector2 point) {
			Collider[] colliders = Physics.OverlapSphere(point, 0.01f, Layers.AllAllegiancesMask | Layers.AsteroidsMask);
			TurretBase.TargetInfo target = null;
			foreach (Collider c in colliders) {
				var trg = c.GetComponent<Target>();
				if (trg != null)
					target = trg.GetTargetInfo();
				var cpc = c.GetComponent<CombinedPartCollider>();
				if (cpc != null && cpc.Ship != null && Ship.IsEnemyOf(cpc.Ship)) {
					ShipPart part = cpc.Ship.Parts.GetPartAt(cpc.GetContactColRow(point));
					if (part != null)
						target = part.GetTargetInfo();
				}
			}
			if (target != null) {
				foreach (ShipPart part in _selectedParts)
					foreach (TurretBase turret in part.GetComponentsInChildren<TurretBase>())
						turret.ManualTarget = target;
			} else if (colliders.Length == 0) {
				_moveTo = point;
				_hasMoveTo = true;
			}
		}

		/// <summary>
		/// Input from -1 to 1 on an axis (0 x, 1 y, 2 turn) as an acceleration.
		/// </summary>
		private float Scale(float input, int axis) {
			return input * _maxAccelerations[axis * 2 + (input < 0 ? 1 : 0)];
		}

		/// <summary>
		/// Asks the thrusters for far more than they can give along each axis and keeps what they
		/// meet. It sets their levels, so it runs only in Update, before the real request.
		/// </summary>
		private void CacheAccelerations(ThrusterController controller) {
			for (int i = 0; i < 6; i++) {
				Vector3 axis = _axes[i / 2] * (i % 2 == 0 ? 1 : -1);
				_maxAccelerations[i] = Mathf.Max(0, Vector3.Dot(controller.SetDesiredSRA(axis * 1000), axis));
			}
			_cachedFor = Ship.rigidbody;
		}

		public void ResetCachedAccelerations() {
			_cachedFor = null;
		}

		/// <summary>
		/// The rigidbody was rebuilt and its centre of mass moved; the move-to point moves with it.
		/// </summary>
		public void ShiftMoveToPosition(Vector2 displacement) {
			_moveTo += displacement;
		}

		/// <summary>
		/// Called while a camera renders: a cross at the move-to point, then the selected parts'
		/// overlays.
		/// </summary>
		public void DrawInputOverlays() {
			if (_hasMoveTo) {
				GL.PushMatrix();
				GL.LoadProjectionMatrix(Camera.current.projectionMatrix);
				GL.modelview = Camera.current.worldToCameraMatrix;
				if (MoveToMaterial != null)
					MoveToMaterial.SetPass(0);
				float s = MoveToMarkerSize;
				GL.Begin(GL.LINES);
				GL.Vertex(new Vector3(_moveTo.x - s, _moveTo.y - s, 0));
				GL.Vertex(new Vector3(_moveTo.x + s, _moveTo.y + s, 0));
				GL.Vertex(new Vector3(_moveTo.x - s, _moveTo.y + s, 0));
				GL.Vertex(new Vector3(_moveTo.x + s, _moveTo.y - s, 0));
				GL.End();
				GL.PopMatrix();
			}
			foreach (ShipPart part in _selectedParts)
				if (part != null)
					foreach (ShipPartComponent component in part.GetComponentsInChildren<ShipPartComponent>())
						component.DrawSelectionOverlay();
		}
	}
}

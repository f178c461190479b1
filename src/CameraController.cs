using UnityEngine;

namespace ShipBuilder {
	/// <summary>
	/// Controls the camera based on input.
	/// </summary>
	[RequireComponent(typeof(Camera))]
	[AddComponentMenu("Camera/Camera Controller")]
	public class CameraController : OrderedBehavior {
		/// <summary>
		/// The camera size (orthographic).
		/// </summary>
		public float ViewSize = 10;

		/// <summary>
		/// The minimum camera size.
		/// </summary>
		public float MinViewSize = 2;

		/// <summary>
		/// The maximum camera size.
		/// </summary>
		public float MaxViewSize = 200;

		/// <summary>
		/// The factor multiplied by zoom for each increment of zoom.
		/// </summary>
		public float ZoomIncrementFactor = 1.1f;

		/// <summary>
		/// The speed to move toward the target zoom each second.
		/// </summary>
		public float ZoomSpeed = 10;

		/// <summary>
		/// The speed in world units per second that we pan.
		/// </summary>
		public float PanSpeed = 1;

		/// <summary>
		/// The factor to follow a ship.
		/// </summary>
		public float FollowFactor = 1;

		/// <summary>
		/// Whether we're in follow mode.
		/// </summary>
		public bool FollowActive = false;

		/// <summary>
		/// The relative near clipping plane.
		/// </summary>
		public float RelativeNearClipPlane = -1;

		/// <summary>
		/// The relative far clipping plane.
		/// </summary>
		public float RelativeFarClipPlane = 1;

		public void Start0() {
			// Syncs the zoom target to the inspector size so the first frame does not animate
			// toward zero.
			_targetZoom = ViewSize;
			UpdateCamera();
		}

		public void LateUpdate0() {
			// Follow mode settings
			if (Input.GetButtonDown("Follow Mode")) {
				FollowActive = true;
			} else if (Util.MiddleClick || Input.GetAxisRaw("Camera Horizontal") != 0 || Input.GetAxisRaw("Camera Vertical") != 0) {
				FollowActive = false;
			}

			// Get the ship to consider
			ShipManager ship;
			if (GameLogic.Current != null) {
				ship = GameLogic.Current.SelectedShip;
			} else if (BuilderUI.Current != null) {
				ship = BuilderUI.Current.Ship;
			} else {
				ship = null;
			}

			// Follow mode needs a live ship; otherwise control drops to free movement and follow
			// mode is cleared.
			if (FollowActive && ship != null && ship.Exists) {
				// Zoom increment settings
				_targetZoom *= Mathf.Pow(ZoomIncrementFactor, Input.GetAxisRaw("Camera Zoom"));
				_targetZoom = Mathf.Min(MaxViewSize, Mathf.Max(MinViewSize, _targetZoom));
				// The step scales with the remaining distance, giving an exponential ease: with
				// ZoomSpeed 10 at 60 fps, each frame covers about a sixth of the gap.
				ViewSize = Mathf.MoveTowards(ViewSize, _targetZoom, ZoomSpeed * Time.deltaTime * Mathf.Abs(ViewSize - _targetZoom));
				UpdateCamera();

				Vector3 position;
				if (ship.rigidbody != null) {
					position = ship.rigidbody.worldCenterOfMass;
				} else {
					// Without a rigidbody the target equals the current position, so the camera
					// holds still.
					position = transform.position;
				}
				Vector3 newPosition = transform.position + (position - transform.position) * FollowFactor * Time.deltaTime;
				// Depth is owned by UpdateCamera, so following only moves the camera in x and y.
				newPosition.z = transform.position.z;
				transform.position = newPosition;
			} else {
				// Cancel follow mode if we're doing any regular movement
				FollowActive = false;

				// Sampled before zooming, so that after the zoom the camera can be shifted to keep
				// the world point under the cursor fixed.
				Vector3 prevCurMouseWorldLoc = ScreenToWorldPoint(Input.mousePosition);

				// Zoom increment settings
				_targetZoom *= Mathf.Pow(ZoomIncrementFactor, Input.GetAxisRaw("Camera Zoom"));
				_targetZoom = Mathf.Min(MaxViewSize, Mathf.Max(MinViewSize, _targetZoom));
				ViewSize = Mathf.MoveTowards(ViewSize, _targetZoom, ZoomSpeed * Time.deltaTime * Mathf.Abs(ViewSize - _targetZoom));
				UpdateCamera();

				Vector3 curMouseWorldLoc = ScreenToWorldPoint(Input.mousePosition);
				transform.position += prevCurMouseWorldLoc - curMouseWorldLoc;

				Vector3 newPosition = transform.position;

				// Directional movement settings
				newPosition.x += Input.GetAxisRaw("Camera Horizontal") * PanSpeed * Time.deltaTime * _targetZoom * 0.1f;
				newPosition.y += Input.GetAxisRaw("Camera Vertical") * PanSpeed * Time.deltaTime * _targetZoom * 0.1f;
				transform.position = newPosition;

				// MMB panning
				if (Util.MiddleClick) {
					Vector3 mouseWorldLoc = ScreenToWorldPoint(Input.mousePosition);
					// Null marks the first frame of a drag, when there is no previous point to
					// move from.
					if (_lastMouseWorldLoc != null) {
						Vector3 mouseMovement = mouseWorldLoc - (Vector3)_lastMouseWorldLoc;
						transform.position -= mouseMovement;
					}
					// Sampled again after the camera moved, so the next frame measures movement
					// relative to the new camera position.
					_lastMouseWorldLoc = ScreenToWorldPoint(Input.mousePosition);
				} else {
					_lastMouseWorldLoc = null;
				}
			}
		}

		/// <summary>
		/// Converts a screen point to a world point.
		/// </summary>
		/// <param name="screenPoint">The point to convert.</param>
		public Vector3 ScreenToWorldPoint(Vector2 screenPoint) {
			// The depth is the camera's distance to the z = 0 plane, so points are projected onto
			// that plane.
			Vector3 pointAtDepth = new Vector3(screenPoint.x, screenPoint.y, -transform.position.z);
			return camera.ScreenToWorldPoint(pointAtDepth);
		}

		private void UpdateCamera() {
			// Sets how far back the camera sits so that ViewSize is half the visible height at z =
			// 0; a 60 degree field of view puts size 10 at about 17.3 units away.
			float relativeViewSize = ViewSize / Mathf.Tan(camera.fieldOfView * Mathf.Deg2Rad * 0.5f);
			Vector3 newPosition = transform.position;
			newPosition.z = -relativeViewSize;
			transform.position = newPosition;
			// The clip planes follow the camera distance, so they stay a fixed distance around the
			// z = 0 plane.
			camera.nearClipPlane = relativeViewSize + RelativeNearClipPlane;
			camera.farClipPlane = relativeViewSize + RelativeFarClipPlane;
		}

		private float _targetZoom;
		private Vector3? _lastMouseWorldLoc;
	}
}

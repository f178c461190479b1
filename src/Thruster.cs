using UnityEngine;

namespace ShipBuilder
{
	/// <summary>
	/// A thruster applies forces to the ship body.
	/// </summary>
	[RequireComponent(typeof(NetworkView))]
	[AddComponentMenu("Ship/Parts/Thruster")]
	public class Thruster : ShipPartComponent
	{
		/// <summary>
		/// Force in newtons.
		/// </summary>
		public float Force = 1.0f;

		/// <summary>
		/// The minimum activation level when pressing the reverse key.
		/// </summary>
		public float ReverseActivation = 0.2f;

		/// <summary>
		/// Emitter for the thruster's flame.
		/// </summary>
		public ParticleEmitter FlameEmitter;

		/// <summary>
		/// The thruster's light source.
		/// </summary>
		public Light Light;

		/// <summary>
		/// How much the intensity of the light varies (0-1). Even when activation level
		/// is at max, the intensity won't be static but it will run through a cycle
		/// from full intensity to less intensity. This value determines the difference
		/// between the maximum intensity and the minimum intensity.
		/// </summary>
		public float LightIntensityVariance = 0.15f;

		/// <summary>
		/// How long (in seconds) it takes for one light intensity cycle to complete.
		/// </summary>
		public float LightIntensityInterval = 0.1f;

		/// <summary>
		/// How long the light intensity takes to increase to the new level.
		/// </summary>
		public float LightIntensityIncreaseInterval = 0.33f;

		/// <summary>
		/// How long the light intensity takes to decrease to the new level.
		/// </summary>
		public float LightIntensityDecreaseInterval = 0.33f;

		/// <summary>
		/// Per-instance phase offset so thrusters built together do not flicker in step; it is
		/// drawn once in Awake, as Unity allows no Random call while it constructs a component.
		/// </summary>
		private float _randomVarianceOffset;

		private float _activationLevel;
		private float _baseMinFlameSize;
		private float _baseMaxFlameSize;
		private float _baseLightIntensity;
		private float _curLightIntensity;

		/// <summary>
		/// Gets or sets the thruster's activation level in the interval [MinActivation, MaxActivation].
		/// </summary>
		public float ActivationLevel
		{
			get { return _activationLevel; }
			// Clamps to the current bounds; when the part cannot operate both bounds are 0, so any
			// assignment yields 0.
			set { _activationLevel = Mathf.Min(MaxActivation, Mathf.Max(MinActivation, value)); }
		}

		/// <summary>
		/// Gets the thruster's minimum activation level.
		/// </summary>
		public float MinActivation
		{
			get
			{
				if (ShipPart.CanOperate)
					return -ReverseActivation;
				else
					return 0;
			}
		}

		/// <summary>
		/// Gets the thruster's maximum activation level.
		/// </summary>
		public float MaxActivation
		{
			get
			{
				if (ShipPart.CanOperate)
					return 1;
				else
					return 0;
			}
		}



		public void Awake()
		{
			// Base sizes must be read before FixedUpdate rescales them each step.
			_baseMinFlameSize = FlameEmitter.minSize;
			_baseMaxFlameSize = FlameEmitter.maxSize;
			_randomVarianceOffset = Random.Range(0f, 1f);

			if (Light != null)
			{
				_baseLightIntensity = Light.intensity;
				// Light starts dark and ramps up from zero in FixedUpdate.
				Light.intensity = 0;
			}
		}



		public void OnDrawGizmosSelected()
		{
			Vector2 wrfAtThruster = GetWRFAtThruster();

			Gizmos.DrawLine(
				transform.position,
				transform.position - (Vector3)wrfAtThruster.normalized);
		}



		public void FixedUpdate()
		{
			// Do not access player input accelerations in this method!

			if (networkView.isMine && !ShipPart.CanOperate)
				_activationLevel = 0;

			// && binds tighter than ||, so forward thrust always applies while reverse (negative
			// level) applies only when the ship has a bridge.
			if (ActivationLevel != 0 && Ship.Bridge != null || ActivationLevel > 0)
			{
				if (Ship.rigidbody != null)
				{
					// World force scaled by activation; a negative level pushes opposite the
					// exhaust direction.
					Vector2 wrf = GetWRFAtThruster() * ActivationLevel;
					Ship.rigidbody.AddForceAtPosition((Vector3)wrf, transform.position);
				}
			}

			// Adjust flame emitter
			if (ActivationLevel > 0.05f && Ship.rigidbody != null)
			{
				FlameEmitter.emit = true;
				// Flame sizes scale from the values captured in Awake; e.g. base max 2 at level
				// 0.5 gives 1.
				FlameEmitter.minSize = _baseMinFlameSize * ActivationLevel;
				FlameEmitter.maxSize = _baseMaxFlameSize * ActivationLevel;
				FlameEmitter.worldVelocity = Ship.rigidbody.GetPointVelocity(transform.position);
			}
			else
			{
				FlameEmitter.emit = false;
			}

			// Adjust light
			if (Light != null)
			{
				// Pick a new intensity to approach
				float intensity = Mathf.Max(_activationLevel, 0) * _baseLightIntensity;

				// Approach new intensity
				if (intensity > _curLightIntensity)
					_curLightIntensity = Mathf.MoveTowards(_curLightIntensity, intensity, Time.deltaTime / LightIntensityIncreaseInterval);
				else
					_curLightIntensity = Mathf.MoveTowards(_curLightIntensity, intensity, Time.deltaTime / LightIntensityDecreaseInterval);

				// Do intensity adjustements
				float variance = 1f + (Mathf.Cos((Time.time + _randomVarianceOffset) * Mathf.PI * 2f / LightIntensityInterval) * LightIntensityVariance);

				// Apply light
				Light.intensity = _curLightIntensity * variance;
			}
		}



		/// <summary>
		/// See NetworkView.
		/// </summary>
		/// <param name="stream">Input or output stream.</param>
		public void OnSerializeNetworkView(BitStream stream)
		{
			// Writes the level when sending and overwrites it when receiving, bypassing the
			// ActivationLevel clamp.
			stream.Serialize(ref _activationLevel);
		}



		/// <summary>
		/// Gets the force (WRF, world reference frame) resulting from the
		/// thruster's current state.
		/// </summary>
		/// <returns>The force of the thruster relative to the world reference
		/// frame.</returns>
		public Vector2 GetWRFAtThruster()
		{
			float angleRad = transform.eulerAngles.z * Mathf.Deg2Rad;
			// Unit vector along the thruster's local x axis scaled by Force; the negation makes
			// the push point opposite that axis.
			Vector2 f = Force * new Vector2(Mathf.Cos(angleRad), Mathf.Sin(angleRad));
			return -f;
		}

		/// <summary>
		/// Gets the force (SRF, ship reference frame) resulting from the
		/// thruster's current state.
		/// </summary>
		/// <returns>The force of the thruster relative to the ship reference
		/// frame.</returns>
		public Vector2 GetSRFAtThruster()
		{
			// Angle relative to the ship's rotation, so the result is in ship space.
			float angleRad = (transform.eulerAngles.z - Ship.transform.eulerAngles.z) * Mathf.Deg2Rad;
			Vector2 f = Force * new Vector2(Mathf.Cos(angleRad), Mathf.Sin(angleRad));
			return -f;
		}

		/// <summary>
		/// Gets the force/torque (WRF, world reference frame) resulting from the
		/// thruster's current state.
		/// </summary>
		/// <returns>The torque of the thruster relative to the world reference
		/// frame.</returns>
		public Vector3 GetWRF()
		{
			Vector2 com = (Vector2)Ship.rigidbody.worldCenterOfMass;
			Vector2 force = GetWRFAtThruster();
			Vector2 pos = (Vector2)transform.position;

			// 2D cross product r × F giving the z torque about the centre of mass; e.g. r=(1,0),
			// F=(0,2) gives 2.
			float z = force.y * (pos.x - com.x) - force.x * (pos.y - com.y);

			return new Vector3(force.x, force.y, z);
		}

		/// <summary>
		/// Gets the force/torque (SRF, ship reference frame) resulting from the
		/// thruster's current state.
		/// </summary>
		/// <returns>The torque of the thruster relative to the ship reference
		/// frame.</returns>
		public Vector3 GetSRF()
		{
			// centerOfMass is already in the rigidbody's local space, matching pos from
			// InverseTransformPoint.
			Vector2 com = (Vector2)Ship.rigidbody.centerOfMass;
			Vector2 force = GetSRFAtThruster();
			Vector2 pos = (Vector2)Ship.transform.InverseTransformPoint(transform.position);

			float z = force.y * (pos.x - com.x) - force.x * (pos.y - com.y);

			return new Vector3(force.x, force.y, z);
		}



		public override void OnCanOperate()
		{
			// Cached input accelerations depend on which thrusters can operate, so they are reset
			// on each change.
			if (Ship.PlayerInput != null)
				Ship.PlayerInput.ResetCachedAccelerations();
		}

		public override void OnCannotOperate()
		{
			if (Ship.PlayerInput != null)
				Ship.PlayerInput.ResetCachedAccelerations();
		}
	}
}

// Stand-in of the Unity engine (rendering side): nothing is drawn. Cameras project points and send
// their render messages, GL records each frame's primitives for the host to count and print, and
// materials, textures, lights and particle emitters only keep their values.
using System.Collections.Generic;

namespace UnityEngine {
	/// <summary>
	/// A perspective camera looking along its transform's +z. Screen points are pixels with y up and
	/// z the distance from the camera along its view direction.
	/// </summary>
	public class Camera : Behaviour {
		public float fieldOfView = 60;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000;
		public RenderTexture targetTexture;

		/// <summary>The camera whose OnPreRender/OnPostRender is running now; null outside rendering.</summary>
		public static Camera current { get; private set; }

		/// <summary>The first enabled camera whose GameObject is tagged "MainCamera".</summary>
		public static Camera main {
			get {
				foreach (Camera cam in FindObjectsOfType<Camera>())
					if (cam.enabled && cam.gameObject.tag == "MainCamera")
						return cam;
				return null;
			}
		}

		/// <summary>Width / height; until set, that of the target texture or the screen.</summary>
		public float aspect {
			get { return _aspect ?? PixelWidth / PixelHeight; }
			set { _aspect = value; }
		}

		public Matrix4x4 projectionMatrix {
			get { return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane); }
		}

		/// <summary>World to camera space; camera space looks down -z (OpenGL convention, as Unity).</summary>
		public Matrix4x4 worldToCameraMatrix {
			get {
				Quaternion inverse = Quaternion.Inverse(transform.rotation);
				Matrix4x4 m = Matrix4x4.TRS(inverse * -transform.position, inverse, Vector3.one);
				m.m20 = -m.m20; m.m21 = -m.m21; m.m22 = -m.m22; m.m23 = -m.m23;
				return m;
			}
		}

		/// <summary>Viewport point (0..1 on x and y, z = distance) to world space.</summary>
		public Vector3 ViewportToWorldPoint(Vector3 position) {
			float halfHeight = position.z * HalfTan, halfWidth = halfHeight * aspect;
			Vector3 local = new Vector3((position.x * 2 - 1) * halfWidth, (position.y * 2 - 1) * halfHeight, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 ScreenToWorldPoint(Vector3 position) {
			return ViewportToWorldPoint(new Vector3(position.x / PixelWidth, position.y / PixelHeight, position.z));
		}

		public Vector3 WorldToScreenPoint(Vector3 position) {
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float halfHeight = local.z * HalfTan, halfWidth = halfHeight * aspect;
			return new Vector3((local.x / halfWidth + 1) / 2 * PixelWidth, (local.y / halfHeight + 1) / 2 * PixelHeight, local.z);
		}

		/// <summary>
		/// Called by Engine.Frame: clears the GL record, then each enabled camera renders with
		/// Camera.current set: OnPreRender, then OnPostRender on its GameObject.
		/// </summary>
		internal static void RenderAll() {
			GL.Clear();
			foreach (Camera cam in FindObjectsOfType<Camera>()) {
				if (!cam.enabled)
					continue;
				current = cam;
				cam.gameObject.SendMessage("OnPreRender", null, SendMessageOptions.DontRequireReceiver);
				cam.gameObject.SendMessage("OnPostRender", null, SendMessageOptions.DontRequireReceiver);
			}
			current = null;
		}

		private float PixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		private float PixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
		private float HalfTan { get { return Mathf.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f); } }

		private float? _aspect;
	}

	/// <summary>One GL.Begin/End block: its mode and the vertices as they were given.</summary>
	public class GLPrimitive {
		public int Mode;
		public List<Vector3> Vertices = new List<Vector3>();
	}

	/// <summary>Immediate-mode drawing, recorded instead of drawn.</summary>
	public static class GL {
		public const int LINES = 1;
		public const int QUADS = 7;

		/// <summary>The primitives drawn during the last frame's rendering, in order.</summary>
		public static IReadOnlyList<GLPrimitive> Recorded { get { return _recorded; } }

		public static Matrix4x4 modelview { get; set; } = Matrix4x4.identity;

		public static void PushMatrix() { _stack.Push(modelview); }
		public static void PopMatrix() { modelview = _stack.Pop(); }
		public static void LoadIdentity() { modelview = Matrix4x4.identity; }

		/// <summary>The projection only matters to a real renderer (and Unity has no getter for it).</summary>
		public static void LoadOrtho() { }
		public static void LoadProjectionMatrix(Matrix4x4 mat) { }

		public static void Begin(int mode) { _open = new GLPrimitive { Mode = mode }; }

		public static void End() {
			_recorded.Add(_open);
			_open = null;
		}

		public static void Vertex(Vector3 v) { _open.Vertices.Add(v); }

		public static void Vertex3(float x, float y, float z) { Vertex(new Vector3(x, y, z)); }

		/// <summary>Texture coordinates only matter to a real renderer.</summary>
		public static void TexCoord2(float x, float y) { }

		internal static void Clear() {
			_recorded.Clear();
			_stack.Clear();
			_open = null;
			modelview = Matrix4x4.identity;
		}

		private static readonly List<GLPrimitive> _recorded = new List<GLPrimitive>();
		private static readonly Stack<Matrix4x4> _stack = new Stack<Matrix4x4>();
		private static GLPrimitive _open;
	}

	public class Material : Object {
		public Color color { get; set; } = Color.white;

		/// <summary>A material for the named shader (the host makes its materials this way).</summary>
		public Material(string shader) { name = shader; }

		public Material(Material source) {
			name = source.name;
			color = source.color;
		}

		/// <summary>Nothing to activate: always succeeds.</summary>
		public bool SetPass(int pass) { return true; }
	}

	/// <summary>Art is a blank placeholder: a texture is only its name.</summary>
	public class Texture : Object {
	}

	public class RenderTexture : Texture {
		public int width, height;

		public RenderTexture(int width, int height, int depth) {
			this.width = width;
			this.height = height;
		}
	}

	/// <summary>Keeps the material it would draw with.</summary>
	public class Renderer : Component {
		public Material sharedMaterial {
			get { return _material; }
			set {
				_material = value;
				_ownMaterial = false;
			}
		}

		/// <summary>
		/// This renderer's own copy of its material, made on the first read (as in Unity), so
		/// changing it never alters a shared material.
		/// </summary>
		public Material material {
			get {
				if (!_ownMaterial && _material != null) {
					_material = new Material(_material);
					_ownMaterial = true;
				}
				return _material;
			}
		}

		private Material _material;
		// Not copied by Instantiate, so a copy makes its own material on its first read.
		[System.NonSerialized] private bool _ownMaterial;
	}

	/// <summary>Only keeps its values.</summary>
	public class Light : Behaviour {
		public float intensity = 1;
	}

	/// <summary>Legacy particles: only keeps its values.</summary>
	public class ParticleEmitter : Component {
		public bool emit = true;
		public float minSize = 0.1f;
		public float maxSize = 0.1f;
		public Vector3 worldVelocity;
	}

	/// <summary>Editor-only drawing: never drawn in a player, so these do nothing.</summary>
	public static class Gizmos {
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
	}
}

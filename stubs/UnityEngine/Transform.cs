// A plain stand-in of the Unity engine (not the engine itself): Transform, the parent/child
// hierarchy with local and world position, rotation and scale.
using System.Collections.Generic;

namespace UnityEngine {
	public class Transform : Component {
		internal Vector3 lp, ls = Vector3.one;
		internal Quaternion lr = Quaternion.identity;
		internal Transform parentT;
		internal readonly List<Transform> children = new List<Transform>();

		/// <summary>Setting it keeps the world position, rotation and (approximately) scale.</summary>
		public Transform parent {
			get { return parentT; }
			set {
				if (ReferenceEquals(value, parentT)) return;
				Vector3 wp = position, ws = lossyScale;
				Quaternion wr = rotation;
				if ((object)parentT != null) parentT.children.Remove(this);
				parentT = value;
				if ((object)value != null) value.children.Add(this);
				position = wp; rotation = wr;
				if ((object)value != null) { var s = value.lossyScale; ws = new Vector3(Div(ws.x, s.x), Div(ws.y, s.y), Div(ws.z, s.z)); }
				ls = ws;
				go.Refresh();
			}
		}
		static float Div(float a, float b) { return b != 0 ? a / b : a; }

		public Transform root { get { var t = this; while ((object)t.parentT != null) t = t.parentT; return t; } }
		public int childCount => children.Count;

		public Vector3 localPosition { get { return lp; } set { lp = value; } }
		public Quaternion localRotation { get { return lr; } set { lr = value; } }
		public Vector3 localScale { get { return ls; } set { ls = value; } }
		public Vector3 localEulerAngles { get { return lr.eulerAngles; } set { lr = Quaternion.Euler(value); } }

		public Vector3 position {
			get { return (object)parentT == null ? lp : parentT.TransformPoint(lp); }
			set { lp = (object)parentT == null ? value : parentT.InverseTransformPoint(value); }
		}
		public Quaternion rotation {
			get { return (object)parentT == null ? lr : parentT.rotation * lr; }
			set { lr = (object)parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
		}
		public Vector3 eulerAngles => rotation.eulerAngles;
		public Vector3 lossyScale => (object)parentT == null ? ls : Vector3.Scale(parentT.lossyScale, ls);

		/// <summary>A point in this transform's local space to world space.</summary>
		public Vector3 TransformPoint(Vector3 p) {
			var v = lp + lr * Vector3.Scale(ls, p);
			return (object)parentT == null ? v : parentT.TransformPoint(v);
		}
		/// <summary>A world point to this transform's local space.</summary>
		public Vector3 InverseTransformPoint(Vector3 p) {
			var v = Quaternion.Inverse(lr) * (((object)parentT == null ? p : parentT.InverseTransformPoint(p)) - lp);
			return new Vector3(Div(v.x, ls.x), Div(v.y, ls.y), Div(v.z, ls.z));
		}
	}
}

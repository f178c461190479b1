using UnityEngine;

namespace ShipBuilder
{
	/// <summary>
	/// Minimap camera that outlines the main camera's view.
	/// </summary>
    [AddComponentMenu("Camera/Minimap Camera")]
    [RequireComponent(typeof(Camera))]
    public class MinimapCamera : OrderedBehavior
    {
		public int MinimapWidth = 150;
		public int MinimapHeight = 150;
		public Material ViewRectMaterial;

		public void Awake0()
		{
			// Create a render texture of the appropriate size
			camera.targetTexture = new RenderTexture(MinimapWidth, MinimapHeight, 0);

			// Set the aspect ratio of the camera
			camera.aspect = (float)MinimapWidth / MinimapHeight;
		}

		public void OnDestroy()
		{
			// The render texture made in Awake0 goes with the camera.
			Destroy(camera.targetTexture);
		}

		public void OnPostRender()
		{
			// The camera currently rendering (this minimap camera)
			Camera oldCam = Camera.current;
			
			// Passing -z as viewport depth measures from the main camera to the z = 0 plane, so
			// the corners land on that plane.
			float z = Camera.main.transform.position.z;
			
			// Get locations of the 4 corners of the main camera's viewport
			Vector2 bottomLeft = Camera.main.ViewportToWorldPoint(new Vector3(0, 0, -z));
			Vector2 topLeft = Camera.main.ViewportToWorldPoint(new Vector3(0, 1, -z));
			Vector2 topRight = Camera.main.ViewportToWorldPoint(new Vector3(1, 1, -z));
			Vector2 bottomRight = Camera.main.ViewportToWorldPoint(new Vector3(1, 0, -z));
			
			// Load the view rect material
			ViewRectMaterial.SetPass(0);
			
			// Setup the line drawing
			GL.PushMatrix();
			// Using the minimap camera's own matrices draws the world-space corners where that
			// camera sees them.
			GL.LoadProjectionMatrix(oldCam.projectionMatrix);
			GL.modelview = oldCam.worldToCameraMatrix;
			GL.Begin(GL.LINES);

			// Left
			GL.Vertex(bottomLeft);
			GL.Vertex(topLeft);

			// Top
			GL.Vertex(topLeft);
			GL.Vertex(topRight);

			// Right
			GL.Vertex(topRight);
			GL.Vertex(bottomRight);

			// Bottom
			GL.Vertex(bottomRight);
			GL.Vertex(bottomLeft);
			
			// Finish off
			GL.End();
			// Pops the matrix pushed before drawing, so later GL drawing keeps its original
			// matrices.
			GL.PopMatrix();
		}
	}
}

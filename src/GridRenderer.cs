/*
 * Draws a world-space line grid before each render of its camera, clipped to a border rectangle.
 * OnPreRender picks grid spacings from the controller's view size and cross-fades two of them
 * through RenderGrid. RenderGrid tints a copy of LineMaterial for each grid, then draws the
 * optional origin axes and border outline.
 */
using UnityEngine;
using System;

namespace ShipBuilder {
	[AddComponentMenu("Camera/Grid Renderer")]
	public class GridRenderer : MonoBehaviour {
		public CameraController CameraController;
		public Material LineMaterial;
		public Material OriginLineMaterial;
		public Material BorderLineMaterial;
		public int DesiredLinesAcross = 4;
		public int ResolutionIncrementFactor = 2;
		public float LeftBorder = -200;
		public float RightBorder = 200;
		public float BottomBorder = -200;
		public float TopBorder = 200;

		/// <summary>
		/// Copy of LineMaterial whose alpha RenderGrid changes on each pass, so the shared material
		/// keeps its own settings.
		/// </summary>
		private Material _mat;

		public void Awake() {
			_mat = new Material( LineMaterial );
		}

		public void OnDestroy() {
			// Outside play mode Destroy is not allowed, so DestroyImmediate frees the copy there.
			if ( Application.isPlaying )
				UnityEngine.Object.Destroy( _mat );
			else
				UnityEngine.Object.DestroyImmediate( _mat );
		}
		
		public void OnPreRender() {
			float worldSpacing = CameraController.ViewSize * 2 / DesiredLinesAcross;
			// res becomes the smallest power of the factor at or above worldSpacing. For example,
			// ViewSize 10, four lines across and factor 2 give a spacing of 5 and res 8, so
			// spacing 4 is drawn at alpha 0.75 and spacing 8 at 0.25.
			int res = 1;
			while ( worldSpacing > res )
				res *= ResolutionIncrementFactor;
			float higherResSpacing = (float)res / ResolutionIncrementFactor;
			float lowerResSpacing = res;
			float lowerResAlpha = Mathf.Lerp( 1f, 0f, ( worldSpacing - higherResSpacing ) / 
																  ( lowerResSpacing - higherResSpacing ) );
			// At res 1 the finer spacing would be 0 in integer division, so a single grid is drawn
			// at full alpha.
			if ( res == 1 )
				RenderGrid( 1, 1f );
			else {
				RenderGrid( res / ResolutionIncrementFactor, lowerResAlpha );
				RenderGrid( res, 1f - lowerResAlpha );
			}
		}

		private void RenderGrid( int resolution, float alpha ) {
			Camera cam = Camera.current; // For clarity
			
			Rect view = new Rect( 
				cam.transform.position.x - CameraController.ViewSize * cam.aspect, 
				cam.transform.position.y - CameraController.ViewSize, 
				CameraController.ViewSize * 2 * cam.aspect, 
				CameraController.ViewSize * 2
			);

			// Clamping keeps the lines from extending past the border.
			if ( view.xMin < LeftBorder )
				view.xMin = LeftBorder;
			if ( view.xMax > RightBorder )
				view.xMax = RightBorder;
			if ( view.yMin < BottomBorder )
				view.yMin = BottomBorder;
			if ( view.yMax > TopBorder )
				view.yMax = TopBorder;
	
			Color col = LineMaterial.color;
			col.a *= alpha;
			_mat.color = col;
			_mat.SetPass(0);

			GL.PushMatrix();
			GL.LoadProjectionMatrix( cam.projectionMatrix );
			GL.modelview = cam.worldToCameraMatrix;
			
			GL.Begin( GL.LINES );
			
			// Starting at a multiple of resolution keeps the lines fixed in world space as the
			// camera moves.
			for ( int y = (int)(view.yMin / resolution) * resolution; y < view.yMax; y += resolution ) {
				GL.Vertex3( view.xMin, y, 0f );
				GL.Vertex3( view.xMax, y, 0f );
			}
			for ( int x = (int)(view.xMin / resolution) * resolution; x < view.xMax; x += resolution ) {
				GL.Vertex3( x, view.yMin, 0f );
				GL.Vertex3( x, view.yMax, 0f );
			}

			GL.End();

			if ( OriginLineMaterial != null ) {
				OriginLineMaterial.SetPass(0);
			
				GL.Begin( GL.LINES );
			
				GL.Vertex3( view.xMin, 0, 0f );
				GL.Vertex3( view.xMax, 0, 0f );
				GL.Vertex3( 0, view.yMin, 0f );
				GL.Vertex3( 0, view.yMax, 0f );
		
				GL.End();
			}

			if ( BorderLineMaterial != null ) {
				BorderLineMaterial.SetPass(0);
			
				GL.Begin( GL.LINES );
			
				// GL.LINES takes vertex pairs, so each border side is its own segment.
				GL.Vertex3( LeftBorder, BottomBorder, 0f );
				GL.Vertex3( LeftBorder, TopBorder, 0f );
				GL.Vertex3( LeftBorder, TopBorder, 0f );
				GL.Vertex3( RightBorder, TopBorder, 0f );
				GL.Vertex3( RightBorder, TopBorder, 0f );
				GL.Vertex3( RightBorder, BottomBorder, 0f );
				GL.Vertex3( RightBorder, BottomBorder, 0f );
				GL.Vertex3( LeftBorder, BottomBorder, 0f );
		
				GL.End();
			}

			GL.PopMatrix();
		}
	}

}

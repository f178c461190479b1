/*
 * Draws the Background material as one screen-filling quad just before this camera renders its
 * scene.
 */
using UnityEngine;

namespace ShipBuilder
{
    [AddComponentMenu("Camera/Background Renderer")]
    public class BackgroundRenderer : MonoBehaviour
    {
        public Material Background;

        public void OnPreRender()
        {
            Background.SetPass(0);

            GL.PushMatrix();
            // LoadOrtho maps 0..1 onto the viewport, so the unit quad with matching texture
            // coordinates covers it exactly.
            GL.LoadOrtho();
            GL.LoadIdentity();

            GL.Begin(GL.QUADS);
            {
                GL.TexCoord2(0, 0);
                GL.Vertex3(0, 0, 0);

                GL.TexCoord2(0, 1);
                GL.Vertex3(0, 1, 0);

                GL.TexCoord2(1, 1);
                GL.Vertex3(1, 1, 0);

                GL.TexCoord2(1, 0);
                GL.Vertex3(1, 0, 0);
            }
            GL.End();

            GL.PopMatrix();
        }
    }

}

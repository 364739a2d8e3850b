/*
 * Draws a TV-style vignette camera effect by passing each rendered frame through a shader material
 * with Size and Offset as its parameters, or by copying the frame unchanged once Offset reaches 1.
 */
using System;
using UnityEngine;

namespace Colorful
{
    [ExecuteInEditMode]
    [AddComponentMenu("Colorful FX/Camera Effects/TV Vignette")]
    [HelpURL("http://www.docs.example/colorful/doc/camera-effects/tv-vignette.html")]
    public class TVVignette : BaseEffect
    {
        [Min(0.0f)]
        public float Size = 25f;

        [Range(0.0f, 1f)]
        public float Offset = 0.2f;

        protected override void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            if (Offset >= 1f)
            {
                Graphics.Blit(source, destination);
                return;
            }

            // Both settings go in one vector, with x as Size and y as Offset.
            Material.SetVector("_Params", new Vector2(Size, Offset));
            Graphics.Blit(source, destination, Material);
        }

        protected override string GetShaderName()
        {
            return "Hidden/Colorful/TV Vignette";
        }
    }
}

/*
 * Image effect that passes its Amount blend factor to the Bleach Bypass shader, or copies the
 * frame unchanged when Amount is not positive.
 */
using UnityEngine;

namespace Colorful
{
    /// <summary>
	/// The Bleach Bypass Colorful effect.
	/// </summary>
	[HelpURL("http://www.thomashourdel.com/colorful/doc/color-correction/bleach-bypass.html")]
    [ExecuteInEditMode]
    [AddComponentMenu("Colorful FX/Color Correction/Bleach Bypass")]
    public class BleachBypass : BaseEffect
    {
        [Range(0.0f, 1.0f), Tooltip("Blending factor.")]
        public float Amount = 1.0f;

        protected override void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            // At zero the shader would have no visible effect, so the frame is copied directly and
            // the material is never used.
            if (Amount <= 0f)
            {
                Graphics.Blit(source, destination);
                return;
            }

            Material.SetFloat("_Amount", Amount);

            Graphics.Blit(source, destination, Material);
        }

        protected override string GetShaderName()
        {
            string result = "Hidden/Colorful/Bleach Bypass";
            return result;
        }
    }
}

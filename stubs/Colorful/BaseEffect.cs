// Stands in for Colorful FX: BaseEffect, the base of src/Colorful's effects, and Levels. No
// camera renders here, so OnRenderImage is never called and nothing is drawn.
using UnityEngine;

namespace Colorful
{
    public abstract class BaseEffect : MonoBehaviour
    {
        Material material;

        /// <summary>The effect's material, made on first use from the shader GetShaderName names.</summary>
        protected Material Material => material ? material : material = new Material(Shader.Find(GetShaderName()));

        protected abstract void OnRenderImage(RenderTexture source, RenderTexture destination);

        protected abstract string GetShaderName();
    }

    public class Levels : BaseEffect
    {
        protected override void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            Graphics.Blit(source, destination);
        }

        protected override string GetShaderName() => "Hidden/Colorful/Levels";
    }
}

/*
 * A text element exposing its shared material, a canvas rebuild hook and its instance ID.
 */
namespace TMPro
{
   public interface ITextElement
   {
       UnityEngine.Material sharedMaterial { get;}
       void Rebuild(UnityEngine.UI.CanvasUpdate update);
       int GetInstanceID();
   }
}

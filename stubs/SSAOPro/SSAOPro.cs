// Stands in for SSAO Pro: the camera's ambient occlusion effect, which draws nothing here.
public class SSAOPro : UnityEngine.MonoBehaviour
{
}

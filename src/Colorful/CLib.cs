using UnityEngine;

namespace Colorful
{
    /// <summary>
	/// This class only purpose to extend Mathf to be more complete.
	/// </summary>
    public static class CLib
    {
        public const float PI_2 = 1.57079637f;
        public const float PI2 = 6.28318548f;

        public static float Frac(float f)
        {
            float num = f - Mathf.Floor(f);
            return num;
        }

        /// <summary>
		/// Returns true if color space in the project settings is Linear.
		/// </summary>
		public static bool IsLinearColorSpace()
        {
            return (QualitySettings.activeColorSpace == ColorSpace.Linear);
        }

        public static bool Approximately(float source, float about, float range = 0.0001f)
        {
            bool result = Mathf.Abs(source - about) < range;
            return result;
        }
    }

    /// <summary>
	/// It can be used on a slidebar in the inspector to have the minimum
	/// of it fix on a define point.
	/// </summary>
    public sealed class MinAttribute : PropertyAttribute
    {
        public readonly float Min;
        public MinAttribute(float min)
        {
            Min = min;
        }
    }
}

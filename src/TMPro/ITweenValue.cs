using UnityEngine;


namespace TMPro
{
	/// <summary>
	/// Internal interface used to animate some common font / material properties.
	/// </summary>
	internal interface ITweenValue
	{
	    /// <summary>
	    /// Function is use to set the value of the property (Important the set value to square of the desired final value).
	    /// </summary>
	    /// <param name="floatPercentage">Percentage represented in float format 0 to 1.0.</param>
	    void TweenValue(float floatPercentage);

	    /// <summary>
	    /// Should the tween continue despite any changes in the Time.Scale.
	    /// </summary>
	    /// <returns></returns>
	    bool ignoreTimeScale { get; }

	    /// <summary>
	    /// The duration of the tween animation.
	    /// </summary>
	    /// <returns></returns>
	    float duration { get; }

	    /// <summary>
	    /// Function that can be used to ensure the tween is is valid and should continue.
	    /// </summary>
	    /// <returns></returns>
	    bool ValidTarget();
	}
}

using System;

/// <summary>
/// Position along a spline is kept as a segment index plus a local time t in the range 0 to 1.
/// </summary>
[Serializable]
public class SplineTraveler<T> where T : class
{
    public SplineTraveler(CatmullRomSpline<T> spline)
    {
        s = spline;
        Reset();
    }

    public CatmullRomSpline<T> GetSpline()
    {
        return s;
    }

    /// <summary>
    /// Resets the position down the spline back to the start
    /// </summary>
    public void Reset()
    {
        t = 0.0;
        // Starts at segment 1 because point 0 is only a tangent handle.
        controlPoint = 1;
    }

    /// <summary>
    /// Gets the position down the current spline segement
    /// </summary>
    /// <returns></returns>
    public UnityEngine.Vector3 GetPosition()
    {
        return s.GetPosition(controlPoint, (float)t);
    }

    /// <summary>
    /// Gets the forward vector down the current spline segement
    /// </summary>
    /// <returns></returns>
    public UnityEngine.Vector3 GetForward()
    {
        // Finite difference along the curve. Near t=1 it samples just past the segment end, which
        // the formula extrapolates smoothly.
        var forward = s.GetPosition(controlPoint, (float)t + 0.001f) -
                      s.GetPosition(controlPoint, (float)t);
        return forward.normalized;
    }
    public void SetTime(double time)
    {
        t = time;
    }

    /// <summary>
    /// Returns the time down the current spline segement
    /// </summary>
    /// <returns></returns>
    public double GetTime()
    {
        return t;
    }

    /// <summary>
    /// Sets the internal control point
    /// </summary>
    /// <param name="cPoint"></param>
    public void SetControlPoint(int cPoint)
    {
        controlPoint = cPoint;
    }

    /// <summary>
    /// Gets the current internal control point
    /// </summary>
    /// <returns></returns>
    public int GetControlPoint()
    {
        return controlPoint;
    }

    /// <summary>
    /// Returns the last usable control point
    /// </summary>
    /// <returns></returns>
    public SplineControlPoint<T> GetLastControlPoint()
    {
        return s.GetControlPoint(s.LastUsefulControlPointIndex());
    }

    /// <summary>
    /// Travels along the spline for a certain distance.
    /// </summary>
    /// <param name="distance"></param>
    /// <param name="step"></param>
    /// <returns></returns>
    public UnityEngine.Vector3 Travel(double distance, double step = 0.01)
    {
        // Samples the curve in parameter steps and adds up chord lengths, so the distance is
        // approximate and depends on step.
        double dist = 0.0f;
        var lastPos = s.GetPosition(controlPoint, (float)t);
        var pos = lastPos;

        while (dist < distance)
        {
            t += step;
            if (t > 1.0)
            {
                // Keeps the leftover time when crossing into the next segment, so no parameter
                // distance is lost.
                t = t - 1.0;
                controlPoint += 1;
            }

            // Clamps to the end of the last usable segment. AtEnd checks for exactly this state, t
            // == 1.0 on segment LastUseful-1.
            if (controlPoint >= s.LastUsefulControlPointIndex())
            {
                controlPoint = s.LastUsefulControlPointIndex() - 1;
                t = 1.0;
                pos = s.GetPosition(controlPoint, (float)t);
                break;
            }

            pos = s.GetPosition(controlPoint, (float)t);
            var diff = UnityEngine.Vector3.Distance(lastPos, pos);
            dist += diff;
            if (dist >= distance)
            {
                var overshoot = dist - distance;
                // Steps t back by the overshot fraction of the last step, assuming speed is
                // constant within one step. Example: diff 0.4 with overshoot 0.1 moves t back by a
                // quarter of the step.
                t -= overshoot / diff * step;
                pos = s.GetPosition(controlPoint, (float)t);
            }

            lastPos = pos;
        }

        return pos;
    }

    /// <summary>
    /// Computes the roughly distance between two points down the spline with an accuracy of Step
    /// </summary>
    /// <param name="distance"></param>
    /// <param name="step"></param>
    /// <returns></returns>
    public double TravelDist(double distance, double step = 0.01)
    {
        // Same walk as Travel but without the overshoot correction, so the result can pass
        // distance by up to one chord.
        double dist = 0.0f;
        var lastPos = s.GetPosition(controlPoint, (float)t);
        var loopIndex = 0;

        while (dist < distance)
        {
            t += step;

            if (t > 1.0)
            {
                t = t - 1.0;
                controlPoint += 1;
            }

            if (controlPoint >= s.LastUsefulControlPointIndex())
            {
                controlPoint = s.LastUsefulControlPointIndex() - 1;
                t = 1.0;
                break;
            }

            var pos = s.GetPosition(controlPoint, (float)t);
            dist += UnityEngine.Vector3.Distance(lastPos, pos);
            lastPos = pos;
            loopIndex++;
        }

        return dist;
    }

    /// <summary>
    /// Gets the next control point after the current control point
    /// </summary>
    /// <returns></returns>
    public SplineControlPoint<T> NextControlPoint()
    {
        return s.GetControlPoint(controlPoint + 1);
    }

    /// <summary>
    /// Returns true if the traveller is at the end of the spline
    /// </summary>
    /// <returns></returns>
    public bool AtEnd()
    {
        // Exact double compare is valid because the end clamp assigns 1.0 directly.
        return controlPoint == s.LastUsefulControlPointIndex() - 1 && t == 1.0;
    }

    #region Private Variables

    private int controlPoint;
    private double t;
    private CatmullRomSpline<T> s;

    #endregion


}

using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Catmull-Rom curve through a list of control points. Segment i runs from point i to point i+1 and
/// also reads points i-1 and i+2. So an open spline needs at least four points, and its first and
/// last two points only shape the curve.
/// </summary>
[Serializable]
public class CatmullRomSpline<T> where T : class
{
    /// <summary>
    /// Returns a list of all Control Points defined for the spline.
    /// </summary>
    public List<SplineControlPoint<T>> controlPointsList = new List<SplineControlPoint<T>>();

    /// <summary>
    /// Is Looping?
    /// </summary>
    public bool isLooping = true;

    /// <summary>
    /// The looping argument is ignored. A spline built here always starts non-looping until
    /// isLooping is set directly.
    /// </summary>
    public CatmullRomSpline(bool looping)
    {
        isLooping = false;
        // This traveler is shared scratch state for splitting and distance estimates. Calls that
        // use it overwrite its position, so they must not overlap.
        internalSplineTraveler = new SplineTraveler<T>(this);
    }

    /// <summary>
    /// Completely clears all control points from the spline.
    /// </summary>
    public void ClearControlPoints()
    {
        controlPointsList.Clear();
    }

    /// <summary>
    /// Adds a new Control Point at position Pos 
    /// </summary>
    /// <param name="pos"></param>
    /// <param name="data"></param>
    /// <param name="At"></param>
    public void AddControlPoint(Vector3 pos, T data = null, int At = -1)
    {
        // -1 means append. Any other value inserts before that index and shifts later points up,
        // which moves segment numbering held by travelers.
        if (At != -1)
        {
            controlPointsList.Insert(At, new SplineControlPoint<T>(pos, data));
        }
        else
        {
            controlPointsList.Add(new SplineControlPoint<T>(pos, data));
        }
    }
    
    /// <summary>
    /// Returns the index of the control point
    /// </summary>
    /// <param name="controlPoint"></param>
    /// <returns></returns>
    public int FindControlPointIndex(SplineControlPoint<T> controlPoint)
    {
        return controlPointsList.FindIndex(ptn => controlPoint == ptn);
    }

    /// <summary>
    /// Valid if there are enough control points
    /// </summary>
    /// <returns></returns>
    public bool Valid()
    {
        // Four points give one drawable segment: point 0 and point 3 act only as tangent handles.
        return controlPointsList.Count >= 4;
    }

    /// <summary>
    /// Returns last valid Control Point index
    /// </summary>
    /// <returns></returns>
    public int LastUsefulControlPointIndex()
    {
        // With 6 points this returns 4. Travelers stop at segment 3, between points 3 and 4,
        // because segment 4 would need point 6.
        return controlPointsList.Count - 2;
    }

    /// <summary>
    /// Returns a control point at a given index in the list
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public SplineControlPoint<T> GetControlPoint(int index)
    {
        return controlPointsList[index];
    }

    /// <summary>
    /// Splits the spline control points to that each segment goes approx Length along the curve, starting at startControlPoint, and ending at the next control point
    /// </summary>
    /// <param name="startControlPoint"></param>
    /// <param name="length"></param>
    public void SplitSplineIntoLengthSegments(int startControlPoint, float length)
    {
        // Walks segment startControlPoint in steps of length and collects the positions before
        // inserting anything. Inserting during the walk would shift the segment being measured.
        newPoints.Clear();

        internalSplineTraveler.SetControlPoint(startControlPoint);
        internalSplineTraveler.SetTime(0.0);

        while (true)
        {
            var position = internalSplineTraveler.Travel(length);

            // Stops once the walk leaves the starting segment or reaches the spline end, so only
            // points inside that one segment are kept.
            if (internalSplineTraveler.AtEnd() || internalSplineTraveler.GetControlPoint() != startControlPoint)
                break;

            newPoints.Add(position);
        }

        if (newPoints.Count > 0)
        {
            // Drops the last sample, which lies closest to the next existing control point. This
            // avoids a very short final sub-segment.
            newPoints.RemoveAt(newPoints.Count - 1);
        }

        foreach (var point in newPoints)
        {
            // Each insert goes right after the previous one, so points keep their order along the
            // curve. Example: start 2 with samples A and B gives 2, A at 3, B at 4, then the old
            // point 3 at 5.
            startControlPoint++;

            AddControlPoint(point, null, startControlPoint);
        }
    }

    /// <summary>
    /// Displayed the spline in a Catmull Rom format
    /// </summary>
    /// <param name="pos"></param>
    public void DisplayCatmullRomSpline(int pos)
    {
        var p0 = (Vector3)controlPointsList[ClampListPos(pos - 1)].pos;
        var p1 = (Vector3)controlPointsList[pos].pos;
        var p2 = (Vector3)controlPointsList[ClampListPos(pos + 1)].pos;
        var p3 = (Vector3)controlPointsList[ClampListPos(pos + 2)].pos;

        var lastPos = Vector3.zero;

        // Float step of 0.01 may stop short of 1, so the closing line to p2 below finishes the
        // segment.
        for (var t = 0.0f; t < 1.0f; t += 0.01f)
        {
            var newPos = ReturnCatmullRom(t, p0, p1, p2, p3);

            if (t == 0.0f)
            {
                lastPos = newPos;
                continue;
            }

            Gizmos.DrawLine(lastPos, newPos);
            lastPos = newPos;
        }

        Gizmos.DrawLine(lastPos, p2);
    }

    /// <summary>
    /// Return the position at point t
    /// </summary>
    /// <param name="pos"></param>
    /// <param name="t"></param>
    /// <returns></returns>
    public Vector3 GetPosition(int pos, float t)
    {
        var p0 = (Vector3)controlPointsList[ClampListPos(pos - 1)].pos;
        var p1 = (Vector3)controlPointsList[pos].pos;
        var p2 = (Vector3)controlPointsList[ClampListPos(pos + 1)].pos;
        var p3 = (Vector3)controlPointsList[ClampListPos(pos + 2)].pos;

        var newPos = ReturnCatmullRom(t, p0, p1, p2, p3);

        return newPos;
    }

    /// <summary>
    /// Wraps neighbour indices so the first and last segments can read past the list ends. With 5
    /// points, -1 becomes 4, 5 becomes 0 and 6 becomes 1. Larger overshoots are not wrapped.
    /// </summary>
    private int ClampListPos(int pos)
    {
        if (pos < 0)
        {
            pos = controlPointsList.Count - 1;
        }

        if (pos > controlPointsList.Count)
        {
            pos = 1;
        }
        else if (pos > controlPointsList.Count - 1)
        {
            pos = 0;
        }

        return pos;
    }

    /// <summary>
    /// Uniform Catmull-Rom: t=0 returns p1 and t=1 returns p2. p0 and p3 only set the tangents.
    /// </summary>
    public Vector3 ReturnCatmullRom(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
    {
        var a = 0.5f * (2f * p1);
        var b = 0.5f * (p2 - p0);
        var c = 0.5f * (2f * p0 - 5f * p1 + 4f * p2 - p3);
        var d = 0.5f * (-p0 + 3f * p1 - 3f * p2 + p3);

        var pos = a + (b * t) + (c * (t * t)) + (d * (t * t * t));

        return pos;
    }
    /// <summary>
    /// Rough estimate, takes sample at a coarse spline resolution and travels along the spline until a maximum distance is reached or the traveller reaches the end of the spline
    /// </summary>
    /// <param name="traveler"></param>
    /// <param name="maxCheckDistance"></param>
    /// <returns></returns>
    public float RoughDistanceToEnd(SplineTraveler<object> traveler, float maxCheckDistance)
    {
        // Copies the caller's position into the internal traveler so the caller's own traveler is
        // not moved.
        internalSplineTraveler.SetControlPoint(traveler.GetControlPoint());
        internalSplineTraveler.SetTime(traveler.GetTime());

        // A coarse step of 0.1 means ten samples per segment. The result never exceeds the cap by
        // more than one sample, and it is shorter if the end is reached.
        var dist = (float)internalSplineTraveler.TravelDist(maxCheckDistance, 0.1);

        return dist;
    }

    public void DrawGizmo()
    {
        Gizmos.color = Color.black;

        for (var i = 0; i < controlPointsList.Count; i++)
        {
            Gizmos.DrawWireSphere((Vector3)controlPointsList[i].pos, 0.3f);
        }

        for (var i = 0; i < controlPointsList.Count; i++)
        {
            // Open splines skip the segments that have no real neighbour points on both sides.
            if ((i == 0 || i == controlPointsList.Count - 2 || i == controlPointsList.Count - 1) && !isLooping)
            {
                continue;
            }

            DisplayCatmullRomSpline(i);
        }
    }

    #region Private Variables

    private SplineTraveler<T> internalSplineTraveler;
    private List<Vector3> newPoints = new List<Vector3>(5);

    #endregion
}

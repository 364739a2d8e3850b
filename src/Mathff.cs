/*
 * Static math helpers for the game. They convert a world point to canvas coordinates, test a ray
 * against a sphere, interpolate a cubic Hermite curve, find the axis and angle between two
 * directions, normalize quaternions, and test points against a unit box given by a Transform. The
 * methods keep no state and are independent, except that ClosestPointOnBox calls BoxContains.
 */
using UnityEngine;

public static class Mathff
{

    /// <summary>
    /// Sizing comes from the GameUI canvas's RectTransform. Viewport coordinates run from 0 to 1,
    /// so scaling by the canvas size and subtracting half of it gives a position centred on the
    /// canvas middle: on a 1920x1080 canvas, viewport (0.75, 0.5) becomes (480, 0).
    /// </summary>
    public static Vector2 WorldPosToScreen(Vector3 worldpoint, RectTransform CanvasRect)
    {
        CanvasRect = GameUI.inst.GetComponent<RectTransform>();

        var ScreenPoint = Camera.main.WorldToViewportPoint(worldpoint);
        Vector2 ViewportPosition = ScreenPoint;
        Vector2 WorldObject_ScreenPosition = new Vector2(
            ((ViewportPosition.x * CanvasRect.sizeDelta.x) - (CanvasRect.sizeDelta.x * 0.5f)),
            ((ViewportPosition.y * CanvasRect.sizeDelta.y) - (CanvasRect.sizeDelta.y * 0.5f)));
        return WorldObject_ScreenPosition;
    }

    public static float Sqr(float a)
    {
        return a * a;
    }

    /// <summary>
    /// Solves |o + t d - c|^2 = r^2 as a quadratic in t with a leading coefficient of 1, which
    /// holds because a Unity Ray keeps its direction normalized. Only the discriminant b^2 - 4c is
    /// tested, and a tangent ray, where it equals 0, counts as a miss.
    /// </summary>
    public static bool RaySphereIntersect(Ray r, Vector3 center, float radius)
    {
        Vector3 RayOriginRelative = r.origin - center;

        float b = 2.0f * ((r.direction.x * RayOriginRelative.x) + (r.direction.y * RayOriginRelative.y) + (r.direction.z * RayOriginRelative.z));

        float c = Vector3.Dot(RayOriginRelative, RayOriginRelative) - (radius * radius);

        float d = b * b - 4 * c;
        if (d > 0)
            return true;
        return false;
    }

    // Function to get hermite interpolation between a-b-c-d
    public static Vector3 HermiteSpline(Vector3 A, Vector3 B, Vector3 C, Vector3 D, float t)
    {
        float tt = t * t;
        float ttt = t * t * t;
        
        // The four weights are the cubic Hermite basis, so A and C are the endpoints and B and D
        // the tangents at them. At t = 1 the weights are 0, 0, 1, 0 and C is returned; at t = 0 A
        // is returned.
        Vector3 final = A *(2 * ttt - 3 * tt + 1) + B*(ttt - 2*tt + t) + C*(-2*ttt + 3*tt) + D*(ttt-tt);
        return final;
    }

    /// <summary>
    /// Keeps only the largest-magnitude component, as a signed unit axis. Comparisons are strict,
    /// so ties fall through to z: (1, 1, 0) gives (0, 0, -1), because z is 0 and not above 0.
    /// </summary>
    internal static Vector3 GetPrimaryAxis(Vector3 v)
    {
        float xAbs = Mathf.Abs(v.x);
        float yAbs = Mathf.Abs(v.y);
        float zAbs = Mathf.Abs(v.z);

        if (xAbs > yAbs && xAbs > zAbs)
        {
            return new Vector3(v.x > 0 ? 1 : -1, 0, 0);
        }
        if (yAbs > xAbs && yAbs > zAbs)
        {
            return new Vector3(0, v.y > 0 ? 1 : -1, 0);
        }
        return new Vector3(0, 0, v.z > 0 ? 1 : -1);
    }
    public static Vector3 Min(Vector3 a, Vector3 b)
    {
        return new Vector3(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Min(a.z, b.z));
    }
    public static Vector3 Max(Vector3 a, Vector3 b)
    {
        return new Vector3(Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y), Mathf.Max(a.z, b.z));
    }

    public static void ToAngleAxis(Vector3 a, Vector3 b, out float angle, out Vector3 axis)
    {
        // Treats a and b as unit vectors, so d is the cosine and w the sine of the angle between
        // them. The angle is returned in radians.
        float d = Vector3.Dot(a, b);
        var crossDir = Vector3.Cross(a, b);
        float w = crossDir.magnitude; 

        if (w <= 0.01f) 
        {               // they are parallel
            // if same dir, then angle is 0 and axis is undefined (set to left by convention)
            // otherwise angle is 180 degrees and axis can be any axis perpendicular to a
            if (d > 0f)
            {
                angle = 0f;
                axis = Vector3.up;
            }
            else
            {
                angle = Mathf.PI; // 180 degrees
                var tmpAxis = Vector3.Cross(a, Vector3.up);
                axis = Vector3.Cross(tmpAxis, a);
            }
        }
        else
        {               // axis is cross product, angle is computed from the d and the length of cross, which we reuse for the axis
            axis = crossDir / w; // normalizing the axis
            angle = Mathf.Asin(Mathf.Clamp01(w)); // see http://en.wikipedia.org/wiki/File:Trigonometry-triangle.svg#Sine. "Hypotenusa = 1"
            // handling the case when original angle is greater than pi
            if (d < 0f) // cos(angle) < 0
                angle = Mathf.PI - angle;
        }
    }

    /// <summary>
    /// Quaternions with a squared length below 0.0001 become identity rather than being divided by
    /// a tiny length. q is a struct copy, so the caller's value is unchanged.
    /// </summary>
    public static Quaternion Normalized(Quaternion q)
    {
        float d = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
        if (d >= 0.0001f)
        {
            float num = 1f / Mathf.Sqrt(d);
            q.x *= num;
            q.y *= num;
            q.z *= num;
            q.w *= num;
            return q;
        }
        return Quaternion.identity;
    }

    /// <summary>
    /// Works in the box's local space, where the box spans -0.5 to 0.5 on each axis. Points exactly
    /// on a face count as inside.
    /// </summary>
    public static bool BoxContains(Transform box, Vector3 Loc)
    {
        //Going to assume that the box BoxExtent is just Vector3.one

        Vector3 localLoc = box.InverseTransformPoint(Loc);
        var max = 0.5f;

        if (localLoc.x > max || localLoc.x < -max)
        {
            return false;
        }
        else if (localLoc.y > max || localLoc.y < -max)
        {
            return false;
        }
        else if (localLoc.z > max || localLoc.z < -max)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// An outside point is clamped onto the box. An inside point is moved to its nearest face, with
    /// ties preferring x, then y, then z: local (0.4, 0, 0.1) lands on (0.5, 0, 0.1). The result is
    /// converted back to world space.
    /// </summary>
    public static Vector3 ClosestPointOnBox(Transform box, Vector3 Loc)
    {
        //Going to assume that the box BoxExtent is just Vector3.one
        Vector3 localLoc = box.InverseTransformPoint(Loc);
        const float max = 0.5f;
        if (BoxContains(box, Loc))
        {
            var distM0 = Mathf.Abs(max - localLoc.x);
            var distMN0 = Mathf.Abs(-max - localLoc.x);
            var distMMin0 = Mathf.Min(distM0, distMN0);

            var distM1 = Mathf.Abs(max - localLoc.y);
            var distMN1 = Mathf.Abs(-max - localLoc.y);
            var distMMin1 = Mathf.Min(distM1, distMN1);

            var distM2 = Mathf.Abs(max - localLoc.z);
            var distMN2 = Mathf.Abs(-max - localLoc.z);
            var distMMin2 = Mathf.Min(distM2, distMN2);

            if (distMMin0 <= distMMin1 && distMMin0 <= distMMin2)
            {
                localLoc.x = (distM0 < distMN0) ? max : (-max);
            }
            else if (distMMin1 <= distMMin0 && distMMin1 <= distMMin2)
            {
                localLoc.y = (distM1 < distMN1) ? max : (-max);
            }
            else if (distMMin2 <= distMMin0 && distMMin2 <= distMMin1)
            {
                localLoc.z = (distM2 < distMN2) ? max : (-max);
            }
        }
        else
        {
            localLoc.x = Mathf.Clamp(localLoc.x, -max, max);
            localLoc.y = Mathf.Clamp(localLoc.y, -max, max);
            localLoc.z = Mathf.Clamp(localLoc.z, -max, max);
        }
        return box.TransformPoint(localLoc);
    }
}

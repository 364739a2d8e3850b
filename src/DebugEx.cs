using UnityEngine;

public static class DebugEx
{

    static public void DrawArrow(Vector3 start, Vector3 end, Color color, float duration = -1f)
    {
        if (!Application.isEditor) return; // no debug visuals in builds so no need to execute these lines

        Debug.DrawLine(start, end, color, duration);

        // The arrowhead arms are 10% of the shaft length. Their side direction comes from a cross
        // product with world up, so it has zero length when the arrow is vertical.
        float size = (end - start).magnitude;
        Vector3 fwd = (end - start).normalized;
        Vector3 right = Vector3.Cross(fwd, Vector3.up).normalized;

        float sizeO10 = size * 0.1f;
        Debug.DrawLine(end, end - fwd * sizeO10 + right * sizeO10, color, duration);
        Debug.DrawLine(end, end - fwd * sizeO10 - right * sizeO10, color, duration);
    }

    static public void DrawBox(Vector3 min, Vector3 max)
    {
        if (!Application.isEditor) return; // no debug visuals in builds so no need to execute these lines

        // Draws the three edges leaving each of the two opposite corners, 6 of the box's 12 edges.
        // This assumes the swizzle helpers keep only the named axes.
        Debug.DrawLine(min, min.xz() + max.yv());
        Debug.DrawLine(min, min.yz() + max.xv());
        Debug.DrawLine(min, min.xy() + max.zv());

        Debug.DrawLine(max, max.xz() + min.yv());
        Debug.DrawLine(max, max.yz() + min.xv());
        Debug.DrawLine(max, max.xy() + min.zv());
    }

    static public void DrawCircle(Vector3 Loc, float Radius, Color color, Vector3 up, Vector3 fwd, float segments = 16,
        float duration = -1.0f)
    {
        if (!Application.isEditor) return; // no debug visuals in builds so no need to execute these lines

        // segments is a float, so a fractional value draws one extra partial step past 360
        // degrees.
        for (int i = 0; i < segments; ++i)
        {
            float ang1 = (float) i / segments * 360f;
            float ang2 = (float) (i + 1) / segments * 360f;

            Vector3 axis1 = Quaternion.AngleAxis(ang1, up)*fwd;
            Vector3 axis2 = Quaternion.AngleAxis(ang2, up)*fwd;

            Vector3 p1 = Loc + axis1 * Radius;
            Vector3 p2 = Loc + axis2 * Radius;
            Debug.DrawLine(p1, p2, color, duration);
        }
    }
    static public void DrawSphere(Vector3 Loc, float Radius, Color color, float segments = 16, float duration = -1.0f)
    {
        if (!Application.isEditor) return; // no debug visuals in builds so no need to execute these lines

        // Three circles, one in each axis plane, give a wire sphere.
        DrawCircle(Loc, Radius, color, Vector3.up, Vector3.forward, segments, duration);
        DrawCircle(Loc, Radius, color, Vector3.forward, Vector3.right, segments, duration);
        DrawCircle(Loc, Radius, color, Vector3.up, Vector3.right, segments, duration);
    }
}

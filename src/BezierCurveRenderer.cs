using UnityEngine;

/// <summary>
/// Draws a cubic Bezier curve, the ties and slurs between two notes, as a line of points in a
/// LineRenderer.
/// </summary>
public static class BezierCurveRenderer
{
    /// <summary>
    /// The curve runs from start_point to end_point, pulled by the two control points, in
    /// `segments` straight pieces (segments + 1 points, world space). Its width goes from
    /// start_width at the start through middle_width halfway to end_width at the end, so a slur
    /// is thin at the notes and thick in the middle.
    /// </summary>
    public static GameObject CreateBezierCurve(Vector3 start_point, Vector3 end_point, Vector3 control_point1, Vector3 control_point2, int segments, float start_width, float middle_width, float end_width, Color color)
    {
        if (segments < 1) segments = 1;

        GameObject curve_gobj = new GameObject("BezierCurve");
        LineRenderer line_renderer = curve_gobj.AddComponent<LineRenderer>();
        line_renderer.useWorldSpace = true;

        line_renderer.positionCount = segments + 1;
        for (int i = 0; i <= segments; i++)
        {
            float t = (float)i / segments;
            line_renderer.SetPosition(i, get_bezier_point(t, start_point, control_point1, control_point2, end_point));
        }

        line_renderer.startWidth = start_width;
        line_renderer.endWidth = end_width;
        line_renderer.widthMultiplier = 1f;
        line_renderer.widthCurve = new AnimationCurve(new Keyframe(0f, start_width), new Keyframe(0.5f, middle_width), new Keyframe(1f, end_width));

        line_renderer.material = new Material(Shader.Find("Sprites/Default"));
        JUtilities.set_object_lineRenderer_color(curve_gobj, color);

        return curve_gobj;
    }

    /// <summary>
    /// The point at t (0 = p0, 1 = p3) of the cubic Bezier curve p0, p1, p2, p3.
    /// </summary>
    public static Vector3 get_bezier_point(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
    {
        float u = 1f - t;
        return (u * u * u) * p0 + (3f * u * u * t) * p1 + (3f * u * t * t) * p2 + (t * t * t) * p3;
    }
}

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Padronizando.Helpers;

/// <summary>
/// Points of the drawing's geometry, in drawing units and radians.
/// </summary>
public static class GeometryHelper
{
    public static Point3d Polar(Point3d point, double angle, double distance)
    {
        return new Point3d(point.X + distance * Math.Cos(angle), point.Y + distance * Math.Sin(angle), point.Z);
    }

    public static double DegToRad(double degrees) => degrees * Math.PI / 180.0;

    /// <summary>Count points evenly round the circle from angle 0; the first is not repeated.</summary>
    public static List<Point3d> PolarPoints(Point3d center, int count, double radius)
    {
        return Enumerable.Range(0, count).Select(i => Polar(center, 2 * Math.PI * i / count, radius)).ToList();
    }

    public static List<Point3d> GetPolylineCoords3d(Polyline pline)
    {
        return Enumerable.Range(0, pline.NumberOfVertices).Select(pline.GetPoint3dAt).ToList();
    }

    /// <summary>
    /// The vertices in order, each bulged segment (a closed polyline's closing segment too) replaced
    /// by its arc in n pieces. The first point is not repeated at the end: the polygon writer closes
    /// the ring.
    /// </summary>
    public static List<Point3d> GetPolylineCoords3dTessellated(Polyline pline, int n)
    {
        var points = new List<Point3d>();
        int count = pline.NumberOfVertices;
        for (int i = 0; i < count; i++)
        {
            var start = pline.GetPoint3dAt(i);
            points.Add(start);
            double bulge = pline.GetBulgeAt(i);
            if (bulge == 0 || (i == count - 1 && !pline.Closed)) continue;

            // The arc turns through 4·atan(bulge), counter-clockwise when positive; its centre lies
            // on the chord's perpendicular bisector, to the left of the chord by
            // chord / (2·tan(angle / 2)).
            var end = pline.GetPoint3dAt((i + 1) % count);
            double angle = 4 * Math.Atan(bulge);
            double dx = end.X - start.X, dy = end.Y - start.Y;
            double offset = 0.5 / Math.Tan(angle / 2);
            var center = new Point3d(start.X + dx / 2 - dy * offset, start.Y + dy / 2 + dx * offset, start.Z);
            double radius = Math.Sqrt((start.X - center.X) * (start.X - center.X) + (start.Y - center.Y) * (start.Y - center.Y));
            double startAngle = Math.Atan2(start.Y - center.Y, start.X - center.X);
            for (int k = 1; k < n; k++)
                points.Add(Polar(center, startAngle + angle * k / n, radius));
        }
        return points;
    }

    /// <summary>n + 1 points from the curve's start parameter to its end parameter.</summary>
    public static List<Point3d> TessellateCurveByParam(Curve curve, int n)
    {
        double start = curve.StartParam, end = curve.EndParam;
        return Enumerable.Range(0, n + 1).Select(k => curve.GetPointAtParameter(start + (end - start) * k / n)).ToList();
    }
}

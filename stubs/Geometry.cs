// Stand-in for the CAD host's Autodesk.AutoCAD.Geometry API: only the members this project calls.
// Written for this repository from its callers; it is not the host's library.
using System.Collections.ObjectModel;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Point3d
    {
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    public struct Point2d
    {
        public Point2d(double x, double y) { X = x; Y = y; }
        public double X { get; }
        public double Y { get; }
    }

    public class Point3dCollection : Collection<Point3d> { }
}

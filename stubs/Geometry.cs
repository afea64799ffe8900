// Stand-in for the host CAD program's Autodesk.AutoCAD.Geometry types (the host is not rebuilt here):
// only the members that mw_CLFile, the example and the tests call, doing the real math.
using System;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Point3d
    {
        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public double DistanceTo(Point3d point)
        {
            return GetVectorTo(point).Length;
        }

        public Vector3d GetVectorTo(Point3d point)
        {
            return new Vector3d(point.X - X, point.Y - Y, point.Z - Z);
        }

        public static bool operator ==(Point3d a, Point3d b)
        {
            return a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        }

        public static bool operator !=(Point3d a, Point3d b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is Point3d p && this == p;
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode();
        }
    }

    public struct Vector3d
    {
        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        internal double Length
        {
            get { return Math.Sqrt(DotProduct(this)); }
        }

        internal Vector3d GetNormal()
        {
            double length = Length;
            return new Vector3d(X / length, Y / length, Z / length);
        }

        internal double DotProduct(Vector3d v)
        {
            return X * v.X + Y * v.Y + Z * v.Z;
        }

        internal Vector3d CrossProduct(Vector3d v)
        {
            return new Vector3d(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);
        }

        // The angle of this vector's projection on the plane, from the plane's X axis, in [0, 2π).
        public double AngleOnPlane(Plane plane)
        {
            Vector3d yAxis = plane.Normal.CrossProduct(plane.XAxis);
            return FullTurn(Math.Atan2(DotProduct(yAxis), DotProduct(plane.XAxis)));
        }

        // The angle from this vector to v, counter-clockwise about reference, in [0, 2π).
        public double GetAngleTo(Vector3d v, Vector3d reference)
        {
            Vector3d cross = CrossProduct(v);
            double angle = Math.Atan2(cross.Length, DotProduct(v));
            return cross.DotProduct(reference) < 0 ? FullTurn(-angle) : angle;
        }

        private static double FullTurn(double angle)
        {
            return angle < 0 ? angle + 2 * Math.PI : angle;
        }
    }

    public class Plane
    {
        public Plane(Point3d origin, Vector3d normal)
        {
            Normal = normal.GetNormal();
            // The arbitrary axis rule: the X axis is world Y × normal when the normal is near world Z,
            // else world Z × normal.
            Vector3d x = Math.Abs(Normal.X) < 1.0 / 64 && Math.Abs(Normal.Y) < 1.0 / 64
                ? new Vector3d(0, 1, 0).CrossProduct(Normal)
                : new Vector3d(0, 0, 1).CrossProduct(Normal);
            XAxis = x.GetNormal();
        }

        internal Vector3d Normal { get; }
        internal Vector3d XAxis { get; }
    }
}

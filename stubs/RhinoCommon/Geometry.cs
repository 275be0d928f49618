// Stand-in for the CAD host's API (RhinoCommon): the few geometry types the plug-in names.
// They hold no real geometry; a bounding box is plain arithmetic.
using Rhino.DocObjects;

namespace Rhino.Geometry
{
    public struct Point3d
    {
        /// <summary>
        /// This constructor is internal here, whereas RhinoCommon's Point3d and BoundingBox
        /// constructors are public.
        /// </summary>
        internal Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    public struct BoundingBox
    {
        internal BoundingBox(Point3d min, Point3d max) { Min = min; Max = max; }
        public static BoundingBox Unset => new BoundingBox(new Point3d(double.NaN, double.NaN, double.NaN), new Point3d(double.NaN, double.NaN, double.NaN));
        public Point3d Min { get; internal set; }
        public Point3d Max { get; internal set; }
        public bool IsValid => !double.IsNaN(Min.X) && Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z;

        public void Union(BoundingBox other)
        {
            if (!other.IsValid) return;
            if (!IsValid) { this = other; return; }
            Min = new Point3d(System.Math.Min(Min.X, other.Min.X), System.Math.Min(Min.Y, other.Min.Y), System.Math.Min(Min.Z, other.Min.Z));
            Max = new Point3d(System.Math.Max(Max.X, other.Max.X), System.Math.Max(Max.Y, other.Max.Y), System.Math.Max(Max.Z, other.Max.Z));
        }

        public void Inflate(double x, double y, double z)
        {
            if (!IsValid) return;
            Min = new Point3d(Min.X - x, Min.Y - y, Min.Z - z);
            Max = new Point3d(Max.X + x, Max.Y + y, Max.Z + z);
        }
    }

    public abstract class GeometryBase
    {
        public abstract ObjectType ObjectType { get; }
        /// <summary>
        /// Every geometry here reports an unset box, whereas RhinoCommon computes the geometry's
        /// box.
        /// </summary>
        public virtual BoundingBox GetBoundingBox(bool accurate) => BoundingBox.Unset;
    }

    public class Point : GeometryBase
    {
        public override ObjectType ObjectType => ObjectType.Point;
    }

    public class Surface : GeometryBase
    {
        public override ObjectType ObjectType => ObjectType.Surface;
        /// <summary>
        /// This always answers false here, whereas RhinoCommon tests the surface's shape.
        /// </summary>
        public virtual bool IsPlanar() => false;
    }
}

// Stand-in for the host's geometry: points, transforms, lines and arcs, curve loops, box solids with planar faces.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class XYZ
    {
        public static readonly XYZ Zero = new XYZ(0, 0, 0), BasisX = new XYZ(1, 0, 0), BasisY = new XYZ(0, 1, 0), BasisZ = new XYZ(0, 0, 1);
        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }
        public XYZ() : this(0, 0, 0) { }
        public double X { get; } public double Y { get; } public double Z { get; }
        public double this[int i] => i == 0 ? X : i == 1 ? Y : Z;
        public static XYZ operator +(XYZ a, XYZ b) => new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static XYZ operator -(XYZ a, XYZ b) => new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static XYZ operator -(XYZ a) => new XYZ(-a.X, -a.Y, -a.Z);
        public static XYZ operator *(XYZ a, double d) => new XYZ(a.X * d, a.Y * d, a.Z * d);
        public static XYZ operator *(double d, XYZ a) => a * d;
        public static XYZ operator /(XYZ a, double d) => new XYZ(a.X / d, a.Y / d, a.Z / d);
        public XYZ Add(XYZ o) => this + o;
        public XYZ Subtract(XYZ o) => this - o;
        public XYZ Multiply(double d) => this * d;
        public XYZ Divide(double d) => this / d;
        public XYZ Negate() => -this;
        public double DotProduct(XYZ o) => X * o.X + Y * o.Y + Z * o.Z;
        public XYZ CrossProduct(XYZ o) => new XYZ(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X);
        public double GetLength() => Math.Sqrt(DotProduct(this));
        public XYZ Normalize() { var l = GetLength(); return l == 0 ? this : this / l; }
        public double DistanceTo(XYZ o) => (this - o).GetLength();
        public bool IsZeroLength() => GetLength() < 1e-9;
        public bool IsAlmostEqualTo(XYZ o) => DistanceTo(o) < 1e-9;
        public bool IsAlmostEqualTo(XYZ o, double tol) => DistanceTo(o) < tol;
        public double AngleTo(XYZ o) => Math.Acos(Math.Max(-1, Math.Min(1, Normalize().DotProduct(o.Normalize()))));
        public override string ToString() => FormattableString.Invariant($"({X:0.###}, {Y:0.###}, {Z:0.###})");
    }

    public class UV
    {
        public UV(double u, double v) { U = u; V = v; }
        public double U { get; } public double V { get; }
    }

    public class Transform
    {
        public static Transform Identity => new Transform();
        public XYZ Origin { get; set; } = XYZ.Zero;
        public XYZ BasisX { get; set; } = XYZ.BasisX;
        public XYZ BasisY { get; set; } = XYZ.BasisY;
        public XYZ BasisZ { get; set; } = XYZ.BasisZ;
        public bool IsIdentity => Origin.IsZeroLength() && BasisX.IsAlmostEqualTo(XYZ.BasisX) && BasisY.IsAlmostEqualTo(XYZ.BasisY);
        public static Transform CreateTranslation(XYZ v) => new Transform { Origin = v };
        public XYZ OfPoint(XYZ p) => Origin + OfVector(p);
        public XYZ OfVector(XYZ v) => BasisX * v.X + BasisY * v.Y + BasisZ * v.Z;
        public Transform Inverse => new Transform { Origin = -Origin };
        public Transform Multiply(Transform t) => new Transform { Origin = OfPoint(t.Origin), BasisX = OfVector(t.BasisX), BasisY = OfVector(t.BasisY), BasisZ = OfVector(t.BasisZ) };
    }

    public class BoundingBoxXYZ
    {
        public BoundingBoxXYZ() { }
        public BoundingBoxXYZ(XYZ min, XYZ max) { Min = min; Max = max; }
        public XYZ Min { get; set; } = XYZ.Zero;
        public XYZ Max { get; set; } = XYZ.Zero;
        public Transform Transform { get; set; } = Transform.Identity;
        public bool Enabled { get; set; } = true;
    }

    public class Outline
    {
        public Outline(XYZ min, XYZ max) { MinimumPoint = min; MaximumPoint = max; }
        public XYZ MinimumPoint { get; set; }
        public XYZ MaximumPoint { get; set; }
        public bool IsEmpty => MinimumPoint.X > MaximumPoint.X || MinimumPoint.Y > MaximumPoint.Y || MinimumPoint.Z > MaximumPoint.Z;
        public bool Intersects(Outline o, double tol) =>
            MinimumPoint.X <= o.MaximumPoint.X + tol && o.MinimumPoint.X <= MaximumPoint.X + tol &&
            MinimumPoint.Y <= o.MaximumPoint.Y + tol && o.MinimumPoint.Y <= MaximumPoint.Y + tol &&
            MinimumPoint.Z <= o.MaximumPoint.Z + tol && o.MinimumPoint.Z <= MaximumPoint.Z + tol;
        public bool Contains(XYZ p, double tol) => Intersects(new Outline(p, p), tol);
        public void AddPoint(XYZ p)
        {
            MinimumPoint = new XYZ(Math.Min(MinimumPoint.X, p.X), Math.Min(MinimumPoint.Y, p.Y), Math.Min(MinimumPoint.Z, p.Z));
            MaximumPoint = new XYZ(Math.Max(MaximumPoint.X, p.X), Math.Max(MaximumPoint.Y, p.Y), Math.Max(MaximumPoint.Z, p.Z));
        }
    }

    public class Plane
    {
        public XYZ Origin { get; set; } public XYZ Normal { get; set; }
        public XYZ XVec { get; set; } public XYZ YVec { get; set; }
        public static Plane CreateByNormalAndOrigin(XYZ normal, XYZ origin)
        {
            var x = Math.Abs(normal.Z) < 0.9 ? XYZ.BasisZ.CrossProduct(normal).Normalize() : XYZ.BasisX;
            return new Plane { Normal = normal.Normalize(), Origin = origin, XVec = x, YVec = normal.Normalize().CrossProduct(x) };
        }
        public static Plane CreateByThreePoints(XYZ a, XYZ b, XYZ c) => CreateByNormalAndOrigin((b - a).CrossProduct(c - a), a);
    }

    public abstract class GeometryObject
    {
        public ElementId GraphicsStyleId { get; set; } = ElementId.InvalidElementId;
        public bool Visibility => true;
    }

    public abstract class Curve : GeometryObject
    {
        public abstract XYZ GetEndPoint(int i);
        public abstract double Length { get; }
        public double ApproximateLength => Length;
        public bool IsBound => true;
        public abstract XYZ Evaluate(double p, bool normalized);
        public abstract Curve CreateTransformed(Transform t);
        public Transform ComputeDerivatives(double p, bool normalized) { var d = (GetEndPoint(1) - GetEndPoint(0)).Normalize(); var z = Math.Abs(d.Z) < 0.9 ? d.CrossProduct(XYZ.BasisZ).CrossProduct(d) : XYZ.BasisX; return new Transform { Origin = Evaluate(p, normalized), BasisX = d, BasisZ = z }; }
        public Curve CreateReversed() => Line.CreateBound(GetEndPoint(1), GetEndPoint(0));
        public Curve CreateOffset(double d, XYZ normal)
        {
            var dir = (GetEndPoint(1) - GetEndPoint(0)).Normalize().CrossProduct(normal) * d;
            return CreateTransformed(Transform.CreateTranslation(dir));
        }
        public IList<XYZ> Tessellate() => Enumerable.Range(0, 9).Select(i => Evaluate(i / 8.0, true)).Where((p, i) => this is Arc || i == 0 || i == 8).ToList();
        public Curve Clone() => CreateTransformed(Transform.Identity);
        public Reference Reference => null;
        public SetComparisonResult Intersect(Curve other, out IntersectionResultArray result)
        {
            result = new IntersectionResultArray();
            XYZ p = GetEndPoint(0), r = GetEndPoint(1) - p, q = other.GetEndPoint(0), s = other.GetEndPoint(1) - q;
            double den = r.X * s.Y - r.Y * s.X;
            if (Math.Abs(den) < 1e-12) return SetComparisonResult.Disjoint;
            double t = ((q.X - p.X) * s.Y - (q.Y - p.Y) * s.X) / den, u = ((q.X - p.X) * r.Y - (q.Y - p.Y) * r.X) / den;
            if (t < -1e-9 || t > 1 + 1e-9 || u < -1e-9 || u > 1 + 1e-9) return SetComparisonResult.Disjoint;
            result.Add(new IntersectionResult { XYZPoint = p + r * t });
            return SetComparisonResult.Overlap;
        }
        public SetComparisonResult Intersect(Curve other) => Intersect(other, out _);
        public IntersectionResult Project(XYZ point)
        {
            XYZ a = GetEndPoint(0), d = GetEndPoint(1) - a;
            double t = Math.Max(0, Math.Min(1, (point - a).DotProduct(d) / d.DotProduct(d)));
            var x = a + d * t;
            return new IntersectionResult { XYZPoint = x, Distance = x.DistanceTo(point), Parameter = t };
        }
        public double Distance(XYZ point) => Project(point).Distance;
    }

    public class Line : Curve
    {
        readonly XYZ a, b;
        Line(XYZ a, XYZ b) { this.a = a; this.b = b; }
        public static Line CreateBound(XYZ a, XYZ b)
        {
            if (a.DistanceTo(b) < 1e-6) throw new Exceptions.ArgumentException("Curve length is too small.");
            return new Line(a, b);
        }
        public static Line CreateUnbound(XYZ origin, XYZ dir) => new Line(origin - dir * 1e6, origin + dir * 1e6);
        public XYZ Direction => (b - a).Normalize();
        public XYZ Origin => a;
        public override XYZ GetEndPoint(int i) => i == 0 ? a : b;
        public override double Length => a.DistanceTo(b);
        public override XYZ Evaluate(double p, bool normalized) => a + (b - a) * (normalized ? p : p / Length);
        public override Curve CreateTransformed(Transform t) => new Line(t.OfPoint(a), t.OfPoint(b));
    }

    public class Arc : Curve
    {
        XYZ c; double r, s, e; XYZ x, y;
        public static Arc Create(XYZ end0, XYZ end1, XYZ pointOnArc)
        {
            // Circle through three points in their plane.
            XYZ u = end1 - end0, v = pointOnArc - end0, n = u.CrossProduct(v);
            var center = end0 + (n.CrossProduct(u) * v.DotProduct(v) + v.CrossProduct(n) * u.DotProduct(u)) / (2 * n.DotProduct(n));
            var arc = new Arc { c = center, r = center.DistanceTo(end0), x = (end0 - center).Normalize() };
            arc.y = n.Normalize().CrossProduct(arc.x);
            arc.s = 0; arc.e = arc.Angle(end1); if (arc.Angle(pointOnArc) > arc.e) arc.e -= 2 * Math.PI;
            return arc;
        }
        public static Arc Create(XYZ center, double radius, double start, double end, XYZ xAxis, XYZ yAxis) =>
            new Arc { c = center, r = radius, s = start, e = end, x = xAxis, y = yAxis };
        double Angle(XYZ p) { var d = p - c; var a = Math.Atan2(d.DotProduct(y), d.DotProduct(x)); return a < 0 ? a + 2 * Math.PI : a; }
        public XYZ Center => c;
        public double Radius => r;
        public override XYZ GetEndPoint(int i) => Evaluate(i, true);
        public override double Length => Math.Abs(e - s) * r;
        public override XYZ Evaluate(double p, bool normalized) { var a = s + (e - s) * (normalized ? p : p / Length); return c + x * (r * Math.Cos(a)) + y * (r * Math.Sin(a)); }
        public override Curve CreateTransformed(Transform t) => new Arc { c = t.OfPoint(c), r = r, s = s, e = e, x = t.OfVector(x), y = t.OfVector(y) };
    }

    public class NurbSpline : Curve
    {
        readonly List<XYZ> pts;
        NurbSpline(IList<XYZ> p) { pts = p.ToList(); }
        public static Curve CreateCurve(IList<XYZ> controlPoints, IList<double> weights) => new NurbSpline(controlPoints);
        public override XYZ GetEndPoint(int i) => i == 0 ? pts[0] : pts[pts.Count - 1];
        public override double Length => pts.Zip(pts.Skip(1), (a, b) => a.DistanceTo(b)).Sum();
        public override XYZ Evaluate(double p, bool normalized) => GetEndPoint(0) + (GetEndPoint(1) - GetEndPoint(0)) * p;
        public override Curve CreateTransformed(Transform t) => new NurbSpline(pts.Select(t.OfPoint).ToList());
    }

    public class IntersectionResult
    {
        public XYZ XYZPoint { get; set; }
        public double Distance { get; set; }
        public double Parameter { get; set; }
        public UV UVPoint { get; set; }
    }
    public class IntersectionResultArray : IEnumerable<IntersectionResult>
    {
        readonly List<IntersectionResult> items = new List<IntersectionResult>();
        internal void Add(IntersectionResult r) => items.Add(r);
        public int Size => items.Count;
        public IntersectionResult this[int i] => items[i];
        public IEnumerator<IntersectionResult> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class CurveLoop : IEnumerable<Curve>
    {
        readonly List<Curve> curves = new List<Curve>();
        public static CurveLoop Create(IList<Curve> curves) { var l = new CurveLoop(); foreach (var c in curves) l.Append(c); return l; }
        public static CurveLoop CreateViaOffset(CurveLoop loop, double offset, XYZ normal)
        {
            // Offsets a convex polygon loop outwards (positive) along each edge's side.
            var pts = loop.Select(c => c.GetEndPoint(0)).ToList();
            var center = pts.Aggregate(XYZ.Zero, (a, b) => a + b) / pts.Count;
            var moved = pts.Select(p => { var d = p - center; var flat = new XYZ(Math.Sign(d.X), Math.Sign(d.Y), 0); return p + flat * offset; }).ToList();
            return Create(moved.Select((p, i) => (Curve)Line.CreateBound(p, moved[(i + 1) % moved.Count])).ToList());
        }
        public void Append(Curve c) => curves.Add(c);
        public int NumberOfCurves() => curves.Count;
        public double GetExactLength() => curves.Sum(c => c.Length);
        public bool IsOpen() => curves.Count == 0 || !curves[0].GetEndPoint(0).IsAlmostEqualTo(curves[curves.Count - 1].GetEndPoint(1), 1e-6);
        public bool HasPlane() => true;
        public Plane GetPlane() => Plane.CreateByNormalAndOrigin(XYZ.BasisZ, curves[0].GetEndPoint(0));
        public bool IsCounterclockwise(XYZ normal) => SignedArea() > 0 == normal.Z > 0;
        internal double SignedArea() => curves.Sum(c => { var a = c.GetEndPoint(0); var b = c.GetEndPoint(1); return a.X * b.Y - b.X * a.Y; }) / 2;
        public void Transform(Transform t) { for (int i = 0; i < curves.Count; i++) curves[i] = curves[i].CreateTransformed(t); }
        public static CurveLoop CreateViaTransform(CurveLoop l, Transform t) => Create(l.Select(c => c.CreateTransformed(t)).ToList());
        public void Flip() { var r = curves.Select(c => c.CreateReversed()).Reverse().ToList(); curves.Clear(); curves.AddRange(r); }
        public IEnumerator<Curve> GetEnumerator() => curves.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class CurveArray : IEnumerable<Curve>
    {
        readonly List<Curve> items = new List<Curve>();
        public void Append(Curve c) => items.Add(c);
        public int Size => items.Count;
        public bool IsEmpty => items.Count == 0;
        public Curve get_Item(int i) => items[i];
        public IEnumerator<Curve> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
    public class CurveArrArray : IEnumerable<CurveArray>
    {
        readonly List<CurveArray> items = new List<CurveArray>();
        public void Append(CurveArray c) => items.Add(c);
        public int Size => items.Count;
        public IEnumerator<CurveArray> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
    public class ReferenceArray : IEnumerable<Reference>
    {
        readonly List<Reference> items = new List<Reference>();
        public void Append(Reference r) => items.Add(r);
        public int Size => items.Count;
        public IEnumerator<Reference> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
    public class ReferencePointArray
    {
        internal readonly List<ReferencePoint> items = new List<ReferencePoint>();
        public void Append(ReferencePoint p) => items.Add(p);
        public int Size => items.Count;
        public ReferencePoint this[int i] => items[i];
    }
    public class ReferencePoint : Element { public ReferencePoint(Document d) : base(d) { } public XYZ Position { get; set; } public Reference GetCoordinatePlaneReferenceXY() => new Reference(this); public Reference GetCoordinatePlaneReferenceXZ() => new Reference(this); public Reference GetCoordinatePlaneReferenceYZ() => new Reference(this); public void SetCoordinateSystem(Transform t) => Position = t.Origin; }

    public class Edge : GeometryObject
    {
        readonly Curve curve;
        public Edge(Curve c) { curve = c; }
        public Curve AsCurve() => curve;
        public double ApproximateLength => curve.Length;
        public XYZ Evaluate(double p) => curve.Evaluate(p, true);
    }
    public class EdgeArray : IEnumerable<Edge>
    {
        internal readonly List<Edge> items = new List<Edge>();
        public int Size => items.Count;
        public IEnumerator<Edge> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
    public class EdgeArrayArray : IEnumerable<EdgeArray>
    {
        internal readonly List<EdgeArray> items = new List<EdgeArray>();
        public int Size => items.Count;
        public IEnumerator<EdgeArray> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class Face : GeometryObject
    {
        internal CurveLoop loop;
        public IList<CurveLoop> GetEdgesAsCurveLoops() => new List<CurveLoop> { CurveLoop.Create(loop.ToList()) };
        public EdgeArrayArray EdgeLoops { get { var a = new EdgeArrayArray(); var e = new EdgeArray(); e.items.AddRange(loop.Select(c => new Edge(c))); a.items.Add(e); return a; } }
        public double Area => Math.Abs(SignedArea());
        double SignedArea()
        {
            var pts = loop.Select(c => c.GetEndPoint(0)).ToList(); var n = ComputeNormal(UV0); XYZ s = XYZ.Zero;
            for (int i = 0; i < pts.Count; i++) s += pts[i].CrossProduct(pts[(i + 1) % pts.Count]);
            return s.DotProduct(n) / 2;
        }
        static readonly UV UV0 = new UV(0, 0);
        public abstract XYZ ComputeNormal(UV uv);
        public ElementId MaterialElementId { get; set; } = ElementId.InvalidElementId;
        public Reference Reference => null;
    }
    public class PlanarFace : Face
    {
        public PlanarFace(CurveLoop loop, XYZ normal) { this.loop = loop; FaceNormal = normal; }
        public XYZ FaceNormal { get; }
        public XYZ Origin => loop.First().GetEndPoint(0);
        public override XYZ ComputeNormal(UV uv) => FaceNormal;
    }
    public class FaceArray : IEnumerable<Face>
    {
        internal readonly List<Face> items = new List<Face>();
        public int Size => items.Count;
        public bool IsEmpty => items.Count == 0;
        public Face this[int i] => items[i];
        public IEnumerator<Face> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A prism: a horizontal profile loop extruded upwards, with planar faces.</summary>
    public class Solid : GeometryObject
    {
        internal CurveLoop profile; internal double height; internal XYZ direction = XYZ.BasisZ;
        public static Solid Box(XYZ min, XYZ max)
        {
            var b = new XYZ(min.X, min.Y, min.Z);
            var pts = new[] { b, new XYZ(max.X, min.Y, min.Z), new XYZ(max.X, max.Y, min.Z), new XYZ(min.X, max.Y, min.Z) };
            return Extrude(CurveLoop.Create(pts.Select((p, i) => (Curve)Line.CreateBound(p, pts[(i + 1) % 4])).ToList()), XYZ.BasisZ, max.Z - min.Z);
        }
        internal static Solid Extrude(CurveLoop loop, XYZ dir, double h) => new Solid { profile = loop, height = h, direction = dir.Normalize() };
        public double Volume => profile == null ? 0 : Math.Abs(profile.SignedArea()) * height;
        public double SurfaceArea => Faces.Sum(f => f.Area);
        public FaceArray Faces
        {
            get
            {
                var fa = new FaceArray();
                if (profile == null) return fa;
                var up = Transform.CreateTranslation(direction * height);
                var top = CurveLoop.CreateViaTransform(profile, up);
                if (profile.SignedArea() < 0) top.Flip();
                var bottom = CurveLoop.CreateViaTransform(top, Transform.CreateTranslation(-direction * height)); bottom.Flip();
                fa.items.Add(new PlanarFace(top, direction));
                fa.items.Add(new PlanarFace(bottom, -direction));
                foreach (var c in profile)
                {
                    XYZ a = c.GetEndPoint(0), b = c.GetEndPoint(1);
                    var side = new[] { a, b, up.OfPoint(b), up.OfPoint(a) };
                    fa.items.Add(new PlanarFace(CurveLoop.Create(side.Select((p, i) => (Curve)Line.CreateBound(p, side[(i + 1) % 4])).ToList()), (b - a).CrossProduct(direction).Normalize()));
                }
                return fa;
            }
        }
        public EdgeArray Edges { get { var e = new EdgeArray(); foreach (var f in Faces) e.items.AddRange(f.EdgeLoops.First()); return e; } }
        public BoundingBoxXYZ GetBoundingBox()
        {
            var o = new Outline(profile.First().GetEndPoint(0), profile.First().GetEndPoint(0));
            foreach (var c in profile) { o.AddPoint(c.GetEndPoint(0)); o.AddPoint(c.GetEndPoint(0) + direction * height); }
            return new BoundingBoxXYZ(o.MinimumPoint, o.MaximumPoint);
        }
        public XYZ ComputeCentroid() { var b = GetBoundingBox(); return (b.Min + b.Max) / 2; }
        public Solid CreateTransformed(Transform t) => Extrude(CurveLoop.CreateViaTransform(profile, t), t.OfVector(direction), height);
        internal bool Contains(XYZ p)
        {
            var b = GetBoundingBox();
            if (p.Z < b.Min.Z - 1e-9 || p.Z > b.Max.Z + 1e-9) return false;
            return XYZExtensions.InPolygon(profile.Select(c => c.GetEndPoint(0)).ToList(), p);
        }
    }

    static class XYZExtensions
    {
        internal static bool InPolygon(IList<XYZ> poly, XYZ p)
        {
            bool inside = false;
            for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
                if ((poly[i].Y > p.Y) != (poly[j].Y > p.Y) && p.X < (poly[j].X - poly[i].X) * (p.Y - poly[i].Y) / (poly[j].Y - poly[i].Y) + poly[i].X)
                    inside = !inside;
            return inside;
        }
    }

    public class SolidOptions
    {
        public SolidOptions(ElementId material, ElementId graphicsStyle) { MaterialId = material; GraphicsStyleId = graphicsStyle; }
        public ElementId MaterialId { get; set; }
        public ElementId GraphicsStyleId { get; set; }
    }

    public static class GeometryCreationUtilities
    {
        public static Solid CreateExtrusionGeometry(IList<CurveLoop> profile, XYZ direction, double distance) => Solid.Extrude(profile[0], direction, distance);
        public static Solid CreateExtrusionGeometry(IList<CurveLoop> profile, XYZ direction, double distance, SolidOptions options) => Solid.Extrude(profile[0], direction, distance);
    }

    public static class BooleanOperationsUtils
    {
        public static Solid ExecuteBooleanOperation(Solid a, Solid b, BooleanOperationsType t) => a.Volume >= b.Volume ? a : b;
        /// <summary>Union of prisms is kept as the larger one, enough for the zone heights the add-in reads.</summary>
        public static void ExecuteBooleanOperationModifyingOriginalSolid(Solid a, Solid b, BooleanOperationsType t)
        {
            if (b.Volume > a.Volume) { a.profile = b.profile; a.height = b.height; a.direction = b.direction; }
        }
    }

    public class GeometryInstance : GeometryObject
    {
        readonly GeometryElement symbolGeometry; readonly Transform transform;
        public GeometryInstance(GeometryElement g, Transform t) { symbolGeometry = g; transform = t; }
        public Transform Transform => transform;
        public GeometryElement GetInstanceGeometry() => new GeometryElement(symbolGeometry.OfType<Solid>().Select(s => (GeometryObject)s.CreateTransformed(transform)).ToArray());
        public GeometryElement GetSymbolGeometry() => symbolGeometry;
        public GeometryElement GetSymbolGeometry(Transform t) => symbolGeometry.GetTransformed(t);
        public GeometryElement SymbolGeometry => symbolGeometry;
    }

    public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        readonly List<GeometryObject> items;
        public GeometryElement(params GeometryObject[] objects) { items = objects.ToList(); }
        public GeometryElement GetTransformed(Transform t) => new GeometryElement(items.OfType<Solid>().Select(s => (GeometryObject)s.CreateTransformed(t)).ToArray());
        public BoundingBoxXYZ GetBoundingBox()
        {
            var boxes = items.OfType<Solid>().Select(s => s.GetBoundingBox()).ToList();
            if (boxes.Count == 0) return null;
            var o = new Outline(boxes[0].Min, boxes[0].Max);
            foreach (var b in boxes) { o.AddPoint(b.Min); o.AddPoint(b.Max); }
            return new BoundingBoxXYZ(o.MinimumPoint, o.MaximumPoint);
        }
        public IEnumerator<GeometryObject> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Options
    {
        public bool ComputeReferences { get; set; }
        public bool IncludeNonVisibleObjects { get; set; }
        public ViewDetailLevel DetailLevel { get; set; }
        public View View { get; set; }
    }

    public class Reference
    {
        public Reference(Element e) { ElementId = e.Id; }
        public ElementId ElementId { get; }
        public ElementId LinkedElementId => ElementId.InvalidElementId;
        public XYZ GlobalPoint { get; set; }
        public string ConvertToStableRepresentation(Document doc) => ElementId.ToString();
        public static Reference ParseFromStableRepresentation(Document doc, string s) => new Reference(doc.GetElement(new ElementId(long.Parse(s))));
    }
}

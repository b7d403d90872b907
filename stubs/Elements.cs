// Plain stand-in for the CAD host's elements, written from the add-in's calls: the interop element
// types of Interop.cs with their geometry computed from the element's own data. One object is the
// element in the store of its model; the DgnPlatform view of it (Bentley.DgnPlatformNET.Elements)
// wraps the same object, so both views share its id and items.
using System;
using System.Collections.Generic;
using System.Linq;
using Bentley.DgnPlatformNET;
using Bentley.Interop.MicroStationDGN;

namespace HostStandIn
{
    internal static class Geo
    {
        internal static Point3d P(double x, double y, double z = 0) => new Point3d { X = x, Y = y, Z = z };
        internal static Point3d Add(Point3d a, Point3d b) => P(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        internal static Point3d Sub(Point3d a, Point3d b) => P(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        internal static Point3d Scale(Point3d a, double s) => P(a.X * s, a.Y * s, a.Z * s);
        internal static double Dot(Point3d a, Point3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        internal static double Dist(Point3d a, Point3d b) => Math.Sqrt(Dot(Sub(a, b), Sub(a, b)));
        internal static Point3d Lerp(Point3d a, Point3d b, double t) => Add(a, Scale(Sub(b, a), t));

        internal static Point3d RotateXY(Point3d p, double angle) =>
            P(p.X * Math.Cos(angle) - p.Y * Math.Sin(angle), p.X * Math.Sin(angle) + p.Y * Math.Cos(angle), p.Z);

        internal static Point3d Mul(Matrix3d m, Point3d p) =>
            P(m.XX * p.X + m.XY * p.Y + m.XZ * p.Z, m.YX * p.X + m.YY * p.Y + m.YZ * p.Z, m.ZX * p.X + m.ZY * p.Y + m.ZZ * p.Z);

        internal static Matrix3d Mul(Matrix3d a, Matrix3d b)
        {
            Point3d c1 = Mul(a, P(b.XX, b.YX, b.ZX)), c2 = Mul(a, P(b.XY, b.YY, b.ZY)), c3 = Mul(a, P(b.XZ, b.YZ, b.ZZ));
            return new Matrix3d { XX = c1.X, YX = c1.Y, ZX = c1.Z, XY = c2.X, YY = c2.Y, ZY = c2.Z, XZ = c3.X, YZ = c3.Y, ZZ = c3.Z };
        }

        internal static Matrix3d Scales(double x, double y, double z) => new Matrix3d { XX = x, YY = y, ZZ = z };

        internal static Point3d Apply(Transform3d t, Point3d p) => Add(Mul(t.Matrix, p), t.Translation);
    }

    /// <summary>What every element of the store holds, whatever its geometry.</summary>
    internal abstract class ElementBase : Element
    {
        public long ID64 { get; internal set; }
        public ModelReference ModelReference => new AppImpl.ModelRef(Model);
        public bool IsGraphical { get; internal set; } = true;
        public bool IsLocked { get; internal set; }
        public int GraphicGroup { get; set; }
        internal DgnModel Model;
        internal ElementBase Parent;
        internal LevelId Level;
        internal int ColorValue, StyleValue, WeightValue;
        /// <summary>Item instances by "library:itemType", each holding its property values.</summary>
        internal Dictionary<string, Dictionary<string, string>> Items = new Dictionary<string, Dictionary<string, string>>();

        internal abstract MsdElementType Type { get; }
        internal abstract void Apply(Transform3d transform);
        /// <summary>The point of the element nearest to the given one, used to locate it.</summary>
        internal abstract Point3d Nearest(Point3d point);
        internal virtual IEnumerable<ElementBase> Components => Enumerable.Empty<ElementBase>();

        /// <summary>A deep copy that belongs to no model.</summary>
        internal virtual ElementBase Copy()
        {
            var copy = (ElementBase)MemberwiseClone();
            copy.ID64 = 0;
            copy.Model = null;
            copy.Items = Items.ToDictionary(i => i.Key, i => new Dictionary<string, string>(i.Value));
            return copy;
        }

        /// <summary>
        /// Only appends the element and its drawing mode to Host.Drawn and shows nothing, unlike
        /// MicroStation, which draws the element in its views in the given mode.
        /// </summary>
        public void Redraw(MsdDrawingMode drawMode = MsdDrawingMode.msdDrawingModeNormal) => Host.Drawn.Add(new KeyValuePair<MsdDrawingMode, Element>(drawMode, this));

        /// <summary>The store holds this object itself, so its changes are in the model already.</summary>
        public void Rewrite() { }

        public bool IsLineElement() => this is LineElement;
        public LineElement AsLineElement() => (LineElement)this;
        public bool IsArcElement() => this is ArcElement;
        public ArcElement AsArcElement() => (ArcElement)this;
        public bool IsComplexStringElement() => this is ComplexStringElement;
        public ComplexStringElement AsComplexStringElement() => (ComplexStringElement)this;
        public bool IsComplexShapeElement() => this is ComplexShapeElement;
        public ComplexShapeElement AsComplexShapeElement() => (ComplexShapeElement)this;
        public bool IsCellElement() => this is CellElement;
        public CellElement AsCellElement() => (CellElement)this;
        public bool IsTextElement() => this is TextElement;
        public TextElement AsTextElement() => (TextElement)this;
        public bool IsComplexElement() => this is ComplexElement;
        public ComplexElement AsComplexElement() => (ComplexElement)this;
        /// <summary>
        /// Always false in this stub, which has no multiline type; in MicroStation it is true for a
        /// multiline element.
        /// </summary>
        public bool IsMultiLineElement() => false;
    }

    /// <summary>A line or arc: a piece that a complex string chains.</summary>
    internal interface Curve
    {
        Point3d StartPoint { get; }
        Point3d EndPoint { get; }
        double Length { get; }
        Point3d PointAtDistance(double distance);
        Point3d ProjectPointOnPerpendicular(ref Point3d point, ref Matrix3d view);
        double DistanceAtPoint(ref Point3d point);
    }

    internal sealed class ElementList : ElementEnumerator
    {
        private readonly List<Element> elements;
        private int index = -1;
        internal ElementList(IEnumerable<Element> elements) { this.elements = elements.ToList(); }
        public void Reset() => index = -1;
        public bool MoveNext() => ++index < elements.Count;
        public Element Current => elements[index];
    }

    /// <summary>A line (two vertices) or line string.</summary>
    internal sealed class LineImpl : ElementBase, LineElement, Curve
    {
        internal List<Point3d> Vertices;
        internal LineImpl(IEnumerable<Point3d> vertices) { Vertices = vertices.ToList(); }

        internal override MsdElementType Type => Vertices.Count == 2 ? MsdElementType.msdElementTypeLine : MsdElementType.msdElementTypeLineString;
        public Point3d StartPoint => Vertices[0];
        public Point3d EndPoint => Vertices[Vertices.Count - 1];
        public double Length => Enumerable.Range(1, Vertices.Count - 1).Sum(i => Geo.Dist(Vertices[i - 1], Vertices[i]));
        public int VerticesCount => Vertices.Count;
        public int SegmentsCount => Vertices.Count - 1;
        public Point3d[] GetVertices() => Vertices.ToArray();
        public Segment3d get_Segment(int index) => new Segment3d { StartPoint = Vertices[index], EndPoint = Vertices[index + 1] };
        /// <summary>
        /// Color and LineWeight can only be set here, unlike MicroStation, where both can also be
        /// read; the values go to ColorValue and WeightValue.
        /// </summary>
        public int Color { set => ColorValue = value; }
        public int LineWeight { set => WeightValue = value; }

        /// <summary>Runs on past the ends along the first or last segment.</summary>
        public Point3d PointAtDistance(double distance)
        {
            for (int i = 0; ; i++)
            {
                double length = Geo.Dist(Vertices[i], Vertices[i + 1]);
                if (distance <= length || i == Vertices.Count - 2)
                    return Geo.Lerp(Vertices[i], Vertices[i + 1], length == 0 ? 0 : distance / length);
                distance -= length;
            }
        }

        /// <summary>
        /// The view matrix is ignored and the foot is found in three dimensions; in MicroStation
        /// the view matrix takes part in the projection.
        /// </summary>
        public Point3d ProjectPointOnPerpendicular(ref Point3d point, ref Matrix3d view) => Foot(point).Item1;
        public double DistanceAtPoint(ref Point3d point) => Foot(point).Item2;
        internal override Point3d Nearest(Point3d point) => Foot(point).Item1;

        /// <summary>The nearest point on the nearest segment, the first on a tie, and its distance along.</summary>
        private Tuple<Point3d, double> Foot(Point3d point)
        {
            Tuple<Point3d, double> best = null;
            double bestGap = double.MaxValue, along = 0;
            for (int i = 1; i < Vertices.Count; i++)
            {
                Point3d a = Vertices[i - 1], d = Geo.Sub(Vertices[i], a);
                double length = Geo.Dist(a, Vertices[i]);
                double t = length == 0 ? 0 : Math.Max(0, Math.Min(1, Geo.Dot(Geo.Sub(point, a), d) / (length * length)));
                Point3d foot = Geo.Add(a, Geo.Scale(d, t));
                if (Geo.Dist(foot, point) < bestGap)
                {
                    bestGap = Geo.Dist(foot, point);
                    best = Tuple.Create(foot, along + t * length);
                }
                along += length;
            }
            return best;
        }

        public void RotateAboutZ(Point3d pivot, double angle) =>
            Vertices = Vertices.Select(v => Geo.Add(pivot, Geo.RotateXY(Geo.Sub(v, pivot), angle))).ToList();

        internal override void Apply(Transform3d transform) => Vertices = Vertices.Select(v => Geo.Apply(transform, v)).ToList();

        internal override ElementBase Copy()
        {
            var copy = (LineImpl)base.Copy();
            copy.Vertices = new List<Point3d>(Vertices);
            return copy;
        }
    }

    /// <summary>A circular arc; angles in radians, the sweep positive counterclockwise.</summary>
    internal sealed class ArcImpl : ElementBase, ArcElement, Curve
    {
        internal Point3d Center;
        internal double Radius, Start, Sweep;

        internal override MsdElementType Type => MsdElementType.msdElementTypeArc;
        private Point3d At(double angle) => Geo.P(Center.X + Radius * Math.Cos(angle), Center.Y + Radius * Math.Sin(angle), Center.Z);
        public Point3d StartPoint => At(Start);
        public Point3d EndPoint => At(Start + Sweep);
        public Point3d CenterPoint => Center;
        public double PrimaryRadius => Radius;
        public double Length => Radius * Math.Abs(Sweep);
        public Point3d PointAtDistance(double distance) => At(Start + Math.Sign(Sweep) * distance / Radius);
        public Point3d ProjectPointOnPerpendicular(ref Point3d point, ref Matrix3d view) => At(Start + Math.Sign(Sweep) * Turn(point));
        public double DistanceAtPoint(ref Point3d point) => Radius * Turn(point);
        internal override Point3d Nearest(Point3d point) => At(Start + Math.Sign(Sweep) * Turn(point));

        /// <summary>The angle from the start to the point, in the sweep's sense, clamped to the arc's nearer end.</summary>
        private double Turn(Point3d point)
        {
            double turn = Math.Sign(Sweep) * (Math.Atan2(point.Y - Center.Y, point.X - Center.X) - Start);
            turn = ((turn % (2 * Math.PI)) + 2 * Math.PI) % (2 * Math.PI);
            if (turn <= Math.Abs(Sweep)) return turn;
            return turn - Math.Abs(Sweep) < 2 * Math.PI - turn ? Math.Abs(Sweep) : 0;
        }

        internal override void Apply(Transform3d transform)
        {
            Center = Geo.Apply(transform, Center);
            // Only the center and start angle follow the transform, while the radius and sweep
            // stay as they were, so scaling or mirroring leaves the arc's size and direction
            // unchanged here; MicroStation transforms the whole arc.
            Start += Math.Atan2(transform.Matrix.YX, transform.Matrix.XX);
        }
    }

    /// <summary>Lines and arcs chained end to start.</summary>
    internal sealed class ComplexStringImpl : ElementBase, ComplexStringElement
    {
        internal List<ElementBase> Pieces;
        internal ComplexStringImpl(IEnumerable<ElementBase> pieces)
        {
            Pieces = pieces.ToList();
            Pieces.ForEach(p => p.Parent = this);
        }

        private IEnumerable<Curve> Curves => Pieces.Cast<Curve>();
        internal override MsdElementType Type => MsdElementType.msdElementTypeComplexString;
        internal override IEnumerable<ElementBase> Components => Pieces;
        public Point3d StartPoint => Curves.First().StartPoint;
        public Point3d EndPoint => Curves.Last().EndPoint;
        public double Length => Curves.Sum(c => c.Length);
        public ElementEnumerator GetSubElements() => new ElementList(Pieces);

        public Point3d PointAtDistance(double distance)
        {
            List<Curve> curves = Curves.ToList();
            for (int i = 0; ; i++)
            {
                if (distance <= curves[i].Length || i == curves.Count - 1) return curves[i].PointAtDistance(distance);
                distance -= curves[i].Length;
            }
        }

        private Curve NearestCurve(Point3d point)
        {
            Matrix3d identity = Geo.Scales(1, 1, 1);
            return Curves.OrderBy(c => Geo.Dist(c.ProjectPointOnPerpendicular(ref point, ref identity), point)).First();
        }

        public Point3d ProjectPointOnPerpendicular(ref Point3d point, ref Matrix3d view) => NearestCurve(point).ProjectPointOnPerpendicular(ref point, ref view);
        internal override Point3d Nearest(Point3d point)
        {
            Matrix3d identity = Geo.Scales(1, 1, 1);
            return ProjectPointOnPerpendicular(ref point, ref identity);
        }

        public double DistanceAtPoint(Point3d point)
        {
            Curve nearest = NearestCurve(point);
            return Curves.TakeWhile(c => c != nearest).Sum(c => c.Length) + nearest.DistanceAtPoint(ref point);
        }

        internal override void Apply(Transform3d transform) => Pieces.ForEach(p => p.Apply(transform));

        internal override ElementBase Copy()
        {
            var copy = (ComplexStringImpl)base.Copy();
            copy.Pieces = Pieces.Select(p => { var c = p.Copy(); c.Parent = copy; return c; }).ToList();
            return copy;
        }
    }

    /// <summary>A closed polygon of lines, solid or a hole.</summary>
    internal sealed class ComplexShapeImpl : ElementBase, ComplexShapeElement
    {
        internal List<Point3d> Vertices;
        internal bool Hole;

        internal override MsdElementType Type => MsdElementType.msdElementTypeComplexShape;
        private IEnumerable<ElementBase> Edges =>
            Enumerable.Range(1, Vertices.Count - 1).Select(i => new LineImpl(new[] { Vertices[i - 1], Vertices[i] }) { Parent = this });
        public ElementEnumerator GetSubElements() => new ElementList(Edges);
        public bool IsClosedElement() => Vertices.Count > 3 && Geo.Dist(Vertices[0], Vertices[Vertices.Count - 1]) < 1e-9;
        public bool IsHole => Hole;
        public double Area() => Math.Abs(Enumerable.Range(1, Vertices.Count - 1)
            .Sum(i => Vertices[i - 1].X * Vertices[i].Y - Vertices[i].X * Vertices[i - 1].Y)) / 2;
        internal override Point3d Nearest(Point3d point) => Edges.Select(e => e.Nearest(point)).OrderBy(p => Geo.Dist(p, point)).First();
        internal override void Apply(Transform3d transform) => Vertices = Vertices.Select(v => Geo.Apply(transform, v)).ToList();

        internal override ElementBase Copy()
        {
            var copy = (ComplexShapeImpl)base.Copy();
            copy.Vertices = new List<Point3d>(Vertices);
            return copy;
        }
    }

    /// <summary>Text whose data entry regions each hold one field.</summary>
    internal sealed class TextImpl : ElementBase, TextElement
    {
        internal Point3d Origin;
        internal string Value = string.Empty;
        internal string[] Fields = new string[0];

        internal override MsdElementType Type => MsdElementType.msdElementTypeText;
        public int DataEntryRegionsCount => Fields.Length;
        /// <summary>
        /// Text can only be set here, unlike MicroStation, where it can also be read.
        /// </summary>
        public string Text { set => Value = value; }
        public void set_DataEntryRegionText(int index, string text) => Fields[index - 1] = text;
        internal override Point3d Nearest(Point3d point) => Origin;
        internal override void Apply(Transform3d transform) => Origin = Geo.Apply(transform, Origin);

        internal override ElementBase Copy()
        {
            var copy = (TextImpl)base.Copy();
            copy.Fields = (string[])Fields.Clone();
            return copy;
        }
    }

    /// <summary>A named cell: its children, its origin and its orientation.</summary>
    internal sealed class CellImpl : ElementBase, CellElement
    {
        internal string Name;
        internal Point3d Origin;
        internal Matrix3d Orientation = Geo.Scales(1, 1, 1);
        internal List<ElementBase> Children = new List<ElementBase>();
        /// <summary>The element enumeration: the list holding each element, its index there and its depth.</summary>
        private List<Tuple<List<ElementBase>, int, int>> walk;
        private int current;

        internal override MsdElementType Type => MsdElementType.msdElementTypeCellHeader;
        internal override IEnumerable<ElementBase> Components => Children;
        public ElementEnumerator GetSubElements() => new ElementList(Children);
        internal override Point3d Nearest(Point3d point) =>
            Children.Select(c => c.Nearest(point)).DefaultIfEmpty(Origin).OrderBy(p => Geo.Dist(p, point)).First();

        public void Transform(ref Transform3d transform) => Apply(transform);

        internal override void Apply(Transform3d transform)
        {
            Origin = Geo.Apply(transform, Origin);
            Orientation = Geo.Mul(transform.Matrix, Orientation);
            Children.ForEach(c => c.Apply(transform));
        }

        public int DrawToEnhancedMetafile(int width, int height, bool drawBackground)
        {
            // Always throws in this stub, unlike MicroStation, which draws the cell into an
            // enhanced metafile of the given size.
            throw new NotSupportedException("The stand-in host does no rendering.");
        }

        public void ResetElementEnumeration()
        {
            walk = new List<Tuple<List<ElementBase>, int, int>>();
            Walk(Children, 0);
            current = -1;
        }

        private void Walk(List<ElementBase> children, int depth)
        {
            for (int i = 0; i < children.Count; i++)
            {
                walk.Add(Tuple.Create(children, i, depth));
                if (children[i] is CellImpl cell) Walk(cell.Children, depth + 1);
            }
        }

        public bool MoveToNextElement(bool enterComplex, ref int depth)
        {
            do current++; while (current < walk.Count && !enterComplex && walk[current].Item3 > 0);
            if (current >= walk.Count) return false;
            depth = walk[current].Item3;
            return true;
        }

        public Element CopyCurrentElement() => walk[current].Item1[walk[current].Item2].Copy();

        public void ReplaceCurrentElement(Element element)
        {
            var replacement = (ElementBase)element;
            replacement.Parent = this;
            walk[current].Item1[walk[current].Item2] = replacement;
        }

        internal override ElementBase Copy()
        {
            var copy = (CellImpl)base.Copy();
            copy.Children = Children.Select(c => { var child = c.Copy(); child.Parent = copy; return child; }).ToList();
            copy.walk = null;
            return copy;
        }
    }
}

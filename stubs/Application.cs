// Plain stand-in for the CAD host's interop application, written from the add-in's calls: the
// Application functions that src/ calls, over the session state that Host.cs keeps.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Bentley.DgnPlatformNET;
using Bentley.Interop.MicroStationDGN;

namespace HostStandIn
{
    /// <summary>
    /// Sends what the host would display into Host's message list, and does the point, vector and
    /// matrix math in plain code through Geo; the models, file and selection come from Host.
    /// </summary>
    internal sealed class AppImpl : Application
    {
        public MessageCenter MessageCenter { get; } = new Messages();
        public ModelReference ActiveModelReference { get; } = new ModelRef();
        public DesignFile ActiveDesignFile { get; } = new ActiveFile();
        public ActiveSettings ActiveSettings { get; } = new Active();
        public CommandState CommandState => Host.Commands;
        /// <summary>
        /// Command and prompt text only go into Host.Messages, whereas MicroStation shows them in
        /// its status area.
        /// </summary>
        public void ShowCommand(string command) => Host.Messages.Add("Command: " + command);
        public void ShowPrompt(string prompt) => Host.Messages.Add("Prompt: " + prompt);
        /// <summary>
        /// The conversion mode is ignored, and the file is read in the XML format that
        /// CellLibrary.Read parses, not as a MicroStation cell library.
        /// </summary>
        public void AttachCellLibrary(string fileName, MsdConversionMode conversionMode) => Host.CellLibrary = CellLibrary.Read(fileName);

        /// <summary>Throws, as a host does, when the attached library holds no such cell.</summary>
        public CellElement CreateCellElement3(string cellName, Point3d origin, bool testForConflicts)
        {
            if (Host.CellLibrary == null || !Host.CellLibrary.TryGetValue(cellName ?? string.Empty, out CellImpl definition))
                throw new COMException("Cell '" + cellName + "' not found in the attached cell library.");
            var cell = (CellImpl)definition.Copy();
            cell.Apply(new Transform3d { Matrix = Geo.Scales(1, 1, 1), Translation = origin });
            return cell;
        }

        public LineElement CreateLineElement2(Element template, ref Point3d startPoint, ref Point3d endPoint) => new LineImpl(new[] { startPoint, endPoint });
        public double Point3dDistance(ref Point3d point1, ref Point3d point2) => Geo.Dist(point1, point2);
        public Point3d Point3dSubtract(ref Point3d point1, ref Point3d point2) => Geo.Sub(point1, point2);
        public Point3d Point3dAddScaled(ref Point3d origin, ref Point3d vector, double scale) => Geo.Add(origin, Geo.Scale(vector, scale));
        public double Point3dCrossProductXY(ref Point3d vector1, ref Point3d vector2) => vector1.X * vector2.Y - vector1.Y * vector2.X;
        public Point3d Point3dRotateXY(ref Point3d point, double angle) => Geo.RotateXY(point, angle);
        public Point3d Point3dZero() => Geo.P(0, 0);
        public Point3d Point3dFromXYZ(double x, double y, double z) => Geo.P(x, y, z);

        public bool Point3dEqualTolerance(ref Point3d point1, ref Point3d point2, double tolerance) =>
            Math.Abs(point1.X - point2.X) <= tolerance && Math.Abs(point1.Y - point2.Y) <= tolerance && Math.Abs(point1.Z - point2.Z) <= tolerance;

        public Point3d Point3dNormalize(ref Point3d vector)
        {
            double length = Geo.Dist(vector, Geo.P(0, 0));
            return length == 0 ? vector : Geo.Scale(vector, 1 / length);
        }

        public Point3d Point3dCrossProduct(ref Point3d a, ref Point3d b) => Geo.P(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        public Point3d Point3dFromVector3d(ref Vector3d vector) => Geo.P(vector.X, vector.Y, vector.Z);
        public Vector3d Vector3dFromPoint3d(Point3d point) => new Vector3d { X = point.X, Y = point.Y, Z = point.Z };

        /// <summary>The signed angle that turns the first vector onto the second in the XY plane.</summary>
        public double Vector3dAngleBetweenVectorsXY(ref Vector3d vector1, ref Vector3d vector2) =>
            Math.Atan2(vector1.X * vector2.Y - vector1.Y * vector2.X, vector1.X * vector2.X + vector1.Y * vector2.Y);

        public Vector3d Vector3dRotateXY(ref Vector3d vector, double angle)
        {
            Point3d rotated = Geo.RotateXY(Geo.P(vector.X, vector.Y, vector.Z), angle);
            return new Vector3d { X = rotated.X, Y = rotated.Y, Z = rotated.Z };
        }

        public Matrix3d Matrix3dIdentity() => Geo.Scales(1, 1, 1);
        public Matrix3d Matrix3dFromScaleFactors(double x, double y, double z) => Geo.Scales(x, y, z);

        public Matrix3d Matrix3dFromVectorAndRotationAngle(ref Point3d axis, double angle)
        {
            Point3d u = Point3dNormalize(ref axis);
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
            return new Matrix3d
            {
                XX = t * u.X * u.X + c, XY = t * u.X * u.Y - s * u.Z, XZ = t * u.X * u.Z + s * u.Y,
                YX = t * u.X * u.Y + s * u.Z, YY = t * u.Y * u.Y + c, YZ = t * u.Y * u.Z - s * u.X,
                ZX = t * u.X * u.Z - s * u.Y, ZY = t * u.Y * u.Z + s * u.X, ZZ = t * u.Z * u.Z + c
            };
        }

        /// <summary>True for a pure rotation about Z, giving its angle.</summary>
        public bool Matrix3dIsXYRotation(ref Matrix3d m, ref double angle)
        {
            const double tolerance = 1e-9;
            if (new[] { m.XZ, m.YZ, m.ZX, m.ZY, m.ZZ - 1, m.XX - m.YY, m.XY + m.YX, m.XX * m.XX + m.YX * m.YX - 1 }.Any(v => Math.Abs(v) > tolerance))
                return false;
            angle = Math.Atan2(m.YX, m.XX);
            return true;
        }

        public Transform3d Transform3dFromMatrix3dAndFixedPoint3d(ref Matrix3d matrix, ref Point3d fixedPoint) =>
            new Transform3d { Matrix = matrix, Translation = Geo.Sub(fixedPoint, Geo.Mul(matrix, fixedPoint)) };

        /// <summary>1 inside, 0 on the boundary, -1 outside.</summary>
        public int Point3dInPolygonXY(Point3d point, Point3d[] polygon, double tolerance)
        {
            bool inside = false;
            for (int i = 0, j = polygon.Length - 1; i < polygon.Length; j = i++)
            {
                Point3d a = polygon[j], b = polygon[i];
                if (Geo.Dist(new LineImpl(new[] { a, b }).Nearest(point), point) <= tolerance) return 0;
                if ((b.Y > point.Y) != (a.Y > point.Y) && point.X < (a.X - b.X) * (point.Y - b.Y) / (a.Y - b.Y) + b.X) inside = !inside;
            }
            return inside ? 1 : -1;
        }

        public int UpdateGraphicGroupNumber() => ++Host.ActiveModel.GetDgnFile().GraphicGroups;

        private sealed class Messages : MessageCenter
        {
            /// <summary>
            /// The details text and openAlertDialog are ignored, so no alert dialog ever opens
            /// here, although MicroStation can open one.
            /// </summary>
            public void AddMessage(string message, string details, MsdMessageCenterPriority priority, bool openAlertDialog) =>
                Host.Messages.Add(priority.ToString().Replace("msdMessageCenterPriority", string.Empty) + ": " + message);
        }

        /// <summary>A model of the session; without one, whichever model is active.</summary>
        internal sealed class ModelRef : ModelReference
        {
            private readonly DgnModel model;
            internal ModelRef(DgnModel model = null) { this.model = model; }
            private DgnModel Model => model ?? Host.ActiveModel;
            public void AddElement(Element element) => Model.Add((ElementBase)element);
            public string Name => Model.GetModelInfo().Name;
            public string DefaultLogicalName => Model.GetModelInfo().DefaultRefLogical;
            public bool IsActive => Model == Host.ActiveModel;
            public bool AnyElementsSelected => Host.Selection.Count > 0;
            public ElementEnumerator GetSelectedElements() => new ElementList(Host.Selection);
        }

        private sealed class ActiveFile : DesignFile, LevelTable
        {
            public string Name => Path.GetFileName(Host.ActiveModel.GetDgnFile().GetFileName());
            public LevelTable Levels => this;

            public Level Find(string name, object reserved)
            {
                if (!Host.ActiveModel.GetDgnFile().Levels.Contains(name)) throw new COMException("Level '" + name + "' not found.");
                return new Level();
            }
        }

        private sealed class Active : ActiveSettings
        {
            /// <summary>
            /// The active scale and angle are fixed at 1,1,1 and 0 here, while MicroStation returns
            /// the user's current active scale and angle.
            /// </summary>
            public Point3d Scale => Geo.P(1, 1, 1);
            public double Angle => 0;
        }
    }
}

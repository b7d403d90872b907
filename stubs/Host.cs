// The stand-in host's own driving surface, in one place: a session with an active design, the input
// of a user (keyins, data points, cursor motion, reset) delivered to the running command or tool,
// and what a run leaves behind (elements, items, messages, temporary drawing). The example host and
// the tests use it; src/ never does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Xml.Linq;
using Bentley.CifNET.GeometryModel.SDK;
using Bentley.DgnPlatformNET;
using Bentley.GeometryNET;
using Bentley.Interop.MicroStationDGN;
using Bentley.MstnPlatformNET;

namespace HostStandIn
{
    public static class Host
    {
        /// <summary>How far from an element a data point may be and still locate it.</summary>
        private const double LocateTolerance = 1;
        internal static readonly AppImpl App = new AppImpl();
        internal static readonly Commands Commands = new Commands();
        internal static DgnModel ActiveModel;
        internal static Dictionary<string, CellImpl> CellLibrary;
        internal static readonly List<Element> Selection = new List<Element>();
        internal static Matrix3d ViewRotation;
        private static Assembly addIn;
        private static List<XElement> keyins = new List<XElement>();

        /// <summary>Message center lines, prompts, commands and notifications, in order.</summary>
        public static readonly List<string> Messages = new List<string>();
        /// <summary>Every redraw, with its drawing mode.</summary>
        public static readonly List<KeyValuePair<MsdDrawingMode, Element>> Drawn = new List<KeyValuePair<MsdDrawingMode, Element>>();

        static Host() { NewDesign("design.dgn"); }

        /// <summary>A new session on an empty design file with one model: no command, selection, messages or cell library.</summary>
        public static DgnModel NewDesign(string fileName, string modelName = "Default", string logicalName = "")
        {
            ActiveModel = new DgnModel(new DgnFile(fileName), modelName, logicalName);
            Commands.StartDefaultCommand();
            Selection.Clear();
            Messages.Clear();
            Drawn.Clear();
            CellLibrary = null;
            ViewRotation = Geo.Scales(1, 1, 1);
            return ActiveModel;
        }

        public static DgnModel AttachReference(string fileName, string modelName, string logicalName, bool missingFile = false)
        {
            var model = new DgnModel(new DgnFile(fileName), modelName, logicalName);
            ActiveModel.Attachments.Add(new DgnAttachment(model, missingFile));
            return model;
        }

        public static void AddLevel(string name) => ActiveModel.GetDgnFile().Levels.Add(name);
        public static void RotateView(double angle)
        {
            Point3d zAxis = Geo.P(0, 0, 1);
            ViewRotation = App.Matrix3dFromVectorAndRotationAngle(ref zAxis, angle);
        }
        public static void Select(params Element[] elements) { Selection.Clear(); Selection.AddRange(elements); }

        public static Element Line(params Point3d[] vertices) => new LineImpl(vertices);
        public static Element Arc(Point3d center, double radius, double startAngle, double sweep) =>
            new ArcImpl { Center = center, Radius = radius, Start = startAngle, Sweep = sweep };
        public static Element ComplexString(params Element[] pieces) => new ComplexStringImpl(pieces.Cast<ElementBase>());

        public static Element Add(Element element, DgnModel model = null, bool locked = false, bool graphical = true)
        {
            var stored = (ElementBase)element;
            stored.IsLocked = locked;
            stored.IsGraphical = graphical;
            (model ?? ActiveModel).Add(stored);
            return element;
        }

        /// <summary>An alignment of the given name built on an element of a model.</summary>
        public static void AddAlignment(string name, Element element) =>
            ((ElementBase)element).Model.Alignments.Add(new Alignment { Name = name, Element = (ElementBase)element });

        /// <summary>Loads the add-in as the host does: constructs its [AddIn] class, reads its keyin table and calls Run.</summary>
        public static void LoadAddIn(Assembly assembly, params string[] commandLine)
        {
            IEnumerable<Type> types;
            try { types = assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null); }
            Type type = types.First(t => t.IsDefined(typeof(AddInAttribute), false));
            using (Stream table = assembly.GetManifestResourceStream("commands.xml"))
                keyins = XDocument.Load(table).Root.Elements("Keyin").ToList();
            addIn = assembly;
            ((AddIn)Activator.CreateInstance(type, IntPtr.Zero)).Load(commandLine);
        }

        /// <summary>Runs the handler that the add-in's keyin table gives for the keyin's words, with the rest of the keyin; false when none does.</summary>
        public static bool Keyin(string keyin)
        {
            foreach (XElement entry in keyins)
            {
                string words = (string)entry.Attribute("Words"), handler = (string)entry.Attribute("Handler");
                if (!(keyin + " ").StartsWith(words + " ", StringComparison.OrdinalIgnoreCase)) continue;
                MethodInfo method = addIn.GetType(handler.Substring(0, handler.LastIndexOf('.')), true).GetMethod(handler.Substring(handler.LastIndexOf('.') + 1));
                try { method.Invoke(null, new object[] { keyin.Substring(words.Length).Trim() }); }
                catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
                return true;
            }
            return false;
        }

        /// <summary>To the running tool; else to the running locate command: the first point locates, the next accepts.</summary>
        public static void DataPoint(Point3d point)
        {
            Commands.Cursor = point;
            ILocateCommandEvents command = Commands.Locate;
            if (Commands.Tool != null) Commands.Tool.DataButton(Event(point));
            else if (command != null && Commands.Located != null)
            {
                Element located = Commands.Located;
                Commands.Located = null;
                Commands.Dynamics = false;
                command.Accept(located, ref point, Commands.View);
            }
            else if (command != null)
            {
                ElementBase found = Locate(point);
                bool accepted = false;
                if (found == null) command.LocateFailed();
                else command.LocateFilter(found, ref point, ref accepted);
                if (accepted && Commands.Locate == command) Commands.Located = found;
            }
        }

        /// <summary>Cursor motion, delivered once dynamics have started.</summary>
        public static void Motion(Point3d point)
        {
            Commands.Cursor = point;
            if (!Commands.Dynamics) return;
            if (Commands.Tool != null) Commands.Tool.DynamicFrame(Event(point));
            else Commands.Locate?.Dynamics(ref point, Commands.View, MsdDrawingMode.msdDrawingModeTemporary);
        }

        public static void Reset()
        {
            if (Commands.Tool != null) Commands.Tool.ResetButton(Event(Commands.Cursor));
            else if (Commands.Locate != null)
            {
                Commands.Located = null;
                Commands.Dynamics = false;
                Commands.Locate.LocateReset();
            }
        }

        private static DgnButtonEvent Event(Point3d point) => new DgnButtonEvent { Point = new DPoint3d { X = point.X, Y = point.Y, Z = point.Z } };

        /// <summary>The nearest element that the locate criteria allow, in the active model and the attachments shown.</summary>
        private static ElementBase Locate(Point3d point) =>
            ActiveModel.Store.Concat(ActiveModel.Attachments.Where(a => !a.IsMissingFile).SelectMany(a => a.GetDgnModel().Store))
                .Where(e => e.IsGraphical && Commands.Criteria.Allows(e.Type))
                .Select(e => new { Element = e, Gap = Geo.Dist(e.Nearest(point), point) })
                .Where(c => c.Gap <= LocateTolerance).OrderBy(c => c.Gap).FirstOrDefault()?.Element;

        public static List<Element> Elements(DgnModel model = null) => (model ?? ActiveModel).Store.Cast<Element>().ToList();

        /// <summary>A property of an item on the element, or null when it carries no such item or value.</summary>
        public static string ItemValue(Element element, string library, string itemType, string property) =>
            ((ElementBase)element).Items.TryGetValue(library + ":" + itemType, out Dictionary<string, string> values)
            && values.TryGetValue(property, out string value) ? value : null;

        public static ElementState State(Element element)
        {
            var stored = (ElementBase)element;
            var cell = stored as CellImpl;
            var texts = new List<TextImpl>();
            void Collect(IEnumerable<ElementBase> children) { foreach (var c in children) { if (c is TextImpl t) texts.Add(t); Collect(c.Components); } }
            Collect(stored.Components);
            return new ElementState
            {
                CellName = cell?.Name,
                Origin = cell?.Origin ?? default(Point3d),
                Angle = cell == null ? 0 : Math.Atan2(cell.Orientation.YX, cell.Orientation.XX),
                GraphicGroup = stored.GraphicGroup,
                Text = string.Join("|", texts.Select(t => t.Value)),
                Vertices = (stored as LineImpl)?.GetVertices(),
                Level = (int)stored.Level,
                Color = stored.ColorValue,
                Style = stored.StyleValue,
                Weight = stored.WeightValue
            };
        }
    }

    /// <summary>What a run reads back of an element.</summary>
    public sealed class ElementState
    {
        public string CellName, Text;
        public Point3d Origin;
        public double Angle;
        public Point3d[] Vertices;
        public int GraphicGroup, Level, Color, Style, Weight;
    }

    internal sealed class Commands : CommandState, View
    {
        internal ILocateCommandEvents Locate;
        internal DgnPrimitiveTool Tool;
        internal Criteria Criteria = new Criteria();
        internal ElementBase Located;
        internal bool Dynamics;
        internal Point3d Cursor;

        internal View View => this;
        public Matrix3d Rotation => Host.ViewRotation;

        public void StartLocate(ILocateCommandEvents command)
        {
            StartDefaultCommand();
            Locate = command;
            command.Start();
        }

        public LocateCriteria CreateLocateCriteria(bool replaceCriteria) => new Criteria();
        public void SetLocateCriteria(LocateCriteria criteria) => Criteria = (Criteria)criteria;

        /// <summary>The stand-in host does not snap input points to elements.</summary>
        public void EnableAccuSnap() { }

        public void StartDynamics() => Dynamics = true;

        /// <summary>Ends the running command or tool.</summary>
        public void StartDefaultCommand()
        {
            ILocateCommandEvents running = Locate;
            Locate = null;
            Tool = null;
            Located = null;
            Dynamics = false;
            Criteria = new Criteria();
            running?.Cleanup();
        }
    }

    internal sealed class Criteria : LocateCriteria
    {
        /// <summary>Null allows every type, as a new criteria does until ExcludeAllTypes.</summary>
        private HashSet<MsdElementType> types;
        public void IncludeType(MsdElementType type) => types?.Add(type);
        public void ExcludeAllTypes() => types = new HashSet<MsdElementType>();
        internal bool Allows(MsdElementType type) => types == null || types.Contains(type);
    }
}

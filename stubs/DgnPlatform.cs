// Plain stand-in for the CAD host's DgnPlatform API, written from the add-in's calls: files with
// their levels, models holding the element store, reference attachments, the primitive tool life
// cycle and notifications. Elements of both APIs share one store per model (see Elements.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using Bentley.CifNET.GeometryModel.SDK;
using Bentley.GeometryNET;
using Bentley.Interop.MicroStationDGN;
using HostStandIn;

namespace Bentley.DgnPlatformNET
{
    public class DgnFile
    {
        internal readonly string FileName;
        internal readonly List<string> Levels = new List<string> { "Default" };
        internal readonly Dictionary<string, ItemTypeLibrary> Libraries = new Dictionary<string, ItemTypeLibrary>();
        internal readonly List<DgnModel> Models = new List<DgnModel>();
        internal int GraphicGroups;
        /// <summary>Element ids are unique within one file only.</summary>
        internal long LastId;

        internal DgnFile(string fileName) { FileName = fileName; }
        public string GetFileName() => FileName;
        public FileLevelCache GetLevelCache() => new FileLevelCache(this);
    }

    public class FileLevelCache
    {
        private readonly DgnFile file;
        internal FileLevelCache(DgnFile file) { this.file = file; }

        /// <summary>Null when the file has no level of that name; level ids count from 1.</summary>
        public LevelHandle GetLevelByName(string name, bool ignoreCase)
        {
            int index = file.Levels.FindIndex(l => string.Equals(l, name, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal));
            return index < 0 ? null : new LevelHandle { LevelId = (LevelId)(index + 1) };
        }
    }

    public class LevelHandle
    {
        public LevelId LevelId { get; internal set; }
        public LevelDefinitionLineStyle GetByLevelLineStyle() => new LevelDefinitionLineStyle();
    }

    /// <summary>0 is no level.</summary>
    public enum LevelId : uint { }

    /// <summary>The line style of a level, which an element styled by level shows; the stand-in draws nothing.</summary>
    public class LevelDefinitionLineStyle { }

    public class ModelInfo
    {
        public string Name { get; internal set; }
        public string DefaultRefLogical { get; internal set; }
    }

    public class DgnModel
    {
        private readonly DgnFile file;
        private readonly ModelInfo info;
        internal readonly List<ElementBase> Store = new List<ElementBase>();
        internal readonly List<DgnAttachment> Attachments = new List<DgnAttachment>();
        internal readonly List<Alignment> Alignments = new List<Alignment>();

        internal DgnModel(DgnFile file, string name, string logicalName)
        {
            this.file = file;
            info = new ModelInfo { Name = name, DefaultRefLogical = logicalName };
            file.Models.Add(this);
        }

        public DgnFile GetDgnFile() => file;
        public ModelInfo GetModelInfo() => info;
        public IEnumerable<DgnAttachment> GetDgnAttachments() => Attachments;
        public IEnumerable<Elements.Element> GetGraphicElements() => Store.Where(e => e.IsGraphical).Select(e => new Elements.Element(e)).ToList();

        /// <summary>Finds elements and the components of complex ones.</summary>
        public Elements.Element FindElementById(ElementId id)
        {
            ElementBase found = Store.SelectMany(Tree).FirstOrDefault(e => e.ID64 == id.Value);
            return found == null ? null : new Elements.Element(found);
        }

        private static IEnumerable<ElementBase> Tree(ElementBase element) => new[] { element }.Concat(element.Components.SelectMany(Tree));

        /// <summary>Gives the element and its components their ids and takes it into the store.</summary>
        internal void Add(ElementBase element)
        {
            foreach (ElementBase e in Tree(element))
            {
                e.ID64 = ++file.LastId;
                e.Model = this;
            }
            Store.Add(element);
        }
    }

    public class DgnAttachment
    {
        private readonly DgnModel model;
        internal DgnAttachment(DgnModel model, bool missingFile) { this.model = model; IsMissingFile = missingFile; }
        public bool IsMissingFile { get; }
        public DgnModel GetDgnModel() => model;
        public DgnAttachment AsDgnAttachment() => this;
    }

    public struct ElementId
    {
        internal readonly long Value;
        public ElementId(ref long id) { Value = id; }
    }

    public class DgnButtonEvent
    {
        public DPoint3d Point { get; internal set; }
    }

    public static class AccuSnap
    {
        /// <summary>The stand-in host does not snap input points to elements.</summary>
        public static bool SnapEnabled { set { } }
    }

    /// <summary>A tool that the host hands data points, reset and cursor motion (see Host).</summary>
    public abstract class DgnPrimitiveTool
    {
        protected DgnPrimitiveTool(int toolId, int promptId) { }

        protected abstract bool OnDataButton(DgnButtonEvent ev);
        protected abstract bool OnResetButton(DgnButtonEvent ev);
        protected abstract void OnRestartTool();
        protected virtual void OnPostInstall() { }
        protected virtual void OnDynamicFrame(DgnButtonEvent ev) { }
        protected void BeginDynamics() => Host.Commands.Dynamics = true;

        protected virtual void ExitTool()
        {
            if (Host.Commands.Tool == this) Host.Commands.StartDefaultCommand();
        }

        protected virtual bool OnReinitialize()
        {
            OnRestartTool();
            return true;
        }

        /// <summary>Ends the running command and makes this the running tool.</summary>
        public void InstallTool()
        {
            Host.Commands.StartDefaultCommand();
            Host.Commands.Tool = this;
            OnPostInstall();
        }

        internal void DataButton(DgnButtonEvent ev) => OnDataButton(ev);
        internal void ResetButton(DgnButtonEvent ev) => OnResetButton(ev);
        internal void DynamicFrame(DgnButtonEvent ev) => OnDynamicFrame(ev);
    }

    /// <summary>Gives an element its level and its color, style and weight.</summary>
    public class ElementPropertiesSetter
    {
        private LevelId level;
        private int color, style, weight;
        public void SetLevel(LevelId level) => this.level = level;
        public void SetColor(uint color) => this.color = unchecked((int)color);
        public void SetLinestyle(int style, LevelDefinitionLineStyle levelStyle) => this.style = style;
        public void SetWeight(uint weight) => this.weight = unchecked((int)weight);

        public void Apply(Elements.Element element)
        {
            element.Stored.Level = level;
            element.Stored.ColorValue = color;
            element.Stored.StyleValue = style;
            element.Stored.WeightValue = weight;
        }
    }

    /// <summary>Temporary drawing is the host's rendering: the stand-in only records it.</summary>
    public class RedrawElems
    {
        public void DoRedraw(Elements.Element element) => element.Stored.Redraw(MsdDrawingMode.msdDrawingModeTemporary);
    }

    public enum OutputMessagePriority { Warning, Information }
    public enum NotifyTextAttributes { None }
    public enum OutputMessageAlert { None, Balloon }

    public class NotifyMessageDetails
    {
        internal readonly string Text;

        public NotifyMessageDetails(OutputMessagePriority priority, string briefMessage, string detailedMessage, NotifyTextAttributes attributes, OutputMessageAlert alert)
        {
            Text = priority + " " + alert + ": " + briefMessage;
        }
    }

    public static class NotificationManager
    {
        public static void OutputMessage(NotifyMessageDetails details) => Host.Messages.Add(details.Text);
    }
}

namespace Bentley.DgnPlatformNET.Elements
{
    /// <summary>The DgnPlatform view of an element of the store.</summary>
    public class Element
    {
        internal readonly ElementBase Stored;
        private readonly DgnModel model;

        internal Element(ElementBase stored, DgnModel model = null)
        {
            Stored = stored;
            this.model = model;
        }

        public Element ParentElement => Stored.Parent == null ? null : new Element(Stored.Parent);
        public void AddToModel() => model.Add(Stored);
    }

    public class LineElement : Element
    {
        private LineElement() : base(null) { }
    }

    public class LineStringElement : Element
    {
        public LineStringElement(DgnModel model, Element templateElement, DPoint3d[] points)
            : base(new LineImpl(points.Select(p => Geo.P(p.X, p.Y, p.Z))), model) { }
    }
}

namespace Bentley.GeometryNET
{
    public struct DPoint3d
    {
        internal double X, Y, Z;
    }
}

// Plain stand-in for the CAD host's civil geometry API, written from the add-in's calls: each DGN
// model that holds alignments has one geometric model; an alignment is built on an element of it.
using System;
using System.Collections.Generic;
using System.Linq;
using Bentley.CifNET.GeometryModel.SDK;
using Bentley.CifNET.SDK.Edit;
using Bentley.DgnPlatformNET;
using HostStandIn;

namespace Bentley.CifNET.SDK
{
    public class ConsensusConnection : IDisposable
    {
        private readonly DgnModel model;
        public ConsensusConnection(DgnAttachment attachment) { model = attachment.GetDgnModel(); }
        public IEnumerable<GeometricModel> GetAllGeometricModels() => new[] { GeometricModel.Of(model) }.Where(m => m != null);
        public void Dispose() { }
    }

    public static class ConsensusConnectionExtensions
    {
        public static GeometricModel GetActiveGeometricModel(ConsensusConnectionEdit connection) => GeometricModel.Of(connection.Model);
    }
}

namespace Bentley.CifNET.SDK.Edit
{
    public class ConsensusConnectionEdit
    {
        internal DgnModel Model;
        public static ConsensusConnectionEdit GetActive() => new ConsensusConnectionEdit { Model = Host.ActiveModel };
    }
}

namespace Bentley.CifNET.GeometryModel.SDK
{
    public class Alignment
    {
        internal ElementBase Element;
        public string Name { get; internal set; }
        public DgnModel DgnModel => Element.Model;

        /// <summary>The alignment built on the element; null for any other element.</summary>
        public static Alignment CreateFromElement(ConsensusConnectionEdit connection, DgnPlatformNET.Elements.Element element) =>
            element.Stored.Model?.Alignments.FirstOrDefault(a => a.Element == element.Stored);
    }

    public class GeometricModel
    {
        private DgnModel model;
        internal static GeometricModel Of(DgnModel model) => model.Alignments.Count == 0 ? null : new GeometricModel { model = model };
        public IEnumerable<Alignment> Alignments => model.Alignments;
    }
}

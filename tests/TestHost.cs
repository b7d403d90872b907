using System.IO;
using System.Xml.Serialization;
using Bentley.Interop.MicroStationDGN;
using HostStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PlaceBlockGroup.Tests
{
    /// <summary>
    /// Loads the add-in on the stand-in host as the host does, and starts each test on a new design
    /// with the settings at their defaults.
    /// </summary>
    internal static class TestHost
    {
        static TestHost()
        {
            Host.LoadAddIn(typeof(Program).Assembly);
        }

        /// <summary>
        /// The main-panel keyin's LoadMain cannot be compiled under Mono, because MainForm's
        /// ElementHost fields need WPF; its first step, taking the host's application as
        /// Program.microstation, is done here.
        /// </summary>
        internal static void Start()
        {
            Host.NewDesign("design.dgn");
            Properties.Settings.Default.Reset();
            typeof(Program).GetProperty("microstation").SetValue(null, Bentley.MstnPlatformNET.InteropServices.Utilities.ComApp);
            Program.conduit = null;
            Program.aecdb = Read<AECObjects.AECMergeDatabase>("aecmerge.xml");
            PayItemUtility.UpstreamPayItem = PayItemUtility.CenterPayItem = PayItemUtility.DownstreamPayItem = null;
        }

        internal static string Data(string name) => Path.Combine(Path.GetDirectoryName(typeof(TestHost).Assembly.Location), "data", name);

        internal static T Read<T>(string name)
        {
            using (var reader = new StreamReader(Data(name)))
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
        }

        internal static Point3d P(double x, double y) => new Point3d { X = x, Y = y };
    }
}

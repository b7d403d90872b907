/*
 * Checks add-in start-up: loading writes one start line to its log, and the keyin table accepts
 * known keyins and rejects unknown ones.
 */
using System;
using System.IO;
using System.Linq;
using HostStandIn;
using Xunit;

namespace PlaceBlockGroup.Tests
{
    public class StartTests
    {
        [Fact]
        public void LoadingTheAddInWritesTheStartLineToItsLog()
        {
            string log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Renvoto", "Logs", "PELTELINTrafficPlanning.Log");
            // Deleting first leaves only this load's line, so Single holds.
            File.Delete(log);
            Host.LoadAddIn(typeof(Program).Assembly);
            Assert.EndsWith(": >>PELTELIN PLACE CELL GROUP ORD STARTED", File.ReadAllLines(log).Single());
        }

        [Fact]
        public void TheKeyinTableRoutesTheAddInsKeyinsToTheirHandlers()
        {
            // Keyins need a design and the application set first.
            TestHost.Start();
            Assert.True(Host.Keyin("placecellgroup updatestation"));
            Assert.False(Host.Keyin("PlaceCellGroup Close"));
            // The main panel keyin reaches LoadMain, which Mono cannot compile: MainForm needs WPF.
            Assert.Contains("MainForm", Assert.Throws<TypeLoadException>(() => Host.Keyin("PlaceCellGroup Open")).Message);
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.DgnEC;
using Bentley.ECObjects.Schema;
using Bentley.Interop.MicroStationDGN;
using HostStandIn;
using Xunit;
using static PlaceBlockGroup.Tests.TestHost;

namespace PlaceBlockGroup.Tests
{
    /// <summary>
    /// Place Conduit: the panel makes sure the ConduitIT item type exists, looks the chosen pay item
    /// up in the history and installs DrawConduitLines; data points, then reset, place the conduit.
    /// </summary>
    public class ConduitTests
    {
        /// <summary>
        /// This is the second category of the pay item database. xUnit builds a new instance for
        /// each test, so a description changed by one test does not reach another.
        /// </summary>
        private readonly List<PayItem> conduits = Read<PayitemDatabase>("payitemdb.xml").Categories[1].PayItems;

        public ConduitTests()
        {
            Start();
            Host.AddLevel("CONDUIT");
            new ConduitPayItemItemTypes().Create();
        }

        private static void Draw(params Point3d[] points)
        {
            DrawConduitLines.InstallNewInstance();
            foreach (Point3d point in points)
                Host.DataPoint(point);
            Host.Reset();
        }

        [Fact]
        public void PlacesATaggedLineStringOnThePayItemsLevelAndRestartsForTheNext()
        {
            Program.Settings.ConduitPayItemHistory = conduits.Select(p => new Conduits(p)).ToList();
            // A history entry is found by its display text, which is the pay item number, a hyphen
            // and the description.
            Program.conduit = Conduits.GetPavementMarkingFromName(Program.Settings.ConduitPayItemHistory, "0630 2 11-Conduit, Open Trench");
            DrawConduitLines.InstallNewInstance();
            Host.DataPoint(P(0, 0));
            // Motion after the first point draws a temporary line string from the placed point to
            // the cursor.
            Host.Motion(P(10, 0));
            Assert.Equal("0,0 10,0", string.Join(" ", Host.State(Host.Drawn.Last().Value).Vertices.Select(v => v.X + "," + v.Y)));
            Host.DataPoint(P(10, 0));
            Host.DataPoint(P(10, 10));
            Host.Reset();

            Element conduit = Host.Elements().Single();
            ElementState state = Host.State(conduit);
            Assert.Equal("0,0 10,0 10,10", string.Join(" ", state.Vertices.Select(v => v.X + "," + v.Y)));
            // The tests expect CONDUIT as level 2; level 1 is the one an untagged line gets when
            // no conduit is chosen.
            Assert.Equal(2, state.Level);
            Assert.Equal(new[] { -1, -1, -1 }, new[] { state.Color, state.Style, state.Weight });
            Assert.Equal("0630 2 11", Host.ItemValue(conduit, "Conduits", "ConduitIT", "PayItemNumber"));
            Assert.Equal("Conduit, Open Trench", Host.ItemValue(conduit, "Conduits", "ConduitIT", "PayItemDescription"));
            Assert.Equal("LF", Host.ItemValue(conduit, "Conduits", "ConduitIT", "UnitOfMeasure"));
            // Association was never turned on here, so Alignment is stored empty.
            Assert.Equal("", Host.ItemValue(conduit, "Conduits", "ConduitIT", "Alignment"));

            // The command restarts after a reset, so two more points and a reset place a second
            // conduit.
            Host.DataPoint(P(20, 0));
            Host.DataPoint(P(30, 0));
            Host.Reset();
            Assert.Equal(2, Host.Elements().Count);
        }

        [Fact]
        public void FewerThanTwoPointsPlaceNothingAndNoChosenConduitPlacesAnUntaggedLineOnDefault()
        {
            // A single data point is too few for a line, so the reset places nothing.
            Draw(P(0, 0));
            Assert.Empty(Host.Elements());

            Draw(P(0, 0), P(5, 5));
            Element line = Host.Elements().Single();
            Assert.Equal(1, Host.State(line).Level);
            Assert.Null(Host.ItemValue(line, "Conduits", "ConduitIT", "PayItemNumber"));
        }

        /// <summary>
        /// Directional Bore gets 6 and 18 from the pay item's adhocs even though its description
        /// says 10/30. Open Trench has no such values and takes 10 and 30 from the text. Solid gets
        /// 0 and 0 whatever the text.
        /// </summary>
        [Theory]
        [InlineData(1, "Conduit, Directional Bore 10/30", 6, 18)]
        [InlineData(0, "Conduit, Open Trench 10/30", 10, 30)]
        [InlineData(0, "Conduit, Solid 10/30", 0, 0)]
        public void StripeAndSkipComeFromTheAdhocsElseFromTheDescriptionAndSolidHasNone(int index, string description, double stripe, double skip)
        {
            PayItem payItem = conduits[index];
            payItem.attributes.Description = description;
            var conduit = new Conduits(payItem);
            Assert.Equal(new[] { stripe, skip }, new[] { conduit.StripeLength, conduit.SkipLength });
        }

        [Fact]
        public void TheHistorySurvivesASaveAndLoad()
        {
            Program.Settings.ConduitPayItemHistory = conduits.Select(p => new Conduits(p)).ToList();
            Program.Settings.SaveSettings();
            // A fresh AppSettings reads back what SaveSettings stored, not the objects in
            // Program.Settings.
            var loaded = new AppSettings();
            loaded.LoadSettings();
            Assert.Equal(new[] { "0630 2 11-Conduit, Open Trench", "0630 2 12-Conduit, Directional Bore 10/30" }, loaded.ConduitPayItemHistory.Select(c => c.PayitemDisplay));
            Assert.Equal(18, loaded.ConduitPayItemHistory[1].SkipLength);
            Assert.Equal("CONDUIT", loaded.ConduitPayItemHistory[1].ConduitPayItem.attributes.Layer);
        }

        [Fact]
        public void TheItemTypeIsCreatedOnceAndAnOlderOneOnlyGainsAlignment()
        {
            // A second Create must not add classes: the Conduits schema still has only ConduitIT.
            new ConduitPayItemItemTypes().Create();
            FindInstancesScope scope = FindInstancesScope.CreateScope(Program.ActiveDgnFile, new FindInstancesScopeOption(DgnECHostType.All, false));
            Assert.Equal(1, DgnECManager.Manager.LocateSchemaInScope(scope, "DgnCustomItemTypes_Conduits", 1, 0, SchemaMatchType.LatestCompatible).ClassCount);

            // Start gives a new file in which an older Conduits library is written by hand, with
            // PayItemNumber as its only property.
            Start();
            ItemTypeLibrary library = ItemTypeLibrary.Create("Conduits", Program.ActiveDgnFile);
            library.AddItemType("ConduitIT").AddProperty("PayItemNumber");
            library.Write();
            Element tagged = Host.Add(Host.Line(P(0, 0), P(1, 0)));
            // The only graphic element, the line above, is tagged with this older item type before
            // Create runs again.
            new CustomItemHost(Program.ActiveDgnModel.GetGraphicElements().Single()).ApplyCustomItem(ItemTypeLibrary.FindByName("Conduits", Program.ActiveDgnFile).GetItemTypeByName("ConduitIT"));

            new ConduitPayItemItemTypes().Create();
            ItemType itemType = ItemTypeLibrary.FindByName("Conduits", Program.ActiveDgnFile).GetItemTypeByName("ConduitIT");
            Assert.NotNull(itemType.GetPropertyByName("Alignment"));
            // The upgrade adds Alignment only; UnitOfMeasure stays missing from the older item
            // type.
            Assert.Null(itemType.GetPropertyByName("UnitOfMeasure"));
            Assert.Equal("", Host.ItemValue(tagged, "Conduits", "ConduitIT", "Alignment"));
        }
    }
}

/*
 * Checks that a pay item number update rewrites PayItemNumber only where it equals the old number,
 * in both the PavementMarkings and Conduits libraries. Cells get a pay item attached directly,
 * conduits are drawn with the conduit line tool, and each element's stored value is read back
 * afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using Bentley.DgnPlatformNET;
using Bentley.Interop.MicroStationDGN;
using HostStandIn;
using Xunit;
using static PlaceBlockGroup.Tests.TestHost;
using Settings = PlaceBlockGroup.Properties.Settings;

namespace PlaceBlockGroup.Tests
{
    /// <summary>Tools and Settings: Update replaces the old pay item number with the new one.</summary>
    public class PayItemUpdaterTests
    {
        /// <summary>
        /// Pay items of all categories, flattened in file order; as the assertions show, index 0
        /// holds 0711 11 160 and index 1 holds 0711 11 170.
        /// </summary>
        private readonly List<PayItem> payItems;

        public PayItemUpdaterTests()
        {
            Start();
            Host.AddLevel("CONDUIT");
            payItems = Read<PayitemDatabase>("payitemdb.xml").Categories.SelectMany(c => c.PayItems).ToList();
            // Both item type libraries must exist before Cell or Conduit attaches items from them.
            new PayItemItemTypes().Create();
            new ConduitPayItemItemTypes().Create();
        }

        private Element Cell(int payItem)
        {
            // Set before Attach so the attached item carries this pay item's values.
            PayItemUtility.CenterPayItem = payItems[payItem];
            Element cell = Host.Add(Host.Line(P(0, 0), P(1, 0)));
            new PayItemItemTypes().Attach(cell);
            return cell;
        }

        private Element Conduit(int payItem, string number)
        {
            Program.conduit = new Conduits(payItems[payItem]);
            // The Id replaces the database number, so the conduit's PayItemNumber is the given
            // string.
            Program.conduit.ConduitPayItem.attributes.Id = number;
            DrawConduitLines.InstallNewInstance();
            Host.DataPoint(P(0, 0));
            Host.DataPoint(P(1, 0));
            // Reset ends the tool after the two points, leaving the conduit as the newest element.
            Host.Reset();
            return Host.Elements().Last();
        }

        private static string Number(Element element, string library, string itemType) => Host.ItemValue(element, library, itemType, "PayItemNumber");

        [Fact]
        public void ChangesExactlyTheMatchingNumbersInEveryLibraryOfTheActiveFile()
        {
            Element[] cells = { Cell(0), Cell(1) };
            Element[] conduits = { Conduit(2, "0711 11 160"), Conduit(3, "0630 2 12") };
            Settings.Default.userPayItemNumberOld = "0711 11 160";
            Settings.Default.userPayItemNumberNew = "0711 11 161";

            // Cell 0 and conduit 0 hold the old number and change; cell 1 and conduit 1 hold other
            // numbers and must not.
            PayItemUpdater.Update("PayItemNumber", Settings.Default.userPayItemNumberOld, Settings.Default.userPayItemNumberNew);

            Assert.Equal(new[] { "0711 11 161", "0711 11 170" }, cells.Select(c => Number(c, "PavementMarkings", "PCGIT")));
            Assert.Equal(new[] { "0711 11 161", "0630 2 12" }, conduits.Select(c => Number(c, "Conduits", "ConduitIT")));
            // A library missing from the file only logs a warning, and the update still reaches
            // the libraries that exist.
            Assert.Contains("Warning Balloon: GetSchema: LocateSchemaInScope failed for schema name 'DgnCustomItemTypes_SignITL'", Host.Messages);
            Assert.Contains("Information None: GetSchema: found 'DgnCustomItemTypes_Conduits'", Host.Messages);
        }

        [Fact]
        public void AnItemWhoseClassLacksThePropertyIsSkipped()
        {
            ItemTypeLibrary library = ItemTypeLibrary.FindByName("PavementMarkings", Program.ActiveDgnFile);
            library.AddItemType("Other").AddProperty("Name");
            library.Write();
            Host.Add(Host.Line(P(0, 0), P(1, 0)));
            // This line carries an item whose class has no PayItemNumber. Single works because it
            // is the only graphic element so far.
            new CustomItemHost(Program.ActiveDgnModel.GetGraphicElements().Single()).ApplyCustomItem(library.GetItemTypeByName("Other"));
            Element cell = Cell(0);

            PayItemUpdater.Update("PayItemNumber", "0711 11 160", "0711 11 161");

            Assert.Equal("0711 11 161", Number(cell, "PavementMarkings", "PCGIT"));
        }
    }
}

using System.Linq;
using Bentley.DgnPlatformNET;
using Bentley.Interop.MicroStationDGN;
using HostStandIn;
using Xunit;
using static PlaceBlockGroup.Tests.TestHost;
using Settings = PlaceBlockGroup.Properties.Settings;

namespace PlaceBlockGroup.Tests
{
    /// <summary>
    /// Select picks an alignment's element; Associate writes the selected alignment into the
    /// Alignment property of traffic elements (PCGIT) and conduits (ConduitIT).
    /// </summary>
    public class AlignmentTests
    {
        /// <summary>
        /// A reference alignment is named by its file, model, attachment logical name and alignment
        /// name, joined by colons, as the picks of CL-1 below assert.
        /// </summary>
        private const string Qualified = "roads.dgn:Design:Ref1:CL-1";
        private static readonly Settings settings = Settings.Default;
        private readonly DgnModel reference;
        private readonly Element referenceAlignment;

        public AlignmentTests()
        {
            Start();
            reference = Host.AttachReference("/data/roads.dgn", "Design", "Ref1");
            referenceAlignment = Host.Add(Host.ComplexString(Host.Line(P(0, 100), P(50, 100)), Host.Line(P(50, 100), P(100, 120))), reference);
            Host.AddAlignment("CL-1", referenceAlignment);
        }

        /// <summary>
        /// Both data points go to one spot, so the element located there is also the one accepted.
        /// </summary>
        private static void Pick(ILocateCommandEvents command, Point3d point)
        {
            Program.microstation.CommandState.StartLocate(command);
            Host.DataPoint(point);
            Host.DataPoint(point);
        }

        [Fact]
        public void SelectsAReferenceAlignmentAndAssociatesTrafficAndConduitElements()
        {
            // Both item type libraries must exist before a traffic line can be tagged or a conduit
            // placed with items.
            new PayItemItemTypes().Create();
            new ConduitPayItemItemTypes().Create();
            PayItemUtility.CenterPayItem = Read<PayitemDatabase>("payitemdb.xml").Categories[0].PayItems[0];
            Element traffic = Host.Add(Host.Line(P(0, 0), P(10, 0)));
            new PayItemItemTypes().Attach(traffic);
            // With association on, the conduit placed later in this test takes the selected
            // alignment without a separate associate step.
            settings.userAssocAlignment = true;

            // The traffic line has the id of the picked alignment in its reference.
            Pick(new SelectAlignment(), P(25, 100));
            Assert.Equal(Qualified, settings.userSelectedAlignment);

            // (5, 0) lies on the traffic line from (0, 0) to (10, 0).
            Pick(new AssociateAlignment(), P(5, 0));
            Assert.Equal(Qualified, Host.ItemValue(traffic, "PavementMarkings", "PCGIT", "Alignment"));

            Program.conduit = new Conduits(Read<PayitemDatabase>("payitemdb.xml").Categories[1].PayItems[0]);
            Host.AddLevel("CONDUIT");
            DrawConduitLines.InstallNewInstance();
            Host.DataPoint(P(0, 50));
            Host.DataPoint(P(10, 50));
            Host.Reset();
            // The conduit is the element added last, after the traffic line.
            Element conduit = Host.Elements().Last();
            Assert.Equal(Qualified, Host.ItemValue(conduit, "Conduits", "ConduitIT", "Alignment"));

            // With association off, the associate command stores an empty name on the conduit
            // instead of the selected one.
            settings.userAssocAlignment = false;
            Pick(new AssocConduitAlignment(), P(5, 50));
            Assert.Equal("", Host.ItemValue(conduit, "Conduits", "ConduitIT", "Alignment"));
        }

        [Fact]
        public void ActiveModelAlignmentsHaveShortNamesAndAPickedPieceResolvesThroughItsParent()
        {
            Element local = Host.Add(Host.ComplexString(Host.Line(P(0, 0), P(50, 0)), Host.Line(P(50, 0), P(100, 0))));
            Host.AddAlignment("CL-A", local);
            Pick(new SelectAlignment(), P(25, 0));
            Assert.Equal("CL-A", settings.userSelectedAlignment);

            // This gives the first line of the reference alignment, a piece and not the tagged
            // complex string, so the name must come from its parent.
            ElementEnumerator pieces = referenceAlignment.AsComplexStringElement().GetSubElements();
            pieces.MoveNext();
            Point3d point = P(25, 100);
            new SelectAlignment().Accept(pieces.Current, ref point, null);
            Assert.Equal(Qualified, settings.userSelectedAlignment);

            Program.microstation.CommandState.StartLocate(new PlaceCellsAtCursor());
            // (75, 0) lies on the second piece of CL-A, the line from (50, 0) to (100, 0).
            Host.DataPoint(P(75, 0));
            Assert.Equal("CL-A", settings.userElementId);

            // The reference's alignment has the id of CL-A in the active file.
            Program.microstation.CommandState.StartLocate(new PlaceCellsAtCursor());
            Host.DataPoint(P(25, 100));
            Assert.Equal("CL-1", settings.userElementId);
        }

        [Fact]
        public void ElementsFoundNowhereOrOnlyInAMissingAttachmentHaltTheSelectionAndOtherElementsAreIgnored()
        {
            DgnModel gone = Host.AttachReference("/data/gone.dgn", "Design", "Ref2", true);
            // Ids are unique per file only: this takes the ids of roads.dgn, so lost's is in gone.dgn alone.
            Host.Add(Host.ComplexString(Host.Line(P(0, 0), P(1, 0)), Host.Line(P(1, 0), P(2, 0))), gone);
            Element lost = Host.Add(Host.Line(P(0, 0), P(1, 0)), gone);
            Host.AddAlignment("CL-2", lost);
            settings.userSelectedAlignment = "before";
            Point3d point = P(0, 0);
            // lost exists only in gone.dgn, which the fourth argument attaches as missing. The
            // second line is never added to any model. The third is added untagged. Only the first
            // two raise the halt message, and none of the three changes the selection.
            new SelectAlignment().Accept(lost, ref point, null);
            new SelectAlignment().Accept(Host.Line(P(0, 0), P(1, 0)), ref point, null);
            new SelectAlignment().Accept(Host.Add(Host.Line(P(0, 0), P(1, 0))), ref point, null);
            Assert.Equal("before", settings.userSelectedAlignment);
            Assert.Equal(2, Host.Messages.Count(m => m == "Info: Unable to locate the alignment. Halting Place Panel command."));
        }

        /// <summary>
        /// Row 1 keeps the name and the selection. In row 2, association off empties the name but
        /// keeps the selection. In row 3, CL-9 is not an alignment in Ref1, so both the name and
        /// the stored selection become empty.
        /// </summary>
        [Theory]
        [InlineData(true, Qualified, Qualified, Qualified)]
        [InlineData(false, Qualified, "", Qualified)]
        [InlineData(true, "roads.dgn:Design:Ref1:CL-9", "", "")]
        public void TheAssociatedNameIsEmptyWhenAssociationIsOffOrTheAlignmentIsGone(bool associate, string selected, string name, string selectedAfter)
        {
            settings.userAssocAlignment = associate;
            settings.userSelectedAlignment = selected;
            Assert.Equal(name, AssocUtility.AssocAlignmentName);
            Assert.Equal(selectedAfter, settings.userSelectedAlignment);
        }

        [Fact]
        public void UntaggedPicksAreReportedAndTheCommandStartsAgain()
        {
            Host.Add(Host.Line(P(0, 0), P(10, 0)));
            Pick(new AssociateAlignment(), P(5, 0));
            Pick(new AssocConduitAlignment(), P(5, 0));
            // Each command shows its prompt twice: once at start and once on restarting after the
            // report, four in all.
            Assert.Equal(new[] { "Info: Not a traffic element.", "Info: Not a conduit element." }, Host.Messages.Where(m => m.StartsWith("Info")));
            Assert.Equal(4, Host.Messages.Count(m => m == "Command: Assoc Alignment"));
        }
    }
}

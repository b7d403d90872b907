/*
 * Drives the cell placing commands through simulated picks, motions and accepts, then checks where
 * cells land and how they are turned, grouped and tagged, plus the messages shown. Each test gets
 * a new design with reset settings, then an ARROW center cell offset 5 from the path and spaced 25
 * apart. Place picks a path, moves, accepts and returns every element after the path. Positions
 * are compared as one rounded string, so a single assertion covers count, order and coordinates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Bentley.Interop.MicroStationDGN;
using HostStandIn;
using Xunit;
using static PlaceBlockGroup.Tests.TestHost;
using Settings = PlaceBlockGroup.Properties.Settings;

namespace PlaceBlockGroup.Tests
{
    /// <summary>
    /// Place Pattern: the panel starts PlaceCellsAtCursor; the user picks a path, moves the cursor
    /// and accepts on the side where the cells go.
    /// </summary>
    public class PlaceCellsTests
    {
        /// <summary>
        /// Settings.Default itself; Start resets it for each test, and tests run one at a time.
        /// </summary>
        private static readonly Settings settings = Settings.Default;

        public PlaceCellsTests()
        {
            Start();
            settings.userCenterCell = "ARROW";
            settings.userCenterOffset = 5;
            settings.userSpacing = 25;
            // Its values 0711 11 160, Arrow and EA are what each placed cell is expected to carry.
            PayItemUtility.CenterPayItem = Read<PayitemDatabase>("payitemdb.xml").Categories[0].PayItems[0];
            new PayItemItemTypes().Create();
        }

        /// <summary>The cells placed along the path, after picking it at pick and accepting at cursor.</summary>
        private static List<ElementState> Place(Element path, Point3d pick, Point3d cursor)
        {
            FieldSetters.CellContainsEnterDataField(new Block { LibraryFilePath = Data("cells.xml"), Name = settings.userCenterCell });
            Host.Add(path);
            Program.microstation.CommandState.StartLocate(new PlaceCellsAtCursor());
            // The first data point locates the path, the motion picks the side, the second data
            // point places the cells.
            Host.DataPoint(pick);
            Host.Motion(cursor);
            Host.DataPoint(cursor);
            // The path is the design's first element, so skipping it leaves only the placed cells
            // in placement order.
            return Host.Elements().Skip(1).Select(Host.State).ToList();
        }

        private static string Origins(IEnumerable<ElementState> cells) =>
            string.Join(" ", cells.Select(c => Round(c.Origin.X) + "," + Round(c.Origin.Y)));

        /// <summary>
        /// Adding 0.0 turns a rounded -0.0 into 0.0, so -0.04 prints as 0.0; the invariant culture
        /// keeps a dot as separator.
        /// </summary>
        private static string Round(double value) => (Math.Round(value, 1) + 0.0).ToString("0.0#", System.Globalization.CultureInfo.InvariantCulture);

        private static Element Line() => Host.Line(P(0, 0), P(100, 0));

        [Fact]
        public void PlacesGroupedTaggedCellsAlongTheLineOnTheCursorSide()
        {
            settings.userAngle = 30;
            Element line = Host.Add(Line());
            Program.microstation.CommandState.StartLocate(new PlaceCellsAtCursor());
            FieldSetters.CellContainsEnterDataField(new Block { LibraryFilePath = Data("cells.xml"), Name = "ARROW" });
            Host.DataPoint(P(50, 0));
            Assert.Equal(line.ID64.ToString(), settings.userElementId);
            Assert.Equal("0.0, 0.0, 0.0", settings.userBeginPoint);
            Assert.Equal("100.0, 0.0, 0.0", settings.userEndPoint);

            // Dynamics draws the five cells only in temporary mode; the design still holds just
            // the line.
            Host.Motion(P(50, 10));
            Assert.Equal(5, Host.Drawn.Count(d => d.Key == MsdDrawingMode.msdDrawingModeTemporary));
            Assert.Single(Host.Elements());

            Host.DataPoint(P(50, 10));
            List<Element> cells = Host.Elements().Skip(1).ToList();
            // Spacing 25 on the 100 long line gives x 0 to 100 in steps of 25, each 5 off toward
            // the cursor's +Y side.
            Assert.Equal("0.0,5.0 25.0,5.0 50.0,5.0 75.0,5.0 100.0,5.0", Origins(cells.Select(Host.State)));
            Assert.All(cells, c => Assert.Equal("ARROW", Host.State(c).CellName));
            Assert.All(cells, c => Assert.Equal(30, Host.State(c).Angle * 180 / Math.PI, 6));
            Assert.Single(cells.Select(c => Host.State(c).GraphicGroup).Distinct());
            Assert.NotEqual(0, Host.State(cells[0]).GraphicGroup);
            Assert.All(cells, c =>
            {
                Assert.Equal("0711 11 160", Host.ItemValue(c, "PavementMarkings", "PCGIT", "PayItemNumber"));
                Assert.Equal("Arrow", Host.ItemValue(c, "PavementMarkings", "PCGIT", "PayItemDescription"));
                Assert.Equal("EA", Host.ItemValue(c, "PavementMarkings", "PCGIT", "UnitOfMeasure"));
                Assert.Equal("", Host.ItemValue(c, "PavementMarkings", "PCGIT", "Alignment"));
            });
        }

        /// <summary>
        /// On the 100 long line: Once gives one cell at x 50; Increment starts after the 10 begin
        /// buffer and steps 25, stopping at 60 because 85 passes the 80 limit left by the 20 end
        /// buffer; Even fits 4 cells 30 apart and centres their 90 span, leaving 5 at each end; Max
        /// Spacing puts cells at both ends with the widest equal gap not above 30, 100/4 = 25; End
        /// Points ignores the buffers.
        /// </summary>
        [Theory]
        [InlineData("Once", 25, 0, 0, "50.0,5.0")]
        [InlineData("Increment", 25, 10, 20, "10.0,5.0 35.0,5.0 60.0,5.0")]
        [InlineData("Even", 30, 0, 0, "5.0,5.0 35.0,5.0 65.0,5.0 95.0,5.0")]
        [InlineData("Max Spacing", 30, 0, 0, "0.0,5.0 25.0,5.0 50.0,5.0 75.0,5.0 100.0,5.0")]
        [InlineData("End Points", 25, 10, 10, "0.0,5.0 100.0,5.0")]
        public void EachSpacingStyleGivesItsCellsAlongALine(string style, double spacing, double beginBuffer, double endBuffer, string origins)
        {
            settings.userSpacingStyle = style;
            settings.userSpacing = spacing;
            settings.userBeginBuffer = beginBuffer;
            settings.userEndBuffer = endBuffer;
            Assert.Equal(origins, Origins(Place(Line(), P(50, 0), P(50, 10))));
        }

        [Fact]
        public void EachVertexPutsTheInnerVertexCellOnTheBisectorOnTheCursorSide()
        {
            settings.userSpacingStyle = "Each Vertex";
            // The ends get plain 5 offsets; the corner cell lies 5 along the bisector, 5·√0.5 ≈
            // 3.5 on each axis from (50,0).
            Assert.Equal("0.0,-5.0 53.5,-3.5 55.0,50.0", Origins(Place(Host.Line(P(0, 0), P(50, 0), P(50, 50)), P(25, 0), P(25, -10))));
        }

        /// <summary>
        /// The justified cell sits at x 50. With the cursor on +Y, SPEED lands 10 before the center
        /// cell and HOLED 20 after; on -Y both mirror. Only the center cell takes the offset, as y
        /// 0 on the others shows.
        /// </summary>
        [Theory]
        [InlineData("Center Cell", 10, "ARROW 50.0,5.0 SPEED 40.0,0.0 HOLED 70.0,0.0")]
        [InlineData("Upstream Cell", 10, "SPEED 50.0,0.0 ARROW 60.0,5.0 HOLED 80.0,0.0")]
        [InlineData("Downstream Cell", 10, "HOLED 50.0,0.0 ARROW 30.0,5.0 SPEED 20.0,0.0")]
        [InlineData("Center Cell", -10, "ARROW 50.0,-5.0 SPEED 60.0,0.0 HOLED 30.0,0.0")]
        public void JustificationPutsItsCellAtTheCursorAndSideMirrorsUpAndDownstream(string justification, double cursorY, string cells)
        {
            settings.userSpacingStyle = "Once";
            settings.userJustificationCell = justification;
            settings.userEnableUpstreamCell = settings.userEnableDownstreamCell = true;
            settings.userUpstreamCell = "SPEED";
            settings.userDownstreamCell = "HOLED";
            settings.userUpstreamSpacing = 10;
            settings.userDownstreamSpacing = 20;
            List<ElementState> placed = Place(Line(), P(50, 0), P(50, cursorY));
            Assert.Equal(cells, string.Join(" ", placed.Select(c => c.CellName + " " + Origins(new[] { c }))));
        }

        [Fact]
        public void IncrementRepeatsUpAndDownstreamCellsBesideEachCenterCell()
        {
            settings.userSpacing = 50;
            settings.userEnableUpstreamCell = settings.userEnableDownstreamCell = true;
            settings.userUpstreamCell = settings.userDownstreamCell = "ARROW";
            settings.userUpstreamSpacing = 10;
            settings.userDownstreamSpacing = 20;
            // Center cells sit at 0, 50 and 100; upstream cells 10 before them at 40 and 90,
            // downstream 20 after at 20 and 70, none past the line's ends.
            Assert.Equal("0.0,5.0 50.0,5.0 100.0,5.0 40.0,0.0 90.0,0.0 20.0,0.0 70.0,0.0", Origins(Place(Line(), P(50, 0), P(50, 10))));
        }

        /// <summary>
        /// Absolute 90 in a view turned 30 gives 60, and reversing turns 30 into -150. Relative
        /// gives 180 with the cursor on +Y, and 0 on -Y or reversed. Perpendicular gives 90.
        /// </summary>
        [Theory]
        [InlineData("Absolute", 90, false, 10, 30, 60)]
        [InlineData("Absolute", 30, true, 10, 0, -150)]
        [InlineData("Relative", 0, false, 10, 0, 180)]
        [InlineData("Relative", 0, false, -10, 0, 0)]
        [InlineData("Relative", 0, true, 10, 0, 0)]
        [InlineData("Perpendicular", 0, false, 10, 0, 90)]
        public void AngleModesRotateTheCell(string angleType, double angle, bool reverse, double cursorY, double viewDegrees, double degrees)
        {
            settings.userSpacingStyle = "Once";
            settings.userAngleType = angleType;
            settings.userAngle = angle;
            settings.userReverseDirection = reverse;
            Host.RotateView(viewDegrees * Math.PI / 180);
            Assert.Equal(degrees, Place(Line(), P(50, 0), P(50, cursorY)).Single().Angle * 180 / Math.PI, 6);
        }

        [Theory]
        [InlineData(0)]
        [InlineData(-1)]
        public void RelativeAngleOnAnArcFollowsItsTangent(double elevation)
        {
            settings.userSpacingStyle = "Once";
            settings.userAngleType = "Relative";
            double d = Math.Sqrt(0.5);
            Point3d center = P(0, 0), pick = P(50 * d, 50 * d), cursor = P(60 * d, 60 * d);
            // The pick at 45° and cursor at radius 60 put the cell at radius 55, 55·√0.5 ≈ 38.9
            // per axis, turned 135° along the tangent; elevation -1 must change neither.
            center.Z = pick.Z = cursor.Z = elevation;
            ElementState cell = Place(Host.Arc(center, 50, 0, Math.PI / 2), pick, cursor).Single();
            Assert.Equal("38.9,38.9", Origins(new[] { cell }));
            Assert.Equal(135, cell.Angle * 180 / Math.PI, 6);
        }

        [Fact]
        public void UpAndDownstreamCellsFollowTheSenseOfAnArcOfMoreThanAHalfTurn()
        {
            settings.userSpacingStyle = "Once";
            settings.userEnableUpstreamCell = settings.userEnableDownstreamCell = true;
            settings.userUpstreamCell = "SPEED";
            settings.userDownstreamCell = "HOLED";
            settings.userUpstreamSpacing = 10;
            settings.userDownstreamSpacing = 20;
            double d = Math.Sqrt(0.5);
            // The arc sweeps 270° from 0. SPEED lands 10 along it at about 56.5°, HOLED 20 along
            // at about 22.1°, both at radius 50.
            List<ElementState> placed = Place(Host.Arc(P(0, 0), 50, 0, 1.5 * Math.PI), P(50 * d, 50 * d), P(60 * d, 60 * d));
            Assert.Equal("ARROW 38.9,38.9 SPEED 27.6,41.7 HOLED 46.3,18.8", string.Join(" ", placed.Select(c => c.CellName + " " + Origins(new[] { c }))));
        }

        [Fact]
        public void TheEndPointsCommandReadsTheEndsOfLinesLineStringsAndComplexStrings()
        {
            // The fourth Host.Arc argument is a sweep: the complex string's arc starts at (0,0),
            // -90° about (0,50), and sweeps 90° to (50,50).
            var paths = new Dictionary<string, Element>
            {
                ["0.0,0.0 100.0,0.0"] = Line(),
                ["0.0,0.0 50.0,50.0"] = Host.Line(P(0, 0), P(50, 0), P(50, 50)),
                ["-50.0,0.0 50.0,50.0"] = Host.ComplexString(Host.Line(P(-50, 0), P(0, 0)), Host.Arc(P(0, 50), 50, -Math.PI / 2, Math.PI / 2))
            };
            foreach (KeyValuePair<string, Element> path in paths)
            {
                Start();
                Host.Add(path.Value);
                var command = new PlaceCellsAtEndPoints();
                Program.microstation.CommandState.StartLocate(command);
                Host.DataPoint(P(0, 0));
                Host.Motion(P(0, 10));
                string End(string name)
                {
                    // The command's end points are non-public instance properties, read by
                    // reflection once the pick and motion have set them.
                    var point = (Point3d)typeof(PlaceCellsAtEndPoints).GetProperty(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(command);
                    return Round(point.X) + "," + Round(point.Y);
                }
                Assert.Equal(path.Key, End("startpoint") + " " + End("endpoint"));
            }
        }

        /// <summary>
        /// Spacing 25π/2 is half the quarter arc's 25π length, giving start, middle and end cells
        /// at radius 55. On the line string the corner cell is a plain offset (50,-5). Inside the
        /// complex string's arc the cursor side is radius 45: 25 along it is 0.5 rad past -90°,
        /// giving (21.6,10.5).
        /// </summary>
        [Theory]
        [InlineData("arc", "55.0,0.0 38.9,38.9 0.0,55.0")]
        [InlineData("line string", "0.0,-5.0 25.0,-5.0 50.0,-5.0 55.0,25.0 55.0,50.0")]
        [InlineData("complex string", "-50.0,5.0 -25.0,5.0 0.0,5.0 21.6,10.5 37.9,25.7 44.9,46.8")]
        public void IncrementFollowsArcsLineStringsAndComplexStrings(string kind, string origins)
        {
            double d = Math.Sqrt(0.5);
            List<ElementState> cells;
            if (kind == "arc")
            {
                settings.userSpacing = 25 * Math.PI / 2;
                cells = Place(Host.Arc(P(0, 0), 50, 0, Math.PI / 2), P(50 * d, 50 * d), P(60 * d, 60 * d));
            }
            else if (kind == "line string")
                cells = Place(Host.Line(P(0, 0), P(50, 0), P(50, 50)), P(25, 0), P(25, -10));
            else
                cells = Place(Host.ComplexString(Host.Line(P(-50, 0), P(0, 0)), Host.Arc(P(0, 50), 50, -Math.PI / 2, Math.PI / 2)), P(-25, 0), P(-25, 10));
            Assert.Equal(origins, Origins(cells));
        }

        [Fact]
        public void FieldTextGoesIntoTheDataEntryFieldUnlessTheCellHoldsAGroupedHole()
        {
            settings.userSpacingStyle = "Once";
            settings.userCenterCell = "SPEED";
            settings.userCenterField = "45";
            Assert.Equal("45", Place(Line(), P(50, 0), P(50, 10)).Single().Text);

            // Start resets the settings, so they are written again before placing HOLED.
            Start();
            settings.userSpacingStyle = "Once";
            settings.userCenterCell = "HOLED";
            settings.userCenterField = "45";
            Assert.Equal("", Place(Line(), P(50, 0), P(50, 10)).Single().Text);
            Assert.Contains("Info: Cell contains a grouped hole. Unable to change field data.", Host.Messages);
        }

        [Fact]
        public void ZeroSpacingReportsAnErrorAndEndsTheCommand()
        {
            settings.userSpacing = 0;
            Assert.Empty(Place(Line(), P(50, 0), P(50, 10)));
            // Zero spacing places nothing and shows exactly one error.
            Assert.Single(Host.Messages, "Error: Spacing must be greater than zero");
        }

        [Fact]
        public void NothingIsDrawnWithTheCursorOnThePath()
        {
            // With the cursor on the path no side is chosen, so neither dynamics nor the accept
            // draws anything.
            Assert.Empty(Place(Line(), P(50, 0), P(50, 0)));
            Assert.Empty(Host.Drawn);
        }
    }
}

/*
 * Runs an interactive MicroStation locate command that lets the user pick a line, arc or complex
 * string and places a group of cells along it. Start sets the locate criteria and resets state;
 * LocateFilter accepts only the first qualifying element, stores it and starts dynamics. As the
 * cursor moves, Dynamics redraws the group, and Accept draws it in normal mode and restarts the
 * locate. Each draw makes a fresh ElementBuilders, runs the center, upstream and downstream
 * builders in an order set by CellJustification, then processes the collected elements at the
 * cursor point.
 */
using System;
using Bentley.Interop.MicroStationDGN;
using System.Collections.Generic;
using static PlaceBlockGroup.Properties.Settings;

namespace PlaceBlockGroup
{
    class PlaceCellsAtCursor : ILocateCommandEvents
    {
        /// <summary>
        /// Recreated on every draw; all three builders share it and each sets its CellName before
        /// generating positions.
        /// </summary>
        private ElementBuilders ebuilders;
        /// <summary>
        /// LocateFilter accepts only while this is 0, so one element is taken per locate session;
        /// Start resets it.
        /// </summary>
        private int elementcount { get; set; }
        /// <summary>
        /// The element picked in LocateFilter; every builder positions cells against it, so it must
        /// be set before dynamics or Accept draw.
        /// </summary>
        private Element locatedelement { get; set; }
        private List<Element> alignmentelements;
        /// <summary>
        /// Commits the group at the data point in normal drawing mode, then starts locating again
        /// with this object so the user can pick the next element.
        /// </summary>
        public void Accept(Element e, ref Point3d Point, View View)
        {
            DrawCellGroup(ref Point, View, MsdDrawingMode.Normal);
            Program.microstation.CommandState.StartLocate(this);

        }

        public void LocateFailed()
        {

        }

        /// <summary>
        /// Accepts only line, arc, complex string or multiline elements, and only the first since
        /// Start; it shows the element's type and placement range in the form, stores it and starts
        /// dynamics.
        /// </summary>
        public void LocateFilter(Element e, ref Point3d Point, ref bool Accepted)
        {
            if(e.IsLineElement() || e.IsArcElement() || e.IsComplexStringElement() || e.IsMultiLineElement())
            {
                if (elementcount == 0)
                {
                    ElementInfoToGUI.ShowElementTypeInGUI(e);
                    ElementInfoToGUI.ShowPlacementRangeInGUI(e);
                    locatedelement = e;
                    Program.microstation.CommandState.StartDynamics();
                    elementcount++;
                    Accepted = true;
                }
            }

        }
        public void LocateReset()
        {
        }

        public void Cleanup()
        {
        }

        /// <summary>
        /// Limits locating to lines, arcs, complex strings and line strings, turns on AccuSnap, and
        /// shows the command name and prompt.
        /// </summary>
        public void Start()
        {


            // Resetting here lets a new locate accept an element again after Accept restarts the
            // command.
            elementcount = 0;
            alignmentelements = new List<Element>();
            LocateCriteria lc = Program.microstation.CommandState.CreateLocateCriteria(false);
            // Clearing all types first makes the IncludeType calls below the complete list of
            // locatable types.
            lc.ExcludeAllTypes();
            lc.IncludeType(MsdElementType.Line);
            lc.IncludeType(MsdElementType.Arc);
            lc.IncludeType(MsdElementType.ComplexString);
            lc.IncludeType(MsdElementType.LineString);

            Program.microstation.CommandState.SetLocateCriteria(lc);
            Program.microstation.CommandState.EnableAccuSnap();

            Program.microstation.ShowCommand("Cell Group");
            Program.microstation.ShowPrompt("Select Element");

        }

        /// <summary>
        /// Called on cursor movement once dynamics has started; redraws the whole group at the
        /// cursor using the supplied drawing mode.
        /// </summary>
        public void Dynamics(ref Point3d Point, View View, MsdDrawingMode DrawMode)
        {
            DrawCellGroup(ref Point, View, DrawMode);
        }

        /// <summary>
        /// The justified cell is built first and the other two follow; if none of the three
        /// justification flags is set, nothing is built.
        /// </summary>
        private void RunBuilders(ref Point3d Point)
        {
            if (CellJustification.IsCenter)
            {
                BuildCenterCell(ref Point);
                BuildUpstreamCell(ref Point);
                BuildDownstreamCell(ref Point);
            }
            else if (CellJustification.IsUpStream)
            {
                BuildUpstreamCell(ref Point);
                BuildCenterCell(ref Point);
                BuildDownstreamCell(ref Point);
            }
            else if (CellJustification.IsDownStream)
            {
                BuildDownstreamCell(ref Point);
                BuildCenterCell(ref Point);
                BuildUpstreamCell(ref Point);
            }
        }

        /// <summary>
        /// Starts each call from an empty builder list so elements from an earlier frame are not
        /// reused; any exception, including an unhandled spacing style, is logged and that frame is
        /// skipped instead of ending the command.
        /// </summary>
        private void DrawCellGroup(ref Point3d Point, View View, MsdDrawingMode DrawMode)
        {
            try
            {
                ebuilders = new ElementBuilders(new List<PlaceElement>(), View);
                RunBuilders(ref Point);
                ebuilders.ProcessElements(ref Point, DrawMode);
            }
            catch (Exception ex)
            {
                Program.LogEx(ex);
            }
        }
        private void BuildCenterCell(ref Point3d Point)
        {

            // The center cell uses the center offset, the upstream spacing and the negated
            // downstream spacing; unlike the other builders it is never switched off by settings
            // and its spacing is not scaled by the closest side.
            PositionAndDrawCell DrawCell = new PositionAndDrawCell(Point, locatedelement, CellJustification.CellPosition.Center, Properties.Settings.Default.userCenterOffset, Properties.Settings.Default.userUpstreamSpacing, Properties.Settings.Default.userDownstreamSpacing * -1);

            // Set before drawing so the generator passed below builds the center cell.
            ebuilders.CellName = Properties.Settings.Default.userCenterCell;

            // The spacing style chooses the positions: once, at end points, at vertices, or
            // distributed for increment, even and max-spacing styles; any other style throws.
            if (SpacingStyle.IsOnce)
            {
                DrawCell.DrawOnce(new PositionAndDrawCell.CellGenerator(ebuilders.CellGenerator), new PositionAndDrawCell.PointProjectionSingle(Transform.pointprojection));
            }
            else if (SpacingStyle.IsEndPoints)
            {
                DrawCell.DrawEndPoints(new PositionAndDrawCell.CellGenerator(ebuilders.CellGenerator), new PositionAndDrawCell.PointProjectionSingle(Transform.pointprojection));
            }
            else if (SpacingStyle.IsVertex) {

                DrawCell.DrawVertexPoints(new PositionAndDrawCell.CellGenerator(ebuilders.CellGenerator), new PositionAndDrawCell.PointProjectionSingle(Transform.pointprojection));
            }
            else if (SpacingStyle.IsIncrement || SpacingStyle.IsEven || SpacingStyle.IsMaxSpacing)
            {
                DrawCell.DrawDistributedPoints(new PositionAndDrawCell.CellGenerator(ebuilders.CellGenerator), new PositionAndDrawCell.PointProjectionSingle(Transform.pointprojection));
            }
            else { throw new Exception("Not implemened"); }
        }

        private void BuildUpstreamCell(ref Point3d Point)
        {
            // Skipped entirely when the upstream cell is disabled in settings.
            if (!Properties.Settings.Default.userEnableUpstreamCell)
                return;

            // The returned side value scales the upstream spacing below; e.g. spacing 5 with a
            // side of -1 gives -5.
            int closestSide = ElementUtility.GetClosestSideToPoint(locatedelement, Point);
            Element ClosestElement = locatedelement;
            if (ClosestElement.IsComplexStringElement())
            {
                ClosestElement = ElementUtility.GetClosestElementToPoint(ClosestElement.AsComplexStringElement(), Point);
            }

            double distanceUpstreamCell = Properties.Settings.Default.userUpstreamSpacing;
            // Passed without negation here, whereas the center and downstream builders negate it.
            double distanceDownstreamCell = Properties.Settings.Default.userDownstreamSpacing;

            distanceUpstreamCell = closestSide * distanceUpstreamCell;

            PositionAndDrawCell DrawCell = new PositionAndDrawCell(Point,
                                                                   locatedelement,
                                                                   CellJustification.CellPosition.Upstream,
                                                                   Properties.Settings.Default.userUpstreamOffset,
                                                                   distanceUpstreamCell,
                                                                   distanceDownstreamCell);
            // Set before drawing so the generator builds the upstream cell.
            ebuilders.CellName = Properties.Settings.Default.userUpstreamCell;

            // Same spacing-style dispatch as the center cell.
            if (SpacingStyle.IsOnce)
            {
                DrawCell.DrawOnce(new PositionAndDrawCell.CellGenerator(ebuilders.CellGenerator), new PositionAndDrawCell.PointProjectionSingle(Transform.pointprojection));
            }
            else if (SpacingStyle.IsEndPoints)
            {
                DrawCell.DrawEndPoints(new PositionAndDrawCell.CellGenerator(ebuilders.CellGenerator), new PositionAndDrawCell.PointProjectionSingle(Transform.pointprojection));
            }
            else if (SpacingStyle.IsVertex)
            {
                DrawCell.DrawVertexPoints(new PositionAndDrawCell.CellGenerator(ebuilders.CellGenerator), new PositionAndDrawCell.PointProjectionSingle(Transform.pointprojection));
            }
            else if (SpacingStyle.IsIncrement || SpacingStyle.IsEven || SpacingStyle.IsMaxSpacing)
            {
                DrawCell.DrawDistributedPoints(new PositionAndDrawCell.CellGenerator(ebuilders.CellGenerator), new PositionAndDrawCell.PointProjectionSingle(Transform.pointprojection));
            }
            else { throw new Exception("Not implemened"); }
        }
        private void BuildDownstreamCell(ref Point3d Point)
        {
            // Skipped entirely when the downstream cell is disabled in settings.
            if (!Properties.Settings.Default.userEnableDownstreamCell)
                return;

            int closestSide = ElementUtility.GetClosestSideToPoint(locatedelement, Point);
            Element ClosestElement = locatedelement;
            if (ClosestElement.IsComplexStringElement())
            {
                ClosestElement = ElementUtility.GetClosestElementToPoint(ClosestElement.AsComplexStringElement(), Point);
            }

            double distanceUpstreamCell = Properties.Settings.Default.userUpstreamSpacing;
            // Negated before the side scaling; e.g. spacing 5 gives -5 for a side of 1 and 5 for a
            // side of -1.
            double distanceDownstreamCell = Properties.Settings.Default.userDownstreamSpacing * -1;

            distanceDownstreamCell = closestSide * distanceDownstreamCell;
            // The upstream spacing goes in unchanged and only the downstream distance carries the
            // side scaling.
            PositionAndDrawCell DrawCell = new PositionAndDrawCell(Point,
                                                                   locatedelement,
                                                                   CellJustification.CellPosition.Downstream,
                                                                   Properties.Settings.Default.userDownstreamOffset,
                                                                   distanceUpstreamCell,
                                                                   distanceDownstreamCell);

            // Set before drawing so the generator builds the downstream cell.
            ebuilders.CellName = Properties.Settings.Default.userDownstreamCell;

            // Same spacing-style dispatch as the center and upstream cells.
            if (SpacingStyle.IsOnce)
            {
                DrawCell.DrawOnce(new PositionAndDrawCell.CellGenerator(ebuilders.CellGenerator), new PositionAndDrawCell.PointProjectionSingle(Transform.pointprojection));
            }
            else if (SpacingStyle.IsEndPoints)
            {
                DrawCell.DrawEndPoints(new PositionAndDrawCell.CellGenerator(ebuilders.CellGenerator), new PositionAndDrawCell.PointProjectionSingle(Transform.pointprojection));
            }
            else if (SpacingStyle.IsVertex)
            {
                DrawCell.DrawVertexPoints(new PositionAndDrawCell.CellGenerator(ebuilders.CellGenerator), new PositionAndDrawCell.PointProjectionSingle(Transform.pointprojection));
            }
            else if (SpacingStyle.IsIncrement || SpacingStyle.IsEven || SpacingStyle.IsMaxSpacing)
            {
                DrawCell.DrawDistributedPoints(new PositionAndDrawCell.CellGenerator(ebuilders.CellGenerator), new PositionAndDrawCell.PointProjectionSingle(Transform.pointprojection));
            }
            else { throw new Exception("Not implemened"); }
        }
    }
}

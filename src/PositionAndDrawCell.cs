/*
 * Computes where cells go along a selected MicroStation element: once near the cursor, at the two
 * end points, at every vertex, or distributed along the length by spacing settings. Each public
 * Draw method checks its SpacingStyle flag and uses the supplied projection delegate to project
 * the cursor onto the element into PointOnLine. It then copies the cursor into OffPoint and runs a
 * private routine that finds each point on the element and an offset point beside it. Every
 * placement goes to the caller's CellGenerator delegate with a cell position, an element, the
 * offset point and the on-element point. The private routines read PointOnLine and CursorPoint as
 * shared state, so they only give meaningful results after a public method has set them; DrawOnce
 * also overwrites CursorPoint.
 */
using Bentley.Interop.MicroStationDGN;
using System;
using System.Collections.Generic;

using static PlaceBlockGroup.CellJustification;
using static PlaceBlockGroup.ElementUtility;

namespace PlaceBlockGroup
{
    public class PositionAndDrawCell
    {
        /// <summary>
        /// Receives each computed placement; this class only computes the points, so what is
        /// actually drawn depends on the method supplied here.
        /// </summary>
        public delegate void CellGenerator(CellPosition cellPosition, Element element, Point3d OffsetPoint, Point3d PointOnLine);

        /// <summary>
        /// Projects a point onto an element; the public methods use it to turn CursorPoint into
        /// PointOnLine.
        /// </summary>
        public delegate Point3d PointProjectionSingle(Element element, Point3d Point);

        private CellPosition Position;
        /// <summary>
        /// Projection of the cursor onto the selected element; set by each public Draw method
        /// before any private routine reads it, and zero until then.
        /// </summary>
        private Point3d PointOnLine;
        /// <summary>
        /// Cursor location given to the constructor; DrawOnce replaces it with a
        /// justification-corrected point, and that value persists for later calls on the same
        /// instance.
        /// </summary>
        private Point3d CursorPoint;
        private Point3d OffPoint;
        /// <summary>
        /// Element every routine works on; depending on the routine it may be a line, line string,
        /// arc or complex string.
        /// </summary>
        private Element SelectedElement;
        /// <summary>
        /// Distance from the element at which each offset point is placed.
        /// </summary>
        private double Offset { get; set; }
        private double UpstreamSpacing { get; set; }
        private double DownstreamSpacing { get; set; }

        /// <summary>
        /// Along-element shift for the current Position: the upstream or downstream spacing with
        /// its sign as given, and 0 for Center or any other value.
        /// </summary>
        private double spacing
        {
            get
            {
                double positionSpacing = 0;
                if (Position == CellPosition.Upstream)
                {
                    positionSpacing = UpstreamSpacing;
                }
                else if (Position == CellPosition.Downstream)
                {
                    positionSpacing = DownstreamSpacing;
                }
                else if (Position == CellPosition.Center)
                {
                    positionSpacing = 0;
                }

                return positionSpacing;
            }
        }

        //if point is on edge position is either a start or end point of line.
        private Point3d VectorPoint
        {
            get
            {
                Point3d newPoint = EndPoint;
                if (Program.microstation.Point3dEqualTolerance(ref newPoint, ref PointOnLine, 0.0001))
                {
                    newPoint = StartPoint;
                }

                return newPoint;
            }
        }

        private double CellDistance
        {
            get
            {
                double addDistance = spacing;
                if (Position == CellPosition.Center || Position == CellPosition.Downstream)
                {
                    if (Transform.GetCrossProductFromPoints(VectorPoint, OffPoint, PointOnLine) < 0)
                        addDistance *= -1;
                }
                else if (Position == CellPosition.Upstream)
                {
                    if (Transform.GetCrossProductFromPoints(VectorPoint, OffPoint, PointOnLine) > 0)
                        addDistance *= -1;
                }

                return addDistance;
            }
        }

        /// <summary>
        /// End point of the segment of the selected line element nearest PointOnLine, recomputed on
        /// every read.
        /// </summary>
        private Point3d EndPoint
        {
            get
            {
                return LineStrings.FindClosestLine2Point(SelectedElement.AsLineElement(), PointOnLine).EndPoint;
            }
        }

        private Point3d StartPoint
        {
            get
            {
                return LineStrings.FindClosestLine2Point(SelectedElement.AsLineElement(), PointOnLine).StartPoint;
            }
        }

        /// <summary>
        /// Point Offset units from PointOnLine along the unit vector built from CursorPoint and
        /// PointOnLine.
        /// </summary>
        private Point3d OffsetPoint
        {
            get
            {
                Point3d vector = Transform.GetUnitVector(ref CursorPoint, ref PointOnLine);
                return Program.microstation.Point3dAddScaled(ref PointOnLine, ref vector, Offset);
            }
        }

        /// <summary>
        /// Only stores the inputs; no geometry is computed until a public Draw method runs.
        /// </summary>
        public PositionAndDrawCell(Point3d cursorpoint, Element element, CellPosition position,
            double offset, double upstreamspacing, double downstreamspacing)
        {
            Offset = offset;
            UpstreamSpacing = upstreamspacing;
            DownstreamSpacing = downstreamspacing;
            Position = position;
            CursorPoint = cursorpoint;
            SelectedElement = element;
        }

        /// <summary>
        /// Moves from PointOnLine along the line by the signed spacing, then offsets that point by
        /// Offset. Example: PointOnLine at distance 10 with Upstream and UpstreamSpacing 2 gives
        /// the line point at distance 12 and the offset point Offset away from it.
        /// </summary>
        private void DrawWithOffsetFromLineElement(LineElement lineElement, CellGenerator cellgen)
        {
            double distance_along_element = lineElement.DistanceAtPoint(ref PointOnLine);
            distance_along_element += spacing;

            Point3d linePoint = lineElement.PointAtDistance(distance_along_element);

            // The offset direction comes from the cursor and its projection, not from the segment
            // normal at the shifted point.
            Point3d offVector = Transform.GetUnitVector(ref CursorPoint, ref PointOnLine);
            cellgen(Position, lineElement,
                Program.microstation.Point3dAddScaled(ref linePoint, ref offVector, Offset),
                linePoint);
        }

        /// <summary>
        /// Arc counterpart of the line version: the shift is measured along the arc, while the
        /// offset direction is still the straight cursor-to-projection direction rather than the
        /// radius at the shifted point.
        /// </summary>
        private void DrawWithOffsetFromArcElement(ArcElement arcElement, CellGenerator cellgen)
        {
            double distance_along_element = arcElement.DistanceAtPoint(ref PointOnLine);
            distance_along_element += spacing;

            Point3d arcPoint = arcElement.PointAtDistance(distance_along_element);

            Point3d offVector = Transform.GetUnitVector(ref CursorPoint, ref PointOnLine);
            cellgen(Position, arcElement,
                Program.microstation.Point3dAddScaled(ref arcPoint, ref offVector, Offset),
                arcPoint);
        }

        /// <summary>
        /// Places one cell at each end of the selected element, both with the same Position and
        /// both offset on the side found from the cursor.
        /// </summary>
        private void DrawEndPointsAlongElement(CellGenerator cellgen)
        {
            int side = GetClosestSideToCursor();
            List<Point3d> endPoints = GetEndPoints(SelectedElement);
            Point3d startPoint = endPoints[0];
            Point3d endPoint = endPoints[1];
            // For a compound element the piece touching each end is looked up, so the
            // perpendicular is taken from the piece actually at that end.
            Element closestelement = GetClosestElementToPoint(SelectedElement, startPoint);
            Point3d unitVector = GetUnitDirectionVector(closestelement, startPoint, side);

            Point3d offsetPoint = Program.microstation.Point3dAddScaled(ref startPoint, ref unitVector, Offset);

            cellgen(Position, SelectedElement, offsetPoint, startPoint);

            closestelement = GetClosestElementToPoint(SelectedElement, endPoint);
            unitVector = GetUnitDirectionVector(closestelement, endPoint, side);

            offsetPoint = Program.microstation.Point3dAddScaled(ref endPoint, ref unitVector, Offset);

            cellgen(Position, SelectedElement, offsetPoint, endPoint);
        }

        /// <summary>
        /// Returns the bisector direction at the shared vertex of two consecutive segments, turned
        /// to the requested side. line1 is reversed so both vectors start at the vertex: Vector1
        /// points back along line1 and Vector2 forward along line2.
        /// </summary>
        private Point3d GetUnitDirectionVectorBisector(LineElement line1, LineElement line2, int side)
        {
            bool counterclockwise = PointsAreClockWise(line1.StartPoint, line1.EndPoint, line2.EndPoint);

            line1 = Program.microstation.CreateLineElement2(null,
                  line1.EndPoint, line1.StartPoint);

            Vector3d Vector1 =
                Program.microstation.Vector3dFromPoint3d(
                Program.microstation.Point3dSubtract(line1.EndPoint, line1.StartPoint));

            Vector3d Vector2 =
                Program.microstation.Vector3dFromPoint3d(
                Program.microstation.Point3dSubtract(line2.EndPoint, line2.StartPoint));

            // Half the XY angle between the two vectors; rotating Vector1 by it lands on the
            // bisector.
            double bisectorangle = (Program.microstation.Vector3dAngleBetweenVectorsXY(ref Vector1, ref Vector2)) / 2;

            // Adding or subtracting pi flips the bisector to the other side of the vertex, chosen
            // from the side and the flag, which holds the PointsAreClockWise result.
            if (side == 1 & counterclockwise)
            {
                bisectorangle += Math.PI;
            }
            else if (side == -1 && !counterclockwise)
            {
                bisectorangle -= Math.PI;
            }

            Vector3d rotatedVector
                = Program.microstation.Vector3dRotateXY(ref Vector1, bisectorangle);
            Point3d outPoint
                = Program.microstation.Point3dFromVector3d(ref rotatedVector);
            // Normalized so the caller can scale it directly by Offset.
            return Program.microstation.Point3dNormalize(ref outPoint);
        }

        /// <summary>
        /// Places Center-position cells at the vertices of a line or line string. drawFirstVertex
        /// covers every vertex except the last and drawLastVertex covers the last one, so a caller
        /// can avoid placing twice on a vertex shared with the next piece.
        /// </summary>
        private void DrawVertexAlongLineElement(CellGenerator cellgen, LineElement lineElement, int side, bool drawFirstVertex, bool drawLastVertex)
        {
            List<Point3d> Vertices = new List<Point3d>();
            Vertices.AddRange(lineElement.GetVertices());

            // single segment line string
            if (lineElement.VerticesCount == 2)
            {
                // With only two vertices both ends take a plain perpendicular offset, and the
                // whole selected element is passed to the generator.
                if (drawFirstVertex)
                {
                    Point3d direction = GetUnitDirectionVector(lineElement, lineElement.StartPoint, side);
                    Point3d offset = Program.microstation.Point3dAddScaled(lineElement.StartPoint, ref direction, Offset);
                    cellgen(CellPosition.Center, SelectedElement, offset, lineElement.StartPoint);

                }

                if (drawLastVertex)
                {
                    Point3d direction = GetUnitDirectionVector(lineElement, lineElement.EndPoint, side);
                    Point3d offset = Program.microstation.Point3dAddScaled(lineElement.EndPoint, ref direction, Offset);
                    cellgen(CellPosition.Center, SelectedElement, offset, lineElement.EndPoint);
                }
                return;
            }

            // A longer string is split into single lines; from here the element passed to the
            // generator is a segment or a helper line, not SelectedElement.
            List<LineElement> lines = ElementUtility.LinesFromLineString(lineElement);

            if (drawFirstVertex)
            {
                // Example: three segments give a cell at the start of segment 0 and at the joints
                // where segments 1 and 2 begin; the final vertex comes only from the
                // drawLastVertex block.
                for (int i = 0; i < lines.Count; i++)
                {
                    if (i == 0)
                    {
                        LineElement line = lines[i];
                        Point3d direction = GetUnitDirectionVector(line, line.StartPoint, side);
                        Point3d offset = Program.microstation.Point3dAddScaled(line.StartPoint, ref direction, Offset);
                        cellgen(CellPosition.Center, line, offset, line.StartPoint);
                        continue;
                    }

                    LineElement line1 = lines[i - 1];
                    LineElement line2 = lines[i];

                    // Interior vertices use the bisector, so the offset point sits evenly between
                    // the two segments meeting there.
                    Point3d direction3 = GetUnitDirectionVectorBisector(line1, line2, side);
                    Point3d offset2 = Program.microstation.Point3dAddScaled(line2.StartPoint, ref direction3, Offset);
                    // A helper line from the vertex to the offset point, turned a quarter turn
                    // about its start, gives the generator an element lying across the bisector at
                    // the vertex.
                    LineElement line3 = Program.microstation.CreateLineElement2(null, line2.StartPoint, ref offset2);

                    line3.RotateAboutZ(line3.StartPoint, Math.PI / 2);
                    cellgen(CellPosition.Center, line3, offset2, line3.StartPoint);
                }
            }

            if (drawLastVertex)
            {
                LineElement line = lines[lines.Count - 1];
                Point3d direction = GetUnitDirectionVector(line, line.EndPoint, side);
                Point3d offset = Program.microstation.Point3dAddScaled(line.EndPoint, ref direction, Offset);
                cellgen(CellPosition.Center, line, offset, line.EndPoint);
            }
        }

        /// <summary>
        /// An arc contributes only its two end points as vertices; each gets a radial offset from
        /// GetUnitDirectionVector.
        /// </summary>
        private void DrawVertexAlongArcElement(CellGenerator cellgen, ArcElement arcElement, int side, bool drawFirstVertex, bool drawLastVertex)
        {
            if (drawFirstVertex)
            {
                Point3d direction = GetUnitDirectionVector(arcElement, arcElement.StartPoint, side);
                Point3d offset = Program.microstation.Point3dAddScaled(arcElement.StartPoint, ref direction, Offset);
                cellgen(CellPosition.Center, SelectedElement, offset, arcElement.StartPoint);
            }
            if (drawLastVertex)
            {
                Point3d direction = GetUnitDirectionVector(arcElement, arcElement.EndPoint, side);
                Point3d offset = Program.microstation.Point3dAddScaled(arcElement.EndPoint, ref direction, Offset);
                cellgen(CellPosition.Center, SelectedElement, offset, arcElement.EndPoint);
            }
        }

        /// <summary>
        /// Dispatches on the selected element type; a type other than line, arc or complex string
        /// places nothing.
        /// </summary>
        private void DrawVertexAlongElement(CellGenerator cellgen)
        {
            int side = GetClosestSideToCursor();

            if (SelectedElement.IsLineElement())
            {
                DrawVertexAlongLineElement(cellgen, SelectedElement.AsLineElement(), side, true, true);
                return;
            }
            else if (SelectedElement.IsArcElement())
            {
                DrawVertexAlongArcElement(cellgen, SelectedElement.AsArcElement(), side, true, true);
                return;
            }
            else if (SelectedElement.IsComplexStringElement())
            {
                // Each segment places all but its last vertex, and the last segment's end is
                // placed once afterwards, so joints between segments get one cell each. A segment
                // that is neither a line nor an arc stops the placement with an exception.
                List<Element> segments = ElementUtility.GetElementsFromComplexString(SelectedElement.AsComplexStringElement(), false);

                for (int i = 0; i < segments.Count; i++)
                {
                    Element segment = segments[i];

                    if (segment.IsLineElement())
                    {
                        DrawVertexAlongLineElement(cellgen, segment.AsLineElement(), side, true, false);
                    }
                    else if (segment.IsArcElement())
                    {
                        DrawVertexAlongArcElement(cellgen, segment.AsArcElement(), side, true, false);
                    }
                    else { throw new Exception("Unexpected element type."); }
                }

                Element lastElement = segments[segments.Count - 1];
                if (lastElement.IsLineElement())
                {
                    DrawVertexAlongLineElement(cellgen, lastElement.AsLineElement(), side, false, true);
                    return;
                }
                else if (lastElement.IsArcElement())
                {
                    DrawVertexAlongArcElement(cellgen, lastElement.AsArcElement(), side, false, true);
                    return;
                }
                else { throw new Exception("unexpected element type"); }
            }
        }

        /// <summary>
        /// Returns how many points are needed so no gap exceeds spacingLimit: the smallest interval
        /// count with elementLength / count &lt;= spacingLimit, plus one. Example: length 100 and
        /// limit 30 try 100, 50 and 33.3, stop at 25 with count 4, and return 5. A length not above
        /// the limit returns 2. The loop depends on the caller's positive-spacing check.
        /// </summary>
        private int MaxSpacingCellCount(double elementLength, double spacingLimit)
        {
            int count = 1;
            while (elementLength / count > spacingLimit)
            {
                ++count;
            }

            count = count + 1;

            return count;
        }

        /// <summary>
        /// Returns 1 or -1 for the cursor's side, from the sign of an XY cross product at the piece
        /// nearest the cursor; a zero product counts as 1. It reads PointOnLine, so it must run
        /// after a public method has projected the cursor.
        /// </summary>
        private int GetClosestSideToCursor()
        {
            int side;
            //find the normal side of the line relative to the mouse pointer
            Element closestElement = GetClosestElementToPoint(SelectedElement, CursorPoint);

            if (closestElement.IsLineElement())
            {
                LineElement closestLine = closestElement.AsLineElement();
                Point3d lineVector =
                    Program.microstation.Point3dSubtract(closestLine.StartPoint, closestLine.EndPoint);

                Point3d MouseVector =
                    Program.microstation.Point3dSubtract(PointOnLine, CursorPoint);

                side = Program.microstation.Point3dCrossProductXY(ref MouseVector, ref lineVector) < 0 ? -1 : 1;
            }
            else if (closestElement.IsArcElement())
            {
                // For an arc, the tangent at PointOnLine is the radius vector turned a quarter
                // turn, with the sense chosen from the arc's direction, so the same cross-product
                // test as for lines applies.
                ArcElement closestArc = closestElement.AsArcElement();

                Point3d radiusVector =
                    Program.microstation.Point3dSubtract(PointOnLine, closestArc.CenterPoint);

                double angle = ArcIsClockWise(closestArc) ?
                    Math.PI / 2 : -(Math.PI / 2);

                Point3d supportVector =
                    Program.microstation.Point3dRotateXY(ref radiusVector, angle);

                Point3d normalVector =
                    Program.microstation.Point3dSubtract(PointOnLine, CursorPoint);

                side = Program.microstation.Point3dCrossProductXY(ref normalVector, ref supportVector) < 0 ? -1 : 1;
            }
            else throw new Exception("Unexpected element type");

            return side;
        }

        //the direction vector may be normal to the chainable element or in the direction of the element
        //depending on its type or direction.
        private Point3d GetUnitDirectionVector(Element element, Point3d pointOnElement, int side)
        {
            Point3d unitVector;
            if (element.IsLineElement())
            {
                LineElement line = element.AsLineElement();
                Point3d start = line.StartPoint;
                Point3d end = line.EndPoint;
                Point3d returnvector = Transform.GetUnitVector(ref start, ref end);
                // For a line, the segment direction is turned a quarter turn whose sense is set by
                // side, giving the normal on that side.
                unitVector = Program.microstation.Point3dRotateXY(ref returnvector, side * Math.PI / 2);
            }
            else if (element.IsArcElement())
            {
                ArcElement arc = element.AsArcElement();
                Point3d center = arc.CenterPoint;
                // For an arc the vector is radial, toward or away from the center; which one a
                // side selects swaps with the arc's direction.
                if (ArcIsCounterClockWise(arc))
                {
                    unitVector = side == 1 ? Transform.GetUnitVector(ref pointOnElement, ref center)
                        : Transform.GetUnitVector(ref center, ref pointOnElement);
                }
                else
                {
                    unitVector = side == -1 ? Transform.GetUnitVector(ref pointOnElement, ref center)
                        : Transform.GetUnitVector(ref center, ref pointOnElement);
                }
            }
            else throw new Exception("Unexpected element type");
            return unitVector;
        }

        /// <summary>
        /// Walks along the element from a start distance by a fixed increment, placing an offset
        /// cell at each step until the distance passes the usable length.
        /// </summary>
        private void DrawDistributedAlongElement(CellGenerator cellgen)
        {
            if (Properties.Settings.Default.userSpacing < 0.00001)
            {
                return;
            }

            int side
            = GetClosestSideToCursor();

            // The usable length excludes the end buffer; the begin buffer becomes the first
            // distance.
            double elementLength = GetLength(SelectedElement) - Properties.Settings.Default.userEndBuffer;
            double distance = Properties.Settings.Default.userBeginBuffer;
            double increment = 0;

            int numberOfCells = MaxSpacingCellCount(elementLength, Properties.Settings.Default.userSpacing);

            if (SpacingStyle.IsIncrement)
            {
                increment = Properties.Settings.Default.userSpacing;
            }

            // Even spacing centers the run: length 100 and spacing 30 fit 3 full gaps with 10 left
            // over, so the start moves by 5 and cells fall at 5, 35, 65 and 95 when there are no
            // buffers.
            if (SpacingStyle.IsEven)
            {
                increment = Properties.Settings.Default.userSpacing;

                double extra = Math.Floor(elementLength / increment);
                double spacingremainder = elementLength - extra * increment;

                distance += spacingremainder / 2;
            }
            else if (SpacingStyle.IsMaxSpacing)
            {
                // Max spacing divides the length evenly: length 100 and spacing 30 give 5 cells
                // and an increment of 25.
                increment = elementLength / (numberOfCells - 1);
            }

            // The global justification shifts the whole run by the absolute spacing, and then
            // Position adds its signed spacing on top, so both shifts can apply together.
            if (CellJustification.IsDownStream)
            {
                distance += Math.Abs(DownstreamSpacing);
            }
            else if (CellJustification.IsUpStream)
            {
                distance -= Math.Abs(UpstreamSpacing);
            }

            if (Position == CellPosition.Upstream)
            {
                distance += UpstreamSpacing;
            }
            else if (Position == CellPosition.Downstream)
            {
                distance += DownstreamSpacing;
            }

            int numberdrawn = 1;

            // A point that cannot be computed is skipped by the empty catch, and the walk
            // continues with the next distance.
            while (distance <= elementLength)
            {
                try
                {
                    Point3d pointOnElement = GetPointAtDistance(SelectedElement, distance);
                    Element closestelement = GetClosestElementToPoint(SelectedElement, pointOnElement);

                    Point3d unitVector = GetUnitDirectionVector(closestelement, pointOnElement, side);

                    Point3d offsetPoint = Program.microstation.Point3dAddScaled
                        (ref pointOnElement, ref unitVector, Offset);

                    cellgen(Position, SelectedElement, offsetPoint, pointOnElement);
                }
                catch { }

                distance += increment;
                numberdrawn++;
                // For max spacing the last cell is snapped to elementLength so rounding in the
                // increment cannot drop it. With 5 cells the counter reaches 5 after the fourth
                // cell, the fifth is placed at the end, and the next step leaves the loop.
                if (SpacingStyle.IsMaxSpacing == true && numberdrawn == numberOfCells)
                {
                    distance = elementLength;
                }
            }
        }

        private void DrawOnceAlongElement(CellGenerator cellgen)
        {
            // Uses the piece nearest the cursor; a piece that is neither a line nor an arc places
            // nothing.
            Element closestelement = GetClosestElementToPoint(SelectedElement, CursorPoint);

            if (closestelement.IsLineElement())
            {
                DrawWithOffsetFromLineElement(closestelement.AsLineElement(), cellgen);
            }
            else if (closestelement.IsArcElement())
            {
                DrawWithOffsetFromArcElement(closestelement.AsArcElement(), cellgen);
            }
        }

        private delegate void DrawAlongElement
            (CellGenerator cellgen);

        /// <summary>
        /// Runs the chosen placement routine with the generator.
        /// </summary>
        private void Draw(Point3d placepoint, CellGenerator cellgen, DrawAlongElement drawalongelement)
        {
            drawalongelement(cellgen);
        }

        public void DrawEndPoints(CellGenerator cellgen, PointProjectionSingle pointprojection)
        {
            if (!SpacingStyle.IsEndPoints)
            {
                return;
            }

            // PointOnLine and OffPoint are set before the routine runs, because the routine and
            // GetClosestSideToCursor read them.
            PointOnLine = pointprojection(SelectedElement, CursorPoint);

            OffPoint = CursorPoint;

            DrawEndPointsAlongElement(cellgen);
        }

        public void DrawVertexPoints(CellGenerator cellgen, PointProjectionSingle pointprojection)
        {
            if (!SpacingStyle.IsVertex)
            {
                return;
            }

            PointOnLine = pointprojection(SelectedElement, CursorPoint);

            OffPoint = CursorPoint;

            DrawVertexAlongElement(cellgen);
        }

        public void DrawDistributedPoints(CellGenerator cellgen, PointProjectionSingle pointprojection)
        {
            if (!SpacingStyle.IsIncrement && !SpacingStyle.IsEven && !SpacingStyle.IsMaxSpacing)
            {
                return;
            }

            // A spacing near zero would keep the distributed walk from advancing, so the user is
            // warned and the default command is started instead.
            if (Properties.Settings.Default.userSpacing < 0.00001)
            {
                Program.microstation.MessageCenter.AddMessage("Spacing must be greater than zero",
                    "", MsdMessageCenterPriority.msdMessageCenterPriorityError, true);
                Program.microstation.CommandState.StartDefaultCommand();
                return;
            }

            PointOnLine = pointprojection(SelectedElement, CursorPoint);

            OffPoint = CursorPoint;

            // A cursor lying on the element leaves no cursor-to-element vector to decide the side,
            // so nothing is placed.
            if (Program.microstation.Point3dEqualTolerance(ref CursorPoint, ref PointOnLine, 0.0001))
            {
                return;
            }

            DrawDistributedAlongElement(cellgen);
        }

        /// <summary>
        /// Shifts a point along the element by the upstream or downstream spacing from the settings
        /// while keeping its distance from the element; Center justification returns it unchanged.
        /// Example: a point 3 units off at distance 40, with upstream spacing 5 and side 1, moves
        /// to distance 35 and is put back 3 units off.
        /// </summary>
        private Point3d CorrectForJustification(Element element, Point3d point)
        {
            Point3d retpoint = point;

            if (IsCenter)
            {
                return retpoint;
            }

            int side
            = GetClosestSideToPoint(element, point);

            Point3d pointOnLine = Transform.pointprojection(element, point);
            double distance = ElementUtility.DistanceAtPoint(element, pointOnLine);

            double length = GetLength(element);

            // The unit vector and distance between the point and its projection are kept so the
            // shifted point can be rebuilt at the same offset.
            Point3d vector = Transform.GetUnitVector(ref point, ref pointOnLine);
            double shortdistance = Program.microstation.Point3dDistance(ref pointOnLine, ref point);

            // The direction of the shift depends on the side, so a point on the other side moves
            // the opposite way along the element.
            if (IsUpStream)
            {
                if (side == 1)
                {
                    distance -= Properties.Settings.Default.userUpstreamSpacing;
                }
                else
                {
                    distance += Properties.Settings.Default.userUpstreamSpacing;
                }
            }
            else if (IsDownStream)
            {
                if (side == 1)
                {
                    distance += Properties.Settings.Default.userDownstreamSpacing;
                }
                else
                {
                    distance -= Properties.Settings.Default.userDownstreamSpacing;
                }
            }

            pointOnLine = GetPointAtDistance(element, distance);

            retpoint = Program.microstation.Point3dAddScaled(ref pointOnLine, ref vector, shortdistance);

            return retpoint;
        }

        public void DrawOnce(CellGenerator cellgen, PointProjectionSingle pointprojection)
        {
            if (!SpacingStyle.IsOnce)
            {
                return;
            }

            //apply justification shifts when drawing along a line element. Only for this function
            CursorPoint = CorrectForJustification(SelectedElement, CursorPoint);

            // The projection is taken from the corrected cursor, so the cell lands at the shifted
            // location.
            PointOnLine = pointprojection(SelectedElement, CursorPoint);

            OffPoint = CursorPoint;

            Draw(OffsetPoint, cellgen, DrawOnceAlongElement);
        }
    }
}

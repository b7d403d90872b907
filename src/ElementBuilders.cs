/*
 * Builds rotated cell instances along a picked line, line string, arc or complex string, and then
 * draws or commits them. CellGenerator makes one cell at an offset point, fills its field data for
 * its upstream, center or downstream position, and rotates it. It appends the cell to the
 * PlaceElements list shared with the caller. ProcessElements then redraws every collected cell in
 * the requested mode. Only in normal mode does it add the cells to the active model under one
 * graphic group and attach pay item data. The view rotation is read once, at construction, and is
 * used for absolute angles.
 */
using Bentley.Interop.MicroStationDGN;
using System;
using System.Collections.Generic;

namespace PlaceBlockGroup
{
    public class ElementBuilders
    {
        /// <summary>
        /// Same list object the caller passed to the constructor, so cells appended here are
        /// visible to the caller and vice versa.
        /// </summary>
        private List<PlaceElement> PlaceElements;

        /// <summary>
        /// Captured from the view at construction; later changes to that view's rotation are not
        /// seen.
        /// </summary>
        private Matrix3d ViewRotation;

        public string CellName { get; set; }

        /// <summary>
        /// User angle converted from degrees to radians, e.g. a setting of 90 gives π/2 ≈ 1.5708.
        /// </summary>
        double RotationAngle
        {
            get
            {                
                return (Math.PI / 180) * Properties.Settings.Default.userAngle;                
            }
        }

        Point3d GetStartPoint(Element element, Point3d pointOnLine)
        {
            // Only line and complex string elements are narrowed to the closest segment; arcs and
            // other types fall through to the default below.
            if (element.IsLineElement() || element.IsComplexStringElement())
            {
                var line = LineStrings.FindClosestLine2Point(element.AsLineElement(), pointOnLine);

                return line.StartPoint;
            }

            // return point on element as default
            return pointOnLine;
        }

        Point3d GetEndPoint(Element element, Point3d pointOnLine)
        {
            if (element.IsLineElement() || element.IsComplexStringElement())
            {
                var line = LineStrings.FindClosestLine2Point(element.AsLineElement(), pointOnLine);

                return line.EndPoint;
            }

            // return point on element as default
            return pointOnLine;
        }

        Element ActiveElement { get; set; }

        /// <summary>
        /// Exceptions are logged and swallowed, so a cell that fails at any step is never added to
        /// PlaceElements and the caller gets no signal.
        /// </summary>
        public void CellGenerator(CellJustification.CellPosition cellPosition, Element element, Point3d offsetPoint, Point3d pointOnLine)
        {
            try
            {
                ActiveElement = element;

                // A complex string is narrowed to its arc or two-point line nearest the offset
                // point, so the arc test and the start/end lookups below work on the piece under
                // the cursor.
                if (ActiveElement.IsComplexStringElement())
                {
                    ActiveElement = ElementUtility.GetClosestElementToPoint(ActiveElement.AsComplexStringElement(), offsetPoint);
                }
                               
                // Stays 0 when none of the angle-type flags below is set, leaving the cell at the
                // rotation set by Transform.Rotation.
                double lineAngle = 0;

                var cell = Program.microstation.CreateCellElement3(CellName, offsetPoint, true);

                // A position outside these three values places the cell without inserting any
                // field data.
                if (cellPosition == CellJustification.CellPosition.Upstream)
                {
                    cell = FieldSetters.InsertFieldData(cell, Properties.Settings.Default.userUpstreamField);
                }
                else if (cellPosition == CellJustification.CellPosition.Center)
                {
                    cell = FieldSetters.InsertFieldData(cell, Properties.Settings.Default.userCenterField);
                }
                else if (cellPosition == CellJustification.CellPosition.Downstream)
                {
                    cell = FieldSetters.InsertFieldData(cell, Properties.Settings.Default.userDownstreamField);
                }

                // initialize attached structure to it's default rotation
                Transform.Rotation(ref cell, offsetPoint);

                // Absolute mode applies the view rotation and then the user angle, and returns
                // early so the relative and perpendicular branches never run.
                if (AngleType.IsAbsolute == true)
                {                    
                    double angle = RotationAngle;

                    if (Properties.Settings.Default.userReverseDirection == true)
                    {
                        // Reversing adds half a turn, e.g. π/2 becomes 3π/2.
                        angle = angle + Math.PI;
                    }

                    Transform.ViewRotation(ref cell, offsetPoint, ViewRotation);

                    Transform.RotationByRadianAngle(ref cell, offsetPoint, angle);

                    PlaceElements.Add(new PlaceElement(cell, cellPosition));

                    return;
                }

                // Relative and perpendicular are tested independently; if both flags are true, the
                // perpendicular angle below overwrites the relative one, including any reversal.
                if (AngleType.IsRelative == true)
                {
                    if (ActiveElement.IsArcElement())
                    {
                        Point3d circleCenterPoint = offsetPoint;

                        // When the offset point coincides with the point on the arc within 0.0001,
                        // the arc's center point is passed in its place.
                        if (Program.microstation.Point3dEqualTolerance(offsetPoint, pointOnLine, 0.0001) == true)
                        {
                            circleCenterPoint = ActiveElement.AsArcElement().CenterPoint;
                        }
                        lineAngle = Transform.AngleFromPointsRelative(Transform.GetTangentProjection(ActiveElement.AsArcElement(), circleCenterPoint, pointOnLine),
                                                                      pointOnLine,
                                                                      offsetPoint,
                                                                      pointOnLine);
                    }
                    else
                    {
                        lineAngle = Transform.AngleFromPointsRelative(GetStartPoint(ActiveElement, pointOnLine),
                                                                      GetEndPoint(ActiveElement, pointOnLine),
                                                                      offsetPoint,
                                                                      pointOnLine);
                    }

                    if (Properties.Settings.Default.userReverseDirection == true)
                    {
                        lineAngle = lineAngle + Math.PI;
                    }
                }
                
                if (AngleType.IsPerpendicular == true)
                {
                    lineAngle = Transform.AngleFromPointsPerpendicular(offsetPoint, pointOnLine);                    
                }

                Transform.RotationByRadianAngle(ref cell, offsetPoint, lineAngle);

                PlaceElements.Add(new PlaceElement(cell, cellPosition));
            }
            catch (Exception ex)
            {
                Program.LogEx(ex);
            }
        }

        /// <summary>
        /// Called per draw cycle. Modes other than normal only redraw the cells, while normal mode
        /// also writes them to the model.
        /// </summary>
        public void ProcessElements(ref Point3d Point, MsdDrawingMode DrawMode)
        {
            if (PlaceElements.Count == 0)
            {
                return;
            }

            // One graphic group number is taken for the whole batch, so all cells placed together
            // share it.
            int graphicsElementGroup = 0;

            if (DrawMode == MsdDrawingMode.msdDrawingModeNormal)
            {
                graphicsElementGroup = Program.microstation.UpdateGraphicGroupNumber();
            }

            foreach (var element in PlaceElements)
            {
                element.Element.Redraw(DrawMode);

                if (DrawMode == MsdDrawingMode.msdDrawingModeNormal)
                {
                    // The element must be in the model before its graphic group is set; Rewrite
                    // then stores that change on the element just added.
                    Program.microstation.ActiveModelReference.AddElement(element.Element);

                    element.Element.GraphicGroup = graphicsElementGroup;

                    element.Element.Rewrite();

                    // Pay item data is attached after the element is in the model, keyed by the
                    // cell's position.
                    PayItemItemTypes payItem = new PayItemItemTypes(element.CellPosition);

                    payItem.Attach(element.Element);
                }
            }
        }

        public ElementBuilders(List<PlaceElement> elements, Bentley.Interop.MicroStationDGN.View View)
        {
            PlaceElements = elements;
            
            ViewRotation = View.Rotation;
        }
    }
}

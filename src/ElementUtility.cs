/*
 * Geometry helpers for line, line string, arc and complex string elements. They split line strings
 * into two-point segments and flatten complex strings into arcs and segments. They pick the piece
 * nearest a point by comparing perpendicular projection distances, and they find the side of that
 * piece the point lies on. Arc and point orientation tests use the sign of a 2D cross product. The
 * remaining methods read endpoints, vertices, length and positions along an element by dispatching
 * on its type. Each type dispatcher throws for element types it does not handle.
 */
using Bentley.Interop.MicroStationDGN;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PlaceBlockGroup
{
    public static class ElementUtility
    {
        /// <summary>
        /// One segment per consecutive vertex pair, created with no template, e.g. four vertices
        /// give three lines; fewer than two vertices give an empty list.
        /// </summary>
        public static List<LineElement> LinesFromLineString(LineElement linestring)
        {
            List<LineElement> lines = new List<LineElement>();

            var Vert = linestring.GetVertices();

            for (int i = 1; i < linestring.VerticesCount; i++)
            {
                lines.Add(Program.microstation.CreateLineElement2(null, Vert[i - 1], Vert[i]));
            }

            return lines;
         }

        /// <summary>
        /// Keeps only graphical arcs and lines in enumeration order, and drops any other
        /// sub-element type. A line string is split into segments unless convertLineString is
        /// false.
        /// </summary>
        public static List<Element> GetElementsFromComplexString(ComplexStringElement complexStringElement, bool convertLineString = true)
        {                        
            var elements = new List<Element>();

            var subElements = complexStringElement.GetSubElements();

            subElements.Reset();
                        
            while (subElements.MoveNext())
            {
                Element elem = subElements.Current;

                if (elem.IsGraphical == true)
                {
                    if (elem.IsArcElement())
                    {
                        elements.Add(elem);
                    }
                    else if (elem.IsLineElement())
                    {
                        if (convertLineString == true)
                        {
                            foreach (var e in LinesFromLineString(elem.AsLineElement()))
                            {
                                elements.Add(e);
                            }
                        }
                        else
                        {
                            elements.Add(elem);
                        }
                    }
                }             
            }

            return elements;
        }

        /// <summary>
        /// Measures the distance from the point to its perpendicular projection on each segment and
        /// returns the index of the smallest one. The strict comparison keeps the first index on
        /// ties, e.g. distances [3, 1, 1] give 1. An empty list returns 0.
        /// </summary>
        public static int FindClosestLineElementToPoint(List<LineElement> elements, Point3d point)
        {
            int indx = 0;

            List<double> distances = new List<double>();

            foreach (var element in elements)
            {                
                distances.Add(Program.microstation.Point3dDistance(element.ProjectPointOnPerpendicular(point, Program.microstation.Matrix3dIdentity()), point));                
            }

            if (distances.Count < 1)
            {
                return 0;
            }

            double minDist = distances[0];

            for (int i = 1; i < distances.Count; i++)
            {                                           
                if (minDist > distances[i])
                {
                    minDist =  distances[i];
                    indx = i;
                }
            }

            return indx;                        
        }

        /// <summary>
        /// Every element that is not a line is read as an arc, which matches the lists produced by
        /// GetElementsFromComplexString.
        /// </summary>
        public static int FindClosestElementToPoint(List<Element> elements, Point3d point)
        {
            int indx = 0;

            List<double> distances = new List<double>();

            foreach (var element in elements)
            {
                if (element.IsLineElement())
                {
                    distances.Add(Program.microstation.Point3dDistance(element.AsLineElement().ProjectPointOnPerpendicular(point, Program.microstation.Matrix3dIdentity()), point));
                }
                else
                {
                    distances.Add(Program.microstation.Point3dDistance(element.AsArcElement().ProjectPointOnPerpendicular(point, Program.microstation.Matrix3dIdentity()), point));
                }
            }

            if (distances.Count < 1)
            {
                return 0;
            }

            double minDist = distances[0];

            for (int i = 1; i < distances.Count; i++)
            {
                if (minDist > distances[i])
                {
                    minDist = distances[i];
                    indx = i;
                }
            }

            return indx;
        }

        public static Element GetClosestElementToPoint(ComplexStringElement complexStringElement, Point3d point)
        {
            // The point is first projected onto the whole string, and that projection is matched
            // against the pieces.
            var StringPoint = complexStringElement.ProjectPointOnPerpendicular(point, Program.microstation.Matrix3dIdentity());

            var elements = GetElementsFromComplexString(complexStringElement);

            int indx = FindClosestElementToPoint(elements, StringPoint);

            return elements[indx];
        }

        /// <summary>
        /// Returns the single piece of the element nearest the point: a two-point line or an arc
        /// comes back unchanged, a line string yields one of its segments and a complex string one
        /// of its arcs or segments.
        /// </summary>
        public static Element GetClosestElementToPoint(Element element, Point3d point)
        {
            if (element.IsLineElement())
            {
                var line = element.AsLineElement();

                if (line.VerticesCount == 2)
                {
                    return element;
                }                                              

                var linePoint = line.ProjectPointOnPerpendicular(point, Program.microstation.Matrix3dIdentity());

                var lines = LinesFromLineString(line);

                int indx = FindClosestLineElementToPoint(lines, linePoint);

                return lines[indx];
            }
            else if (element.IsArcElement())
            {
                return element;
            }
            else if (element.IsComplexStringElement())
            {
                var complexString = element.AsComplexStringElement();

                var stringPoint = complexString.ProjectPointOnPerpendicular(point, Program.microstation.Matrix3dIdentity());

                var elements = GetElementsFromComplexString(complexString);

                int indx = FindClosestElementToPoint(elements, stringPoint);
                
                return elements[indx];
            }
            else
            {
                throw new Exception("Unsupported element type.");
            }           
        }

        /// <summary>
        /// Collinear or degenerate arcs, with a zero cross product, count as clockwise, so this
        /// returns false for them.
        /// </summary>
        public static bool ArcIsCounterClockWise(ArcElement arc)
        {
            return !(ArcIsClockWise(arc));
        }

        public static bool ArcIsClockWise(ArcElement arc)
        {
            var start = arc.StartPoint;

            var center = arc.CenterPoint;

            // The middle of the arc is less than half a turn from its start, so its sense holds
            // for sweeps over 180 degrees as well.
            var middle = arc.PointAtDistance(arc.Length / 2);
            
            // Z component of the 2D cross product of center-to-start and center-to-middle; positive
            // means a counterclockwise turn, e.g. start (1,0), middle (0,1) about the origin gives 1.
            if ((((start.X - center.X) * (middle.Y - center.Y)) - ((start.Y - center.Y) * (middle.X - center.X))) > 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same sign test as ArcIsClockWise, using the end point in place of the arc middle. For
        /// example, start (1,0) and end (0,-1) about the origin give -1, which is clockwise; a zero
        /// result also counts as clockwise.
        /// </summary>
        public static bool PointsAreClockWise(Point3d startPoint, Point3d centerPoint, Point3d endPoint)
        {
            if ((((startPoint.X - centerPoint.X) * (endPoint.Y - centerPoint.Y)) - ((startPoint.Y - centerPoint.Y) * (endPoint.X - centerPoint.X))) > 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Compares against the full circle of the primary radius, regardless of the arc's sweep; a
        /// point exactly on the radius counts as inside.
        /// </summary>
        public static bool PointInsideArc(ArcElement arcElement, Point3d point)
        {
            return Program.microstation.Point3dDistance(arcElement.CenterPoint, point) <= arcElement.PrimaryRadius;
        }

        /// <summary>
        /// Always returns exactly two points, start then end, for a supported type; a line string
        /// uses its first and last vertices.
        /// </summary>
        public static List<Point3d> GetEndPoints(Element element)
        {
            List<Point3d> points = new List<Point3d>();

            if (element.IsLineElement())
            {
                var line = element.AsLineElement();
                
                if (line.VerticesCount == 2)
                {
                    points.Add(line.StartPoint);
                    points.Add(line.EndPoint);
                }
                else
                {
                    var verts = line.GetVertices();
                    points.Add(verts[0]);
                    points.Add(verts[verts.Count() - 1]);
                }                
            }
            else if (element.IsArcElement())
            {
                points.Add(element.AsArcElement().StartPoint);
                points.Add(element.AsArcElement().EndPoint);
            }
            else if (element.IsComplexStringElement())
            {
                points.Add(element.AsComplexStringElement().StartPoint);
                points.Add(element.AsComplexStringElement().EndPoint);                
            }
            else
            {
                throw new Exception("Unsupported element type.");
            }

            return points;
        }

        /// <summary>
        /// For a complex string, collects the start of each arc and each line segment in order and
        /// then appends the string's end point once. For example, a three-vertex line string
        /// followed by an arc gives v0, v1, the arc's start and the string's end.
        /// </summary>
        public static List<Point3d> GetVertices(Element element)
        {
            List<Point3d> points = new List<Point3d>();

            if (element.IsLineElement())
            {
                points.AddRange(element.AsLineElement().GetVertices());

            }
            else if (element.IsArcElement())
            {
                points.Add(element.AsArcElement().StartPoint);
                points.Add(element.AsArcElement().EndPoint);
            }
            else if (element.IsComplexStringElement())
            {
                var elements = element.AsComplexStringElement().GetSubElements();
                
                elements.Reset();
                       
                while (elements.MoveNext())
                {                    
                    Element elem = elements.Current;

                    if (elem.IsGraphical == true)
                    {
                        if (elem.IsArcElement())
                        {
                            points.Add(elem.AsArcElement().StartPoint);
                        }
                        else if (elem.IsLineElement())
                        {
                            foreach (var e in LinesFromLineString(elem.AsLineElement()))
                            {
                                points.Add(e.StartPoint);
                            }
                        }
                    }
                }                

                points.Add(element.AsComplexStringElement().EndPoint);
            }
            else
            {
                throw new Exception("Unsupported element type.");
            }

            return points;
        }

        public static double GetLength(Element element)
        {
            if (element.IsLineElement())
            {
                return element.AsLineElement().Length;
            }
            else if (element.IsArcElement())
            {
                return element.AsArcElement().Length;
            }
            else if (element.IsComplexStringElement())
            {
                return element.AsComplexStringElement().Length;
            }
            else
            {
                throw new Exception("Unsupported element type.");
            }
        }

        /// <summary>
        /// Negative distances are rejected before dispatch; otherwise the call goes to the matching
        /// element type.
        /// </summary>
        public static Point3d GetPointAtDistance(Element element, double distance)
        {
            if(distance < 0)
            {
                throw new Exception("Bug!  distance should never be < 0.0");
            }
            if (element.IsLineElement())
            {
                return element.AsLineElement().PointAtDistance(distance);
            }
            else if (element.IsArcElement())
            {
                return element.AsArcElement().PointAtDistance(distance);
            }
            else if (element.IsComplexStringElement())
            {
                try
                {
                    return element.AsComplexStringElement().PointAtDistance(distance);
                }
                catch(Exception ex)
                {
                    throw ex;
                }
            }
            else
            {
                throw new Exception("Unsupported element type.");
            }   
        }

        /// <summary>
        /// Returns -1 or 1, with a zero cross product giving 1. The side is found on the nearest
        /// piece, so a line string or complex string is judged by the segment or arc closest to the
        /// point.
        /// </summary>
        public static int GetClosestSideToPoint(Element element, Point3d point)
        {
            int side;

            var closestElement = GetClosestElementToPoint(element, point);

            if (closestElement.IsLineElement())
            {
                var line = closestElement.AsLineElement();

                var LinePoint = line.ProjectPointOnPerpendicular(point, Program.microstation.Matrix3dIdentity());

                // Direction runs from end to start. For a line from (0,0) to (10,0) and the point
                // (5,2), the difference is (0,-2), the direction (-10,0) and their XY cross
                // product -20, which gives -1.
                var LineVect = Program.microstation.Point3dSubtract(line.StartPoint, line.EndPoint);

                var diffVect = Program.microstation.Point3dSubtract(LinePoint, point);

                side = Program.microstation.Point3dCrossProductXY(diffVect, LineVect) < 0 ? -1 : 1;
            }
            else if (closestElement.IsArcElement())
            {
                var arc = closestElement.AsArcElement();

                var arcpoint = arc.ProjectPointOnPerpendicular(point, Program.microstation.Matrix3dIdentity());

                var Diff = Program.microstation.Point3dSubtract(arcpoint, arc.CenterPoint);

                // Turns the radial vector by a quarter turn whose sign follows the arc's sense, so
                // the resulting tangent direction depends on whether the arc runs clockwise or
                // counterclockwise.
                double angle = ArcIsClockWise(arc) ? (Math.PI * 0.5) : (Math.PI * -0.5);

                var rotatedVector = Program.microstation.Point3dRotateXY(Diff, angle);

                var lineVect = Program.microstation.Point3dSubtract(arcpoint, point);

                side = Program.microstation.Point3dCrossProductXY(lineVect, rotatedVector) < 0 ? -1 : 1;
                
            }
            else
            {
                throw new Exception("Unexpected element type");
            }
            return side;
        }               

        /// <summary>
        /// Returns the distance along the element to the given point, dispatching on its type like
        /// GetLength.
        /// </summary>
        public static double DistanceAtPoint(Element element, Point3d point)
        {           
            if (element.IsLineElement())
            {
                return element.AsLineElement().DistanceAtPoint(point);
            }
            else if (element.IsArcElement())
            {
                return element.AsArcElement().DistanceAtPoint(point);
            }
            else if (element.IsComplexStringElement())
            {
                try
                {
                    return element.AsComplexStringElement().DistanceAtPoint(point);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            else
            {
                throw new Exception("Unsupported element type.");
            }
        }
    }
}

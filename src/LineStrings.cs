using System;
using System.Collections.Generic;
using System.Linq;
using Bentley.Interop.MicroStationDGN;
using System.Windows.Forms;

namespace PlaceBlockGroup
{
    public class LineStrings
    {
        /// <summary>
        /// Lines from linestring.
        /// </summary>
        /// <param name="linestring"></param>
        /// <returns></returns>
        private static List<LineElement> LinesFromLineString(LineElement linestring)
        {
            List<LineElement> lines = new List<LineElement>();

            Point3d[] vertices = linestring.GetVertices();
            // Starting at 1 pairs each vertex with the one before it, so n vertices give n-1
            // segments.
            for (int i = 1; (i < linestring.VerticesCount); i++)
            {
                lines.Add(Program.microstation.CreateLineElement2(null, vertices[(i - 1)], vertices[i]));
            }

            return lines;
        }

        /// <summary>
        /// Check whether the point lies on the line.
        /// </summary>
        /// <param name="line"></param>
        /// <param name="pointonline"></param>
        /// <returns></returns>
        private static bool PointsAreCollinear(LineElement line, Point3d pointonline)
        {
            double A = line.StartPoint.X;
            double B = line.StartPoint.Y;

            double X = pointonline.X;
            double Y = pointonline.Y;

            double C = line.EndPoint.X;
            double D = line.EndPoint.Y;

            // This is half the 2D cross product, the signed area of the triangle start-point-end,
            // and Z is ignored. Start (0,0), end (10,0) and point (5,0.001) give -0.005, which is
            // outside the tolerance. The tolerance grows with the segment's length, so the allowed
            // offset from the line is the same on every segment.
            double signedarea = 0.5 * (A - X) * (Y - D) - (0.5 * (X - C) * (B - Y));
            if (Math.Abs(signedarea) < 0.00001 * line.Length) return true;  // allow small variance from line
            return false;
        }

        /// <summary>
        /// Check whether the line is at least as long as the distance from its start to the point.
        /// </summary>
        /// <param name="line"></param>
        /// <param name="pointonline"></param>
        /// <returns></returns>
        private static bool linelengthgreater(LineElement line, Point3d pointonline)
        {
            double distance = Program.microstation.Point3dDistance(line.StartPoint, pointonline);

            if (line.Length >= distance) return true;
            return false;
        }

        /// <summary>
        /// Find the line of the linestring that holds the point.
        /// </summary>
        /// <param name="linestring"></param>
        /// <returns></returns>
        public static LineElement FindClosestLine2Point(LineElement linestring, Point3d pointonline)
        {
            List<LineElement> lines = LinesFromLineString(linestring);

            foreach (LineElement line in lines)
            {
                if (linelengthgreater(line, pointonline) && PointsAreCollinear(line, pointonline)) return line;
            }
            // When no segment holds the point, the first segment is returned. Fewer than two
            // vertices leave the list empty, and this throws.
            return lines[0];
        }
    }
}

/*
 * Geometry helpers over the MicroStation application object. The transform methods change a cell
 * in place by a matrix about a fixed point, so that point stays where it is; they apply the active
 * scale, the active angle, a given radian angle, or a counter-rotation for the view. The remaining
 * methods build direction vectors and tangent points, compute XY angles from points, and project a
 * point onto a line, complex string or arc.
 */
using Bentley.Interop.MicroStationDGN;

namespace PlaceBlockGroup
{
	public static class Transform
	{
		public static void Scale(ref CellElement e, Point3d Point)
		{
			// Z scale is fixed at 1, so only the active X and Y scales apply.
			var scale = Program.microstation.Matrix3dFromScaleFactors(
				 Program.microstation.ActiveSettings.Scale.X,
				 Program.microstation.ActiveSettings.Scale.Y, 1.0);
			var trans = Program.microstation.Transform3dFromMatrix3dAndFixedPoint3d(ref scale, ref Point);
			e.Transform(ref trans);
		}

		public static void ViewRotation(ref CellElement e, Point3d Point, Matrix3d viewrotation)
		{
			double rotation = 0;
			// Acts only when the view matrix is a rotation in the XY plane; the cell is then
			// turned by the opposite angle, and otherwise it is left unchanged.
			if (Program.microstation.Matrix3dIsXYRotation(ref viewrotation, ref rotation))
			{
				var zaxis = Program.microstation.Point3dFromXYZ(0, 0, 1);
				var neg = Program.microstation.Matrix3dFromVectorAndRotationAngle(ref zaxis, -rotation);
				var trans = Program.microstation.Transform3dFromMatrix3dAndFixedPoint3d(ref neg, ref Point);
				e.Transform(ref trans);
			}
		}

		public static void Rotation(ref CellElement e, Point3d Point)
		{
			var zaxis = Program.microstation.Point3dFromXYZ(0, 0, 1);
			var rot = Program.microstation.Matrix3dFromVectorAndRotationAngle(ref zaxis, Program.microstation.ActiveSettings.Angle);
			var trans = Program.microstation.Transform3dFromMatrix3dAndFixedPoint3d(ref rot, ref Point);
			e.Transform(ref trans);
		}

		public static void RotationByRadianAngle(ref CellElement e, Point3d Point, double radianangle)
		{
			var zaxis = Program.microstation.Point3dFromXYZ(0, 0, 1);
			var rot = Program.microstation.Matrix3dFromVectorAndRotationAngle(ref zaxis, radianangle);
			var trans = Program.microstation.Transform3dFromMatrix3dAndFixedPoint3d(ref rot, ref Point);
			e.Transform(ref trans);
		}

		public static Point3d GetUnitVector(ref Point3d Point, ref Point3d p)
		{
			var subtractvector = Program.microstation.Point3dSubtract(ref Point, ref p);
			return Program.microstation.Point3dNormalize(ref subtractvector);
		}

		public static Point3d GetDirectionAtPointOnLine(Point3d ep, Point3d pointonline)
		{
			Point3d offsetpoint = pointonline;
			// With the offset one unit up, yVector is (0,0,-1); for pointonline (1,0,0) and ep at
			// the origin the cross product is (0,1,0), the horizontal perpendicular to the line.
			offsetpoint.Z += 1;

			var xVector = Program.microstation.Point3dSubtract(ref pointonline, ref ep);
			var yVector = Program.microstation.Point3dSubtract(ref pointonline, ref offsetpoint);
			var perpVector = Program.microstation.Point3dCrossProduct(ref xVector, ref yVector);
			return Program.microstation.Point3dNormalize(ref perpVector);
		}

		public static Point3d GetTangentProjection(ArcElement arc, Point3d OffsetPoint, Point3d PointOnLine)
		{
			// The vertical unit vector, which the radial vector is crossed with to give the tangent.
			Point3d zaxis = Program.microstation.Point3dZero();
			zaxis.Z += 1;

			// The radial vector crossed with +Z gives a tangent that is not normalized:
			// OffsetPoint at the origin and PointOnLine (2,0,0) give (0,-2,0) and the result
			// (2,-2,0).
			var xVector = Program.microstation.Point3dSubtract(ref PointOnLine, ref OffsetPoint);
			var yVector = Program.microstation.Point3dCrossProduct(ref xVector, ref zaxis);
			return Program.microstation.Point3dAddScaled(ref PointOnLine, ref yVector, 1);
		}

		public static double GetCrossProductFromPoints(Point3d ep, Point3d OffsetPoint, Point3d PointOnLine)
		{
			var xVector = Program.microstation.Point3dSubtract(ref PointOnLine, ref OffsetPoint);
			var yVector = Program.microstation.Point3dSubtract(ref PointOnLine, ref ep);
			// This is the Z of the XY cross product; its sign tells which side of the line through
			// ep and PointOnLine the OffsetPoint lies on.
			return Program.microstation.Point3dCrossProductXY(ref yVector, ref xVector);
		}

		public static double AngleFromPointsRelative(Point3d sp, Point3d ep, Point3d OffsetPoint, Point3d PointOnLine)
		{
			try
			{
				double angle;
				angle = System.Math.Atan2(ep.Y - sp.Y, ep.X - sp.X);
				// With the final negation, the result is the atan2 angle plus pi, turned back by
				// pi when the side test below is near zero or negative. For example, sp (0,0) and
				// ep (1,0) give pi, or 0 after the flip.
				angle = -angle - System.Math.PI;
				// When ep lies on PointOnLine within 0.0001, the cross product from ep would be
				// near zero, so sp is used for the side test instead.
				if (Program.microstation.Point3dEqualTolerance(ref ep, ref PointOnLine, .0001))
				{
					//point intersection of endpoint and offset calc
					double crossprod = GetCrossProductFromPoints(OffsetPoint, sp, PointOnLine);
					if (crossprod < .00001)
					{
						angle += System.Math.PI;
					}
				}
				else
				{
					double crossprod = GetCrossProductFromPoints(ep, OffsetPoint, PointOnLine);
					if (crossprod < .00001)
					{
						angle += System.Math.PI;
					}
				}
				return -1 * angle;
			}
			catch (System.Exception ef)
			{
				Program.LogEx(ef);
			}
			return 0;
		}

		public static double AngleFromPointsPerpendicular(Point3d sp, Point3d ep)
		{
			try
			{
				double angle;
				angle = System.Math.Atan2(ep.Y - sp.Y, ep.X - sp.X);
				// The net result is the atan2 angle plus pi, the direction from ep back to sp: sp
				// (0,0) and ep (0,1) give 3 pi / 2.
				angle = -angle - System.Math.PI;
				return -1 * angle;
			}
			catch (System.Exception ef)
			{
				Program.LogEx(ef);
			}
			return 0;
		}

		public static Point3d pointprojection(Element element, Point3d Point)
		{
			// Any other element type returns the input point unchanged.
			Point3d point = Point;
			var identitymatrix = Program.microstation.Matrix3dIdentity();
			if (element.IsLineElement())
			{
				point = element.AsLineElement().ProjectPointOnPerpendicular(ref Point, ref identitymatrix);
            }
            else if (element.IsComplexStringElement())
            {
                point = element.AsComplexStringElement().ProjectPointOnPerpendicular(ref Point, ref identitymatrix);
			}
            else if (element.IsArcElement())
			{
				point = element.AsArcElement().ProjectPointOnPerpendicular(ref Point, ref identitymatrix);
			}

			return point;
		}
	}
}

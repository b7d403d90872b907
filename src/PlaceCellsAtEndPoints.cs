/*
 * Drives a MicroStation locate command: the user picks a line, complex element or complex string,
 * LocateFilter stores it and starts dynamics, and both Dynamics and Accept pass the cursor point
 * to DrawCells. Properties split the stored element into first and last pieces and read start and
 * end points from them. For a line with more than two vertices these are its first and last
 * segments; for a complex element they are its first and last line, arc or complex-string
 * children. Each read rebuilds the pieces from locatedelement, with cursorpoint as a fallback
 * point, and Accept restarts locate so another element can be picked.
 */
using System.Collections.Generic;
using System.Windows.Forms;

using Bentley.Interop.MicroStationDGN;

namespace PlaceBlockGroup
{
	public class PlaceCellsAtEndPoints : ILocateCommandEvents
	{
		/// <summary>
		/// Set by Start and Accept; startpoint and endpoint return it when a piece is not a line,
		/// arc or complex string.
		/// </summary>
		private Point3d cursorpoint { get; set; }

		private List<Element> elements
		{
			get
			{
				List<Element> list = new List<Element>();
				ElementEnumerator enumerator = locatedelement.AsComplexElement().GetSubElements();
				enumerator.Reset();
				while (enumerator.MoveNext())
				{
					Element element = enumerator.Current;
					// Only line, arc and complex-string children are kept, so index 0 and Count -
					// 1 used below skip any other child type.
					if (element.IsLineElement() || element.IsArcElement() || element.IsComplexStringElement())
					{
						list.Add(element);
					}
				}
				return list;
			}
		}

		/// <summary>
		/// True only for a line with more than two vertices, so a two-point line counts as a single
		/// segment.
		/// </summary>
		private bool ismultisegmentline
		{
			get
			{
				if (locatedelement.IsLineElement())
				{
					LineElement line = locatedelement.AsLineElement();
					// A line with 3 vertices has 2 segments, so it counts as multi-segment.
					if (line.VerticesCount > 2) return true;
				}

				return false;
			}
		}

		private Element locatedelement { get; set; }

		private Element firstelement
		{
			get
			{
				if (ismultisegmentline)
				{
					if (locatedelement.IsLineElement())
					{
						// The first segment is copied into a standalone line so callers read its
						// start and end like any other line.
						Segment3d seg = locatedelement.AsLineElement().get_Segment(0);
						return Program.microstation.CreateLineElement2(null, ref seg.StartPoint, ref seg.EndPoint);
					}
				}
				else if (locatedelement.IsComplexElement())
				{
					return elements[0];
				}

				// A two-point line, or any other element, is used whole.
				return locatedelement;
			}
		}

		/// <summary>
		/// Returns null for a single segment or plain element, which is the signal lastpoint and
		/// endpoint use to fall back to the first element's end.
		/// </summary>
		private Element lastelement
		{
			get
			{
				if (ismultisegmentline)
				{
					if (locatedelement.IsLineElement())
					{
						// For 4 vertices SegmentsCount is 3, so segment index 2 is the last one.
						Segment3d seg = locatedelement.AsLineElement().get_Segment(locatedelement.AsLineElement().SegmentsCount - 1);
						return Program.microstation.CreateLineElement2(null, ref seg.StartPoint, ref seg.EndPoint);
					}
				}
				else if (locatedelement.IsComplexElement())
				{
					return elements[elements.Count - 1];
				}

				return null;
			}
		}

		private Point3d firstpoint
		{
			get
			{
				if (firstelement.IsLineElement())
				{
					return firstelement.AsLineElement().StartPoint;
				}

				if (firstelement.IsComplexStringElement()) return firstelement.AsComplexStringElement().StartPoint;

				if (firstelement.IsArcElement()) return firstelement.AsArcElement().StartPoint;

				return Program.microstation.Point3dZero();
			}
		}



		private Point3d lastpoint
		{
			get
			{
				if (lastelement == null)
				{
					// With no separate last piece, the end of the first piece is the end of the
					// whole element.
					if (firstelement.IsLineElement()) return firstelement.AsLineElement().EndPoint;

					if (firstelement.IsComplexStringElement()) return firstelement.AsComplexStringElement().EndPoint;

					if (firstelement.IsArcElement()) return firstelement.AsArcElement().EndPoint;
				}

                if (lastelement.IsLineElement())
                {
                    return lastelement.AsLineElement().EndPoint;
                }

                if (lastelement.IsComplexStringElement()) return lastelement.AsComplexStringElement().EndPoint;

                if (lastelement.IsArcElement()) return lastelement.AsArcElement().EndPoint;

                return Program.microstation.Point3dZero();
			}
		}
		#region ILocateCommandEvents members

		public void Accept(Element e, ref Point3d Point, Bentley.Interop.MicroStationDGN.View View)
		{
			this.cursorpoint = Point;
			DrawCells(ref Point, View, MsdDrawingMode.msdDrawingModeNormal);

			// Restarting locate lets the user pick the next element without rerunning the command;
			// locatedelement keeps the old element until LocateFilter accepts a new one.
			Program.microstation.CommandState.StartLocate(this);
		}

		public void LocateFailed()
		{
		}

		/// <summary>
		/// Elements that are not lines, complex elements or complex strings are rejected, and
		/// locatedelement keeps its previous value.
		/// </summary>
		public void LocateFilter(Element e, ref Point3d Point, ref bool Accepted)
		{
			// A bare arc is rejected here, even though arcs are taken as children of a complex
			// element.
			if (!(e.IsLineElement() || e.IsComplexElement() || e.IsComplexStringElement())) { Accepted = false; return; }
			ElementInfoToGUI.ShowElementTypeInGUI(e);
			ElementInfoToGUI.ShowPlacementRangeInGUI(e);

            locatedelement = e;
            // Dynamics starts only after an element is stored, so DrawCells has one to read when
            // Dynamics calls it.
            Program.microstation.CommandState.StartDynamics();
			Accepted = true;
		}

		public void LocateReset()
		{
		}

		#endregion

		#region ICommandEvents Members

		public void Cleanup()
		{
		}

		public void Start()
		{
			this.cursorpoint = Program.microstation.Point3dZero();

			Program.microstation.CommandState.EnableAccuSnap();
			Program.microstation.ShowCommand("Cell Group");
			Program.microstation.ShowPrompt("Select Element");
		}

		#endregion

		#region IDynamicsCommandEvents Members

		public void Dynamics(ref Point3d Point, Bentley.Interop.MicroStationDGN.View View, MsdDrawingMode DrawMode)
		{
			// Called as the cursor moves, with MicroStation's draw mode; Accept calls the same
			// routine with normal mode.
			DrawCells(ref Point, View, DrawMode);
		}

		#endregion

		private Point3d startpoint
		{
			get
			{
				if (firstelement.IsLineElement())
				{
					return firstelement.AsLineElement().StartPoint;
				}
                else if (firstelement.IsComplexStringElement())
                {
                    return firstelement.AsComplexStringElement().StartPoint;
                }
                else if (firstelement.IsArcElement())
                {
                    return firstelement.AsArcElement().StartPoint;
                }

                // Unlike firstpoint, which falls back to the origin, this falls back to the
                // cursor.
                return cursorpoint;
			}
		}

		/// <summary>
		/// Reads the end point of the last element; with no separate last element, that of the
		/// first.
		/// </summary>
		private Point3d endpoint
		{
			get
			{
				// In that case lastpoint supplies the end of the first piece.
				if (lastelement == null) return lastpoint;

				if (lastelement.IsLineElement())
				{
					return lastelement.AsLineElement().EndPoint;
				}

				if (lastelement.IsComplexStringElement()) return lastelement.AsComplexStringElement().EndPoint;

				if (lastelement.IsArcElement()) return lastelement.AsArcElement().EndPoint;
				 
				return cursorpoint;
			}
		}
     
		private void DrawCells(ref Point3d Point, Bentley.Interop.MicroStationDGN.View View, MsdDrawingMode DrawMode)
		{
			// Each of these reads rebuilds firstelement and lastelement, and for a multi-segment
			// line creates new line elements.
			var sp = startpoint;
			var ep = endpoint;
		}
	}
}

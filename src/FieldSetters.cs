/*
 * Writes a text value into the data entry field of a MicroStation cell, after checking for one
 * cell layout whose field is not changed. InsertFieldData refuses when the cell both has a text
 * element with data entry regions and holds a nested cell in which a closed solid shape encloses a
 * closed hole shape of no larger area; that test walks sub-elements and checks vertex containment
 * in the XY plane. A public overload lets callers ask whether the cell named by a Block has such a
 * field.
 */
using Bentley.Interop.MicroStationDGN;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PlaceBlockGroup
{
	public static class FieldSetters
	{
		/// <summary>
		/// Builds a closed polygon from the start point of each line or arc sub-element, repeating
		/// the first point at the end; an arc adds only its start point, so curved edges become
		/// chords.
		/// </summary>
		private static Point3d[] GetVerticesFromComplexShape(ComplexShapeElement complexShape)
		{
			List<Point3d> v = new List<Point3d>();
			var subElements = complexShape.GetSubElements();
			subElements.Reset();
			while (subElements.MoveNext())
			{
				var subElement = subElements.Current;

				if (subElement.IsLineElement())
				{
					var line = subElement.AsLineElement();
					v.Add(line.StartPoint);
				}
				else if (subElement.IsArcElement())
				{
					var arc = subElement.AsArcElement();
					v.Add(arc.StartPoint);
				}
			}
			v.Add(v[0]);
			return v.ToArray();
		}

		/// <summary>
		/// returns true if smaller shape's vertices are all within the shape
		/// </summary>
		/// <returns></returns>
		private static bool CheckIfBigShapeEnclosesSmallShape(ComplexShapeElement bigComplexShape, ComplexShapeElement smallComplexShape)
		{
			try
			{
				var smallComplexShapeVertices = GetVerticesFromComplexShape(smallComplexShape);
				var bigComplexShapeVertices = GetVerticesFromComplexShape(bigComplexShape);
				for (int i = 0; i < smallComplexShapeVertices.Count(); i++)
				{
					// Only a negative result rejects a vertex, and 0.001 is passed as the
					// tolerance of the point-in-polygon test. Any exception is written to the
					// console and counts as not enclosed.
					if (0 > Program.microstation.Point3dInPolygonXY(smallComplexShapeVertices[i], bigComplexShapeVertices, 0.001))
					{
						return false;
					}
				}
				return true;
			}
			catch (Exception ex)
			{
				System.Console.WriteLine("EXCEPTION - CheckIfBigShapeEnclosesSmallShape:" + ex.Message);
			}
			return false;
		}

		/// <summary>
		/// True when the cell holds a closed hole shape that complexShape encloses and whose area is
		/// no larger than complexShape.
		/// </summary>
		private static bool EnclosesShapeWithHole(CellElement cell, ComplexShapeElement complexShape)
		{
			var subElements = cell.GetSubElements();
			subElements.Reset();
			while (subElements.MoveNext())
			{
				var subElement = subElements.Current;

				//if closed complex shape
				if (subElement.IsComplexShapeElement() && subElement.AsComplexShapeElement().IsClosedElement() && subElement.AsComplexShapeElement().IsHole)
				{
					if (CheckIfBigShapeEnclosesSmallShape(complexShape, subElement.AsComplexShapeElement())
						&& complexShape.Area() >= subElement.AsComplexShapeElement().Area()) { return true; }
				}
			}
			return false;
		}

		private static bool IsGroupedHoleElement(CellElement cell)
		{
			// Pairs each closed non-hole complex shape in this cell with every closed hole shape
			// in the same cell through EnclosesShapeWithHole.
			var subElements = cell.GetSubElements();
			subElements.Reset();
			while (subElements.MoveNext())
			{
				var subElement = subElements.Current;

				//if closed complex shape
				if (subElement.IsComplexShapeElement() && subElement.AsComplexShapeElement().IsClosedElement() && !subElement.AsComplexShapeElement().IsHole)
				{
					//loop through again
					if (EnclosesShapeWithHole(cell, subElement.AsComplexShapeElement())) { return true; }
				}
			}
			return false;
		}

		/// <summary>
		/// special check for bug #195
		/// </summary>
		/// <param name="cell"></param>
		/// <returns></returns>
		private static bool CellContainsGroupedHole(CellElement cell)
		{
			// Only direct child cells are checked, one level down; shapes lying directly in the
			// outer cell are not tested here.
			var subElements = cell.GetSubElements();
			subElements.Reset();
			while (subElements.MoveNext())
			{
				var subElement = subElements.Current;

				if (subElement.IsCellElement() && IsGroupedHoleElement(subElement.AsCellElement()))
				{
					return true;
				}
			}
			return false;
		}

		private static bool CellContainsEnterDataField(CellElement cell)
		{
			// Looks only at direct text children; text inside nested cells is not found.
			var subElements = cell.GetSubElements();
			subElements.Reset();
			while (subElements.MoveNext())
			{
				var subElement = subElements.Current;

				if (subElement.IsTextElement() && subElement.AsTextElement().DataEntryRegionsCount > 0)
				{
					return true;
				}
			}
			return false;
		}

		public static bool CellContainsEnterDataField(Block block)
		{
			//special check for bugs #174 #175
			if (block == null) { return false; }

			if (string.IsNullOrEmpty(block.LibraryFilePath) || (string.IsNullOrEmpty(block.Name)))
			{
				return false;
			}

			try
			{
				// Attaches the block's cell library and creates an instance of the named cell at
				// the origin so its sub-elements can be inspected; a failure is logged and
				// reported as false.
				Program.microstation.AttachCellLibrary(block.LibraryFilePath, MsdConversionMode.msdConversionModeReorient);
				return CellContainsEnterDataField(Program.microstation.CreateCellElement3(block.Name, Program.microstation.Point3dZero(), true));
			}
			catch (Exception e)
			{
				Program.LogEx(e);
			}
			return false;
		}

		/// <summary>
		/// special check for bugs #174 #175
		/// </summary>
		/// <param name="cell"></param>
		/// <returns></returns>
		private static bool EnterDataFieldCellCanBeModified(CellElement cell)
		{
			//special check for bugs #174 #175
			return (!CellContainsEnterDataField(cell) || !CellContainsGroupedHole(cell));
		}

		/// <summary>
		///  Change data here
		/// </summary>
		public static CellElement InsertFieldData(CellElement cellElement, string field)
		{
			if (string.IsNullOrEmpty(field))
			{
				// If there's no data to insert, do nothing.
				return cellElement;
			}

			// Refused only when the cell has both a data entry field and a grouped hole; either
			// one alone still allows the change.
			if (!EnterDataFieldCellCanBeModified(cellElement))
			{
				//special check for bugs #174 #175
				var reason = @"Cell contains a grouped hole. Unable to change field data.";
				Program.microstation.MessageCenter.AddMessage(reason, "", MsdMessageCenterPriority.msdMessageCenterPriorityInfo, false);
				Program.Log(reason);
				return cellElement;
			}

			// The erase here and the redraw after the loop bracket the edit on screen; if a step
			// throws, the exception is logged and the cell is returned without that closing
			// redraw.
			cellElement.Redraw(MsdDrawingMode.msdDrawingModeErase); // erase the cell from the drawing

			try
			{
				int startfrom = 0;
				cellElement.ResetElementEnumeration();
				while (cellElement.MoveToNextElement(true, ref startfrom))
				{
					// The loop edits a copy and writes it back with ReplaceCurrentElement; only
					// the first text element that has data entry regions is handled, and the loop
					// stops there.
					Element element = cellElement.CopyCurrentElement();
					if (element.IsTextElement() && element.AsTextElement().DataEntryRegionsCount != 0)
					{
						// A text element with several regions is left unchanged and ends the
						// search.
						if (element.AsTextElement().DataEntryRegionsCount > 1)
						{
							Program.Log("Cell not supported because it contains more than one data entry region");
							break;
						}

						element.AsTextElement().Text = field;
						element.AsTextElement().set_DataEntryRegionText(1, field);

						cellElement.ReplaceCurrentElement(element);
						break;
					}
				}

				cellElement.Redraw(); // redraw the cell in the drawing to see the results
				return cellElement;
			}
			catch (Exception e)
			{
				Program.LogEx(e);
			}
			return cellElement;
		}
	}
}

/*
 * Pairs an interop element with the CellPosition it occupies, upstream, center or downstream, so
 * both travel together as one value.
 */
using Bentley.Interop.MicroStationDGN;
using static PlaceBlockGroup.CellJustification;

namespace PlaceBlockGroup
{
    public class PlaceElement
    {
        public Element Element { get; set; }
        public CellPosition CellPosition { get; set; }
        /// <summary>
        /// Creates a new PlaceElement object
        /// </summary>
        public PlaceElement(Element element, CellPosition cellPosition)
        {
            Element = element;
            CellPosition = cellPosition;
        }
    }
}

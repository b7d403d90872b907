/*
 * Fills the GUI settings for a picked element: its ID or alignment name, and the begin and end
 * coordinates of its range. ShowElementTypeInGUI writes the numeric ID first and lets the
 * alignment lookup overwrite it, so the ID remains whenever no named alignment is found.
 * ShowPlacementRangeInGUI reads start and end points by element type. For complex elements it
 * walks the graphical sub-elements and takes the first one's start and the last one's end. The
 * points are written as one-decimal "X, Y, Z" strings.
 */
using Bentley.CifNET.GeometryModel.SDK;
using Bentley.CifNET.SDK;
using Bentley.CifNET.SDK.Edit;
using Bentley.DgnPlatformNET;
using Bentley.Interop.MicroStationDGN;
using System;
using System.Collections.Generic;
using Element = Bentley.Interop.MicroStationDGN.Element;

namespace PlaceBlockGroup
{
    public static class ElementInfoToGUI
    {
        /// <summary>
        /// Looks an element of the active model up there, any other in each attachment, first
        /// match wins; if nothing is found or the alignment name is blank, the ID shown earlier
        /// stays.
        /// </summary>
        static void DisplayAlignmentName(Element e)
        {
            long id = e.ID64;

            ElementId elementId = new ElementId(ref id);

            // Searching the active model is only attempted when the interop element belongs to the
            // active model reference; otherwise the lookup goes straight to the attachments.
            Bentley.DgnPlatformNET.Elements.Element target = e.ModelReference.IsActive ? Program.ActiveDgnModel.FindElementById(elementId) : null;

            if (target == null) // Check for element in attachment
            {
                foreach (DgnAttachment attachment in Program.ActiveDgnModel.GetDgnAttachments())
                {
                    target = attachment.GetDgnModel().FindElementById(elementId);

                    if (target != null)
                    {
                        break;
                    }
                }
                if (target == null)
                {
                    return; // Ignore if element is not found
                }
            }

            var connection = ConsensusConnectionEdit.GetActive();

            // A target with a parent element is resolved through that parent, so picking a
            // component yields the alignment owning it.
            Alignment alignment = (target.ParentElement == null) ? Alignment.CreateFromElement(connection, target) : Alignment.CreateFromElement(connection, target.ParentElement);

            if (alignment == null)
            {
                return;
            }

            if (alignment.Name.Trim() == String.Empty)
            {
                return;
            }

            Properties.Settings.Default.userElementId = alignment.Name;
        }

        public static void ShowElementTypeInGUI(Element e)
        {            
            // Written before the alignment lookup so the ID stays as the fallback text.
            Properties.Settings.Default.userElementId = e.ID64.ToString();

            DisplayAlignmentName(e);
        }

        public static List<Element> GetComplexElementComponents(Element e)
        {
            var Components = new List<Element>();

            // Reset places the enumerator before the first sub-element; each MoveNext then
            // advances one, and non-graphical sub-elements are skipped.
            var elements = e.AsComplexElement().GetSubElements();

            elements.Reset();

            while (elements.MoveNext())
            {
                if (elements.Current.IsGraphical == true)
                {
                    Components.Add(elements.Current);
                }
            }

            return Components;
        }

        /// <summary>
        /// Expects at least one component; an empty list throws. A component that is neither line,
        /// complex string nor arc yields the zero point.
        /// </summary>
        public static Point3d GetStartPointFromComplexElement(List<Element> components)
        {                         
            Point3d SP = Program.microstation.Point3dZero();

            if (components[0].IsLineElement())
            {
                SP = components[0].AsLineElement().StartPoint;
            }
            else if (components[0].IsComplexStringElement())
            {
                SP = components[0].AsComplexStringElement().StartPoint;
            }
            else if (components[0].IsArcElement())
            {
                SP = components[0].AsArcElement().StartPoint;
            }

            return SP;
        }

        /// <summary>
        /// Mirrors the start-point method on the last component; an empty list throws, and an
        /// unsupported last type yields the zero point.
        /// </summary>
        public static Point3d GetEndPointFromComplexElement(List<Element> components)
        {                          
            Point3d EP = Program.microstation.Point3dZero();

            if (components[components.Count - 1].IsLineElement())
            {
                EP = components[components.Count - 1].AsLineElement().EndPoint;
            }
            else if (components[components.Count - 1].IsComplexStringElement())
            {
                EP = components[components.Count - 1].AsComplexStringElement().EndPoint;
            }
            else if (components[components.Count - 1].IsArcElement())
            {
                EP = components[components.Count - 1].AsArcElement().EndPoint;
            }

            return EP;
        }

        public static void ShowPlacementRangeInGUI(Element e)
        {            
            try
            {                
                Point3d SP = Program.microstation.Point3dZero();
                Point3d EP = Program.microstation.Point3dZero();

                // Order matters: line, arc and complex string are tested before the generic
                // complex check, and any other type leaves both points at zero.
                if (e.IsLineElement())
                {
                    SP = e.AsLineElement().StartPoint;

                    EP = e.AsLineElement().EndPoint;
                }
                else if (e.IsArcElement())
                {
                    SP = e.AsArcElement().StartPoint;

                    EP = e.AsArcElement().EndPoint;
                }
                else if (e.IsComplexStringElement())
                {
                    SP = e.AsComplexStringElement().StartPoint;

                    EP = e.AsComplexStringElement().EndPoint;
                   
                }
                else if (e.IsComplexElement())
                {                    
                    var Components = GetComplexElementComponents(e);

                    SP = GetStartPointFromComplexElement(Components);

                    EP = GetEndPointFromComplexElement(Components);
                }
                // "F1" rounds to one decimal in the current culture, e.g. X 12.345, Y 4, Z 0 gives
                // "12.3, 4.0, 0.0".
                Properties.Settings.Default.userBeginPoint = SP.X.ToString("F1") + ", " + SP.Y.ToString("F1") + ", " + SP.Z.ToString("F1");

                Properties.Settings.Default.userEndPoint = EP.X.ToString("F1") + ", " + EP.Y.ToString("F1") + ", " + EP.Z.ToString("F1");
            }
            catch (Exception ex)
            {
                Program.LogEx(ex);
            }            
        }
    }
}

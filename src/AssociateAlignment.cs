/*
 * Locate command for attaching the current alignment to traffic elements. Start limits picks to
 * lines, arcs and complex strings, every candidate passes LocateFilter, and Accept hands the pick
 * to PayItemItemTypes.AttachAlignment.
 */
using Bentley.DgnPlatformNET;
using Bentley.CifNET.SDK;
using Bentley.CifNET.SDK.Edit;
using Bentley.CifNET.GeometryModel.SDK;
using Bentley.Interop.MicroStationDGN;

using Element = Bentley.Interop.MicroStationDGN.Element;
using Alignment = Bentley.CifNET.GeometryModel.SDK.Alignment;

namespace PlaceBlockGroup
{
    public class AssociateAlignment : ILocateCommandEvents
    {
        public void Accept(Element element, ref Point3d point, View view)
        {
            PayItemItemTypes sc = new PayItemItemTypes();            
            // A false result is shown as an info message; either way a fresh instance of this
            // command is started so the user can keep picking until the command is ended.
            if (!sc.AttachAlignment(element))
            {
                Active.InfoMessage("Not a traffic element.");
            }
            
            Program.microstation.CommandState.StartLocate(new AssociateAlignment());
        }

        public void LocateFailed()
        {
            // do nothing

        }

        /// <summary>
        /// Accepting all candidates leaves the check for a suitable element to AttachAlignment.
        /// </summary>
        public void LocateFilter(Element e, ref Point3d Point, ref bool Accepted)
        {
            Accepted = true;
        }

        public void LocateReset()
        {}

        public void Cleanup()
        {}


        public void Start()
        {
            LocateCriteria locateCriteria = Program.microstation.CommandState.CreateLocateCriteria(false);
            locateCriteria.IncludeType(MsdElementType.msdElementTypeLine);
            locateCriteria.IncludeType(MsdElementType.msdElementTypeArc);
            locateCriteria.IncludeType(MsdElementType.msdElementTypeComplexString);
            Program.microstation.CommandState.SetLocateCriteria(locateCriteria);
            Program.microstation.CommandState.EnableAccuSnap();
            Program.microstation.ShowCommand("Assoc Alignment");
            Program.microstation.ShowPrompt("Select Element");
        }

        public void Dynamics(ref Point3d Point, View View, MsdDrawingMode DrawMode)
        {}
    }
      
}

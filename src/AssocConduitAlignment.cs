/*
 * Locate command that stamps the current associated alignment name onto conduit elements the user
 * picks. Start limits picks to lines, arcs and complex strings. Each accepted pick goes to
 * ConduitPayItemItemTypes.AttachAlignment, and a new instance of the command is started so picking
 * continues.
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
    public class AssocConduitAlignment : ILocateCommandEvents
    {
        public void Accept(Element element, ref Point3d point, View view)
        {
            ConduitPayItemItemTypes sc = new ConduitPayItemItemTypes();            
            // AttachAlignment writes AssocUtility.AssocAlignmentName, which is empty when
            // association is off or the stored alignment is gone, so a pick in that state blanks
            // the element's Alignment value.
            if (!sc.AttachAlignment(element))
            {
                Active.InfoMessage("Not a conduit element.");
            }
            
            Program.microstation.CommandState.StartLocate(new AssocConduitAlignment());
        }

        public void LocateFailed()
        {
            // do nothing

        }

        public void LocateFilter(Element e, ref Point3d Point, ref bool Accepted)
        {
            // Every element meeting the locate criteria is accepted; the conduit check happens in
            // Accept.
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

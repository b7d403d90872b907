/*
 * Locate command that lets the user pick an alignment and stores its qualified name in the
 * userSelectedAlignment setting. Accept resolves the picked interop element to a DgnPlatformNET
 * element, searching the active model or, failing that, each attachment whose file is present. It
 * then builds an Alignment from that element or its parent, records the name from
 * AlignmentUtility.GetAlignmentName and restarts itself for another pick.
 */
using System.Linq;

using Bentley.DgnPlatformNET;
using Bentley.CifNET.SDK.Edit;
using Bentley.CifNET.GeometryModel.SDK;
using Bentley.Interop.MicroStationDGN;

using Element = Bentley.Interop.MicroStationDGN.Element;
using Alignment = Bentley.CifNET.GeometryModel.SDK.Alignment;

namespace PlaceBlockGroup
{
    public class SelectAlignment : ILocateCommandEvents
    {
        // filters out missing file attachments. 
        private static bool DgnAttachmentFilter(DgnAttachment attachment)
        {
            return !attachment.IsMissingFile;
        }

        public void Accept(Element element, ref Point3d point, View view)
        {
            try
            {
                long id64 = element.ID64;
                var eid = new ElementId(ref id64);
                // IDs are only unique within one model, so the active model is searched only for
                // an element picked in it; any other is looked up in the attachments.
                var target = element.ModelReference.IsActive ? Program.ActiveDgnModel.FindElementById(eid) : null;
                if (target == null)
                {
                    foreach (var attachment in
                        DesignModelUtility.GetFilteredDgnAttachmentsFromActiveDgnModel(DgnAttachmentFilter))
                    {
                        target = attachment.GetDgnModel().FindElementById(eid);
                        if (target != null) break;
                    }
                    // An element found nowhere ends the command: the message is logged and shown,
                    // and locate is not restarted.
                    if (target == null)
                    {
                        var message = "Unable to locate the alignment. Halting Place Panel command.";
                        Program.Log(message);
                        Active.InfoMessage(message);
                        return;
                    }
                }

                var activeConsensusConnection = ConsensusConnectionEdit.GetActive();

                // A picked component of a complex element has a parent, so the alignment is built
                // from the whole parent rather than from the piece.
                var alignment = target.ParentElement == null ? 
                    Alignment.CreateFromElement(activeConsensusConnection, target) : 
                    Alignment.CreateFromElement(activeConsensusConnection, target.ParentElement);




                // A pick that is not an alignment also ends the command silently, without
                // restarting locate.
                if (alignment == null)
                    return;

                // Stored in the qualified form, so an alignment from a reference keeps its file,
                // model and logical name.
                Properties.Settings.Default.userSelectedAlignment = AlignmentUtility.GetAlignmentName(alignment);
                Program.microstation.CommandState.StartLocate(new SelectAlignment());

            }
            catch (System.Exception ex)
            {
                // Any exception is logged and ends the command without restarting locate.
                Program.LogEx(ex);
            }
        }

        public void LocateFailed()
        {
            // do nothing

        }

        public void LocateFilter(Element e, ref Point3d Point, ref bool Accepted)
        {
            Accepted = true;
        }

        public void LocateReset()
        { }

        public void Cleanup()
        { }


        public void Start()
        {
            LocateCriteria locateCriteria = Program.microstation.CommandState.CreateLocateCriteria(false);
            locateCriteria.IncludeType(MsdElementType.msdElementTypeLine);
            locateCriteria.IncludeType(MsdElementType.msdElementTypeArc);
            locateCriteria.IncludeType(MsdElementType.msdElementTypeComplexString);
            Program.microstation.CommandState.SetLocateCriteria(locateCriteria);
            Program.microstation.CommandState.EnableAccuSnap();
            Program.microstation.ShowCommand("Set Alignment");
            Program.microstation.ShowPrompt("Select Element");
        }

        public void Dynamics(ref Point3d Point, View View, MsdDrawingMode DrawMode)
        { }
    }

}

/*
 * Shared helpers over the MicroStation interop object: post info messages to the Message Center,
 * and add elements to the active model, redrawing and rewriting each one.
 */
using Bentley.Interop.MicroStationDGN;
namespace PlaceBlockGroup
{
    public static class Active
    {
        public static void InfoMessage(string message)
        {
            Program.microstation.MessageCenter.AddMessage(message, "", MsdMessageCenterPriority.msdMessageCenterPriorityInfo, false);
        }

        public static void PointDebug(int color, int lineweight, Point3d sp)
        {
            // Start and end are the same point, so the line is zero length and shows as a dot in
            // the given color and weight.
            Point3d ep = sp;
            LineElement ld = Program.microstation.CreateLineElement2(null, ref sp, ref ep);
            ld.Color = color;
            ld.LineWeight = lineweight;

            AddElement(ld);
        }

        public static void AddElement(Element e)
        {
            Program.microstation.ActiveModelReference.AddElement(e);
            e.Redraw(MsdDrawingMode.msdDrawingModeNormal);
            e.Rewrite();
        }
    }
}

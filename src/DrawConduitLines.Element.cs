using System.Collections.Generic;

using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using DgnPoint3d = Bentley.GeometryNET.DPoint3d;

namespace PlaceBlockGroup
{
    public partial class DrawConduitLines
    {
        /// <summary>
        /// While dynamics run, each cursor move draws the line as it would be with the cursor as its
        /// next point.
        /// </summary>
        protected override void OnDynamicFrame(DgnButtonEvent ev)
        {
            temppoint = ev.Point;
            Element element = CreateElement();
            if (element != null)
                new RedrawElems().DoRedraw(element);
        }

        /// <summary>
        /// The line string through the points given so far, and through the cursor point until the
        /// line is finished, on the conduit's level with colour, style and weight by level. Returns
        /// null below two points.
        /// </summary>
        private Element CreateElement()
        {
            List<DgnPoint3d> points = new List<DgnPoint3d>(m_points);
            if (!isfinished)
                points.Add(temppoint);
            if (points.Count < 2)
                return null;

            Element element = new LineStringElement(Program.ActiveDgnModel, null, points.ToArray());
            ElementPropertiesSetter setter = new ElementPropertiesSetter();
            setter.SetLevel(Levels.LevelIdFromName(conduitlevel));
            setter.SetColor(COLOR_BYLEVEL);
            setter.SetLinestyle(BYLEVEL, Levels.LineStyleParamsFromLevelName(conduitlevel));
            setter.SetWeight(WEIGHT_BYLEVEL);
            setter.Apply(element);
            return element;
        }
    }
}

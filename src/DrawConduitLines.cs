/*
 * Interactive MicroStation tool that draws a conduit run. Each data button adds a point, and the
 * first one also starts dynamics. A reset turns the collected points into an element via
 * CreateElement, adds it to the active model and attaches the conduit pay item to it. conduitlevel
 * gives the conduit pay item's layer, or Default when no conduit is loaded.
 */
using Bentley.DgnPlatformNET;
using System.Collections.Generic;

using Bentley.GeometryNET;
using Bentley.DgnPlatformNET.Elements;
using DgnPoint3d = Bentley.GeometryNET.DPoint3d;
using DgnLineElement = Bentley.DgnPlatformNET.Elements.LineElement;
using Bentley.DgnPlatformNET.DgnEC;
using Bentley.ECObjects.Instance;
using Bentley.ECObjects.Schema;

namespace PlaceBlockGroup
{
    public partial class DrawConduitLines : Bentley.DgnPlatformNET.DgnPrimitiveTool
    {
        private const int BYLEVEL = -1;
        private const uint COLOR_BYLEVEL = 0xffffffff;
        private const uint COLOR_BYCELL = 0x7ffffffe;
        private const uint STYLE_BYLEVEL = 0xffffffff;
        private const uint STYLE_BYCELL = 0x7ffffffe;
        private const uint WEIGHT_BYLEVEL = 0xffffffff;
        private const uint WEIGHT_BYCELL = 0xfffffffe;
        private const uint LEVEL_BYCELL = 64; //0x00000040;

        private string conduitlevel { get { return Program.conduit != null ? Program.conduit.ConduitPayItem.attributes.Layer: "Default"; } }

        /// <summary>
        /// Grows with each data point; a new tool instance starts it empty.
        /// </summary>
        private List<DgnPoint3d> m_points;
        private DgnPoint3d temppoint { get; set; }

        public DrawConduitLines(int toolId, int prompt) : base(toolId, prompt)
        {
            m_points = new List<DgnPoint3d>();
        }

        protected override bool OnDataButton(DgnButtonEvent ev)
        {
            if (m_points.Count == 0)
                BeginDynamics();

            m_points.Add(ev.Point);

            return true;
        }

        protected override void ExitTool()
        {
            base.ExitTool();
        }
        
        private bool isfinished { get; set; }

        protected override bool OnResetButton(DgnButtonEvent ev)
        {
            isfinished = true;
            var lineElm = CreateElement();
            // Nothing is added or attached when CreateElement returns null, but the tool still
            // reinitializes below.
            if(lineElm != null)
            {
                ConduitPayItemItemTypes conduitItem = new ConduitPayItemItemTypes();
                lineElm.AddToModel();
                conduitItem.Attach(lineElm);
            }
            
            base.OnReinitialize();
            return true;

        }

        protected override void OnRestartTool()
        {
            // Restarting installs a fresh instance, so the next run begins with an empty point
            // list and has isfinished reset in OnPostInstall.
            InstallNewInstance();
        }

        protected override void OnPostInstall()
        {
            isfinished = false;
            AccuSnap.SnapEnabled = true;
            base.OnPostInstall();
        }

        public static void InstallNewInstance()
        {
            DrawConduitLines tool = new DrawConduitLines(0, 0);
            tool.InstallTool();
        }


    }
}

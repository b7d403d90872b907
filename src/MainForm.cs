/*
 * Hosts three WPF panels (cell group placement, conduit placement, tools and settings) as tabs
 * inside one WinForms window that is attached to MicroStation and docked as a floating panel. The
 * designer half builds the tabs and empty element hosts. The constructor fills those hosts and
 * registers the window with the MicroStation window manager. Switching tabs restarts
 * MicroStation's default command. Resizing holds the width at 400 or more.
 */
using System;
using System.Windows.Forms;

using Bentley.Windowing;
using Bentley.MstnPlatformNET.WinForms;

namespace PlaceBlockGroup
{
    public partial class MainForm : Bentley.MstnPlatformNET.WinForms.Adapter
    {

        private System.Windows.Forms.TabPage PlaceBlockGroupTabPage;
        private System.Windows.Forms.TabPage ConduitTabPage;
        private System.Windows.Forms.TabPage ToolsSettingsPage;
        public System.Windows.Forms.TabControl TabMain;

        /// <summary>
        /// Holds the docking panel returned by the window manager so the floating panel stays
        /// referenced for the form's lifetime.
        /// </summary>
        WindowContent windowContent { get; set; }

        public MainForm()
        {

            // Must run first, because it creates the element hosts and tab pages that the steps
            // below fill.
            InitializeComponent();

            try
            {
                // Any failure from here on is only logged, so the form can still exist with empty
                // tabs.
                AttachAsTopLevelForm(Program.App, true);
                this.NETDockable = true;

                #region "WindowContent"
                WindowManager windowManagerInstance = WindowManager.GetForMicroStation();
                windowContent = windowManagerInstance.DockPanel(this, this.Name, this.Text, DockLocation.Floating);
                #endregion "WindowContent"


                #region "Dockable Content"

                this.AutoOpen = false;

                this.PlaceBlockGroupElementHost.Child = new PlaceBlockGroupForm();
                this.PlaceBlockGroupElementHost.Visible = true;

                this.ConduitElementHost.Child = new ConduitForm();
                this.ConduitElementHost.Visible = true;
                
                this.ToolsSettingsElementHost.Child = new ToolsSettingsForm();
                this.ToolsSettingsElementHost.Visible = true;

                // The same 400 minimum is enforced again in MainForm_Resize, because the user can
                // resize the window later.
                if (this.Width < 400) { this.Width = 400; }
                this.TabMain.Alignment = TabAlignment.Top;
                this.TabMain.SelectedIndexChanged += new EventHandler(TabMain_SelectedIndexChanged);

                #endregion

                Program.Log("PELTELIN ORD PLACE CELL GROUP TOOL LOADED");
            }
            catch (Exception e) { Program.LogEx(e); }
        }

        private void TabMain_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Ends whatever tool a panel had started, so a placement tool from one tab does not
            // stay active after another tab is chosen.
            Program.microstation.CommandState.StartDefaultCommand();
        }

        private void MainForm_Resize(object sender, EventArgs e)
        {
            if (this.Width < 400)
            {
                this.Width = 400;
            }
        }
    }
}

using System.Windows.Forms;

namespace PlaceBlockGroup
{
    partial class MainForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.TabMain = new System.Windows.Forms.TabControl();
            this.PlaceBlockGroupTabPage = new System.Windows.Forms.TabPage();
            this.ConduitTabPage = new System.Windows.Forms.TabPage();
            this.ToolsSettingsPage = new System.Windows.Forms.TabPage();

            this.TabMain.Alignment = TabAlignment.Top;
            this.TabMain.Controls.Add(this.PlaceBlockGroupTabPage);
            this.TabMain.Controls.Add(this.ConduitTabPage);
            this.TabMain.Controls.Add(this.ToolsSettingsPage);
            this.TabMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TabMain.Location = new System.Drawing.Point(0, 0);
            this.TabMain.Multiline = true;
            this.TabMain.Name = "tabMain";
            this.TabMain.SelectedIndex = 0;
            this.TabMain.Size = new System.Drawing.Size(399, 601);
            this.TabMain.TabIndex = 0;

            this.PlaceBlockGroupElementHost = new System.Windows.Forms.Integration.ElementHost();
            this.ConduitElementHost = new System.Windows.Forms.Integration.ElementHost();
            this.ToolsSettingsElementHost = new System.Windows.Forms.Integration.ElementHost();

            this.SuspendLayout();

            //
            // PlaceBlockGroupTabPage
            //
            this.PlaceBlockGroupTabPage.Controls.Add(this.PlaceBlockGroupElementHost);
            this.PlaceBlockGroupTabPage.Location = new System.Drawing.Point(4, 4);
            this.PlaceBlockGroupTabPage.Name = "PlaceBlockGroup";
            this.PlaceBlockGroupTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.PlaceBlockGroupTabPage.Size = new System.Drawing.Size(372, 593);
            this.PlaceBlockGroupTabPage.TabIndex = 0;
            this.PlaceBlockGroupTabPage.Text = "Place Cell Group";
            this.PlaceBlockGroupTabPage.UseVisualStyleBackColor = true;
            //
            // Present WPF panel with all control items.
            //
            this.PlaceBlockGroupElementHost.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PlaceBlockGroupElementHost.Location = new System.Drawing.Point(0, 0);
            this.PlaceBlockGroupElementHost.Name = "PlaceBlockGroupElementHost";
            this.PlaceBlockGroupElementHost.Size = new System.Drawing.Size(384, 561);
            this.PlaceBlockGroupElementHost.TabIndex = 0;
            this.PlaceBlockGroupElementHost.Child = null;

            //
            // ConduitTabPage
            //
            this.ConduitTabPage.Controls.Add(this.ConduitElementHost);
            this.ConduitTabPage.Location = new System.Drawing.Point(4, 4);
            this.ConduitTabPage.Name = "Conduit";
            this.ConduitTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.ConduitTabPage.Size = new System.Drawing.Size(800, 450);
            this.ConduitTabPage.TabIndex = 1;
            this.ConduitTabPage.Text = "Place Conduit";
            this.ConduitTabPage.UseVisualStyleBackColor = true;
            //
            // Present WPF panel with all control items.
            //
            this.ConduitElementHost.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ConduitElementHost.Location = new System.Drawing.Point(0, 0);
            this.ConduitElementHost.Name = "ConduitElementHost";
            this.ConduitElementHost.Size = new System.Drawing.Size(384, 561);
            this.ConduitElementHost.TabIndex = 0;
            this.ConduitElementHost.Child = null;

            //
            // ToolsSettingsPage
            //
            this.ToolsSettingsPage.Controls.Add(this.ToolsSettingsElementHost);
            this.ToolsSettingsPage.Location = new System.Drawing.Point(4, 4);
            this.ToolsSettingsPage.Name = "PayItemUpdate";
            this.ToolsSettingsPage.Padding = new System.Windows.Forms.Padding(3);
            this.ToolsSettingsPage.Size = new System.Drawing.Size(800, 450);
            this.ToolsSettingsPage.TabIndex = 2;
            this.ToolsSettingsPage.Text = "Tools and Settings";
            this.ToolsSettingsPage.UseVisualStyleBackColor = true;
            //
            // Present WPF panel with all control items.
            //
            this.ToolsSettingsElementHost.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ToolsSettingsElementHost.Location = new System.Drawing.Point(0, 0);
            this.ToolsSettingsElementHost.Name = "PayItemUpdateElementHost";
            this.ToolsSettingsElementHost.Size = new System.Drawing.Size(384, 561);
            this.ToolsSettingsElementHost.TabIndex = 0;
            this.ToolsSettingsElementHost.Child = null;

            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(384, 561);
            this.Controls.Add(this.TabMain);
            this.TabMain.ResumeLayout(false);
            this.PlaceBlockGroupTabPage.ResumeLayout(false);
            this.ConduitTabPage.ResumeLayout(false);

            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "MainForm";
            this.Text = string.Format("Traffic Planning - version {0}", Program.Settings.VersionName);
            this.Resize += new System.EventHandler(this.MainForm_Resize);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Integration.ElementHost PlaceBlockGroupElementHost;
        private System.Windows.Forms.Integration.ElementHost ConduitElementHost;
        private System.Windows.Forms.Integration.ElementHost ToolsSettingsElementHost;
    }
}

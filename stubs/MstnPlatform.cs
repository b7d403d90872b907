// Plain stand-in for the CAD host's add-in, session and window API, written from the add-in's
// calls. Windows are plain WinForms forms.
using System;
using System.Windows.Forms;
using Bentley.DgnPlatformNET;
using HostStandIn;

namespace Bentley.MstnPlatformNET
{
    /// <summary>An add-in class carries [AddIn] and is constructed by the host, which then calls Run.</summary>
    public abstract class AddIn
    {
        protected AddIn(IntPtr mdlDesc) { }
        protected abstract int Run(string[] commandLine);
        internal int Load(string[] commandLine) => Run(commandLine);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddInAttribute : Attribute
    {
        public string MdlTaskID { get; set; }
    }

    public class Session
    {
        public static Session Instance { get; } = new Session();
        public DgnModel GetActiveDgnModel() => Host.ActiveModel;
        public DgnFile GetActiveDgnFile() => Host.ActiveModel.GetDgnFile();
    }
}

namespace Bentley.MstnPlatformNET.InteropServices
{
    public static class Utilities
    {
        public static Bentley.Interop.MicroStationDGN.Application ComApp => Host.App;
    }
}

namespace Bentley.MstnPlatformNET.WinForms
{
    /// <summary>A form that the host would keep in its own window set; here a plain top-level form.</summary>
    public class Adapter : Form
    {
        public void AttachAsTopLevelForm(AddIn addIn, bool attach) { }
        public bool NETDockable { set { } }
        public bool AutoOpen { set { } }
    }
}

namespace Bentley.Windowing
{
    public enum DockLocation { Floating }

    public class WindowContent
    {
        internal Form Form;
    }

    public class WindowManager
    {
        public static WindowManager GetForMicroStation() => new WindowManager();

        /// <summary>A floating panel is the form itself, titled as asked.</summary>
        public WindowContent DockPanel(Form form, string name, string title, DockLocation location)
        {
            form.Text = title;
            return new WindowContent { Form = form };
        }
    }
}

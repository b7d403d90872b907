using System;
using Bentley.MstnPlatformNET;
using PlaceBlockGroup.Properties;
using Bentley.DgnPlatformNET;
using System.Xml.Serialization;
using System.ComponentModel;

namespace PlaceBlockGroup
{
    /// <summary>
    /// The MdlTaskID names this add-in to the host platform.
    /// </summary>
    [AddIn(MdlTaskID = "PlaceCellGroupORD")]
	public sealed class Program : AddIn
    {
        public static Program App { get; private set; }

        #region Attributes
        public static AECObjects.AECMergeDatabase aecdb { get; set; }

        /// <summary>
        /// Static application settings, shared by every caller through Program.
        /// </summary>
        public static AppSettings Settings = new AppSettings();
        public static AppLogger log;
        public static Conduits conduit = null;
        public static MainForm mainform;
        #endregion

        #region Properties

        public static Bentley.Interop.MicroStationDGN.Application microstation { get; private set; }
        #endregion

        #region Con- and destructors

        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="mdlDesc"></param>
        public Program(IntPtr mdlDesc)
            : base(mdlDesc)
        {
            // Keeps the single loaded instance so static code and keyins can reach it through App
            // or Instance.
            App = this;
        }
        #endregion

        /// <summary>
        /// Entry point called when the AddIn is loaded. Creates the logger and
        /// hooks up the handler that saves the settings whenever they change.
        /// </summary>
        /// <param name="commandLine"></param>
        /// <returns>Always 0.</returns>
        protected override int Run(string[] commandLine)
        {
            try
            {
                // If the logger cannot be created, the error is only written to the console and
                // log stays null.
                log = new AppLogger("\\PELTELINTrafficPlanning.Log", "\\Renvoto");
            }
            catch (ArgumentException e)
            {
                System.Console.WriteLine("LOGGER EXCEPTION DURING RUN: " + e.Message);
            }

            Log(">>PELTELIN PLACE CELL GROUP ORD STARTED");

            // The handler is removed before it is added, so running Run again does not attach it
            // twice and save twice on each change.
            Properties.Settings.Default.PropertyChanged -= SaveSettings;

            Properties.Settings.Default.PropertyChanged += SaveSettings;

            return 0;
        }


        /// <summary>
        /// Sets microstation before the form opens, because later commands use it to start locates.
        /// </summary>
        internal void LoadMain()
        {
            //**************************************************
            //just in case commandstate isn't up and runnning
            microstation = Bentley.MstnPlatformNET.InteropServices.Utilities.ComApp;
            //**************************************************

            Log("   OPEN MAIN FORM");
            mainform = new MainForm();
            mainform.Show();


            Log("   FORM DISPLAY COMPLETE");
        }

        /// <summary>
        /// This is a default handler that saves the settings whenever a property updates
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void SaveSettings(object sender, PropertyChangedEventArgs e)
        {
            Properties.Settings.Default.Save();
        }


		public static Program Instance()
        {
            return App;
        }

        /// <summary>
        /// History is cleared before loading so loaded entries are not appended to old ones; any
        /// failure is logged and swallowed.
        /// </summary>
        public static void InitSettings()
        {
            try
            {
                Settings.ConduitPayItemHistory.Clear();
                Settings.LoadSettings();
            }
            catch (Exception ex)
            {
                Program.LogEx(ex);
            }
        }

        /// <summary>
        /// Looked up on every access, so it follows the file and model that are active at that
        /// moment.
        /// </summary>
        public static DgnModel ActiveDgnModel
        {
            get
            {
                return Session.Instance.GetActiveDgnModel();
            }
        }

        public static DgnFile ActiveDgnFile
        {
            get
            {
                return Session.Instance.GetActiveDgnFile();
            }
        }

        #region Log Functionality
        /// <summary>
        /// Simple string-based message that is logged to the logger as well
        /// as displayed to the user.
        /// </summary>
        /// <param name="message"></param>
        public static void Log(String message)
        {
            MessageGenerator MSG_Gen = new MessageGenerator(new LogMessage());
            MSG_Gen.SendMessageToUser(message);
        }

        /// <summary>
        /// Sends the Exception execption details, displayed to the user, as
        /// well as saved to the log.
        /// </summary>
        /// <param name="ex"></param>
        public static void LogEx(Exception ex)
        {
            MessageGenerator MSG_Gen = new MessageGenerator(new LogMessage());
            MSG_Gen.SendExceptionToUser(ex);
        } 
        #endregion
    }

    /// <summary>
    /// Encapsulates the behavior of keyins now that the keyin information was
    /// moved to C# from the MDL.
    /// Handles the specific keyins for the AddIn.
    /// 
    /// Note: These need to be unique from keyins other AddIns.
    /// </summary>
    public class Keyin
    {
        /// <summary>
        /// The keyin to open the main form.
        /// </summary>
        /// <param name="unparsed"></param>
        public static void CmdLoadMain(string unparsed)
        {
            // Depends on the constructor having set App; before the add-in loads, Instance returns
            // null.
            Program.Instance().LoadMain();
        }

        public static void CmdUpdateStation(string unparsed)
        {
        }
    }
}

using System;
using System.Linq;
using System.Windows.Forms;

using Bentley.CifNET.SDK.Edit;
using Bentley.CifNET.GeometryModel.SDK;
using Bentley.Interop.MicroStationDGN;
using Alignment = Bentley.CifNET.GeometryModel.SDK.Alignment;
using Element = Bentley.Interop.MicroStationDGN.Element;
using Point3d = Bentley.Interop.MicroStationDGN.Point3d;
namespace PlaceBlockGroup
{
    /// <summary>
    /// Reads the user's saved angle type setting by substring match, so more than one flag can be
    /// true at once and all can be false.
    /// </summary>
    public static class AngleType
    {
        /// <summary>
        /// Return True if the user choose Absolute Angle Type
        /// </summary>
        public static bool IsAbsolute
        {
            // Lower-cased before matching, so "Absolute" and "ABSOLUTE" both count, and any longer
            // text containing the word counts too.
            get { return PlaceBlockGroup.Properties.Settings.Default.userAngleType.ToLower().Contains("absolute"); }
        }

        /// <summary>
        /// Return True if the user choose relative angle type
        /// </summary>
        public static bool IsRelative
        {
            get { return PlaceBlockGroup.Properties.Settings.Default.userAngleType.ToLower().Contains("relative"); }
        }
        public static bool IsPerpendicular
        {
            get { return PlaceBlockGroup.Properties.Settings.Default.userAngleType.ToLower().Contains("perpendicular"); }
        }
    }
}

/*
 * Exposes the user setting userSpacingStyle as flags by case-insensitive substring match, so more
 * than one can hold at once: a value such as Even / Max Spacing makes both IsEven and IsMaxSpacing
 * true. Each property reads the setting anew.
 */
using Bentley.Interop.MicroStationDGN;
using PlaceBlockGroup.Properties;
using System.Linq;
using System.Windows;

namespace PlaceBlockGroup
{
	public static class SpacingStyle
	{
		public static bool IsOnce { get => Settings.Default.userSpacingStyle.ToLower().Contains("once"); }
		public static bool IsIncrement { get => Settings.Default.userSpacingStyle.ToLower().Contains("increment"); }
		public static bool IsEndPoints { get => Settings.Default.userSpacingStyle.ToLower().Contains("end points"); }
		public static bool IsEven { get => Settings.Default.userSpacingStyle.ToLower().Contains("even"); }
		public static bool IsMaxSpacing { get => Settings.Default.userSpacingStyle.ToLower().Contains("max spacing"); }
		public static bool IsVertex { get => Settings.Default.userSpacingStyle.ToLower().Contains("each vertex"); }
	}
}

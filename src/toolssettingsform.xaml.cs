/*
 * Settings panel whose button replaces the stored old pay item number with the new one on item
 * instances in the active file.
 */
using System.Windows.Controls;
using System.Windows;

namespace PlaceBlockGroup
{
    public partial class ToolsSettingsForm : UserControl
    {
        public ToolsSettingsForm()
        {
            InitializeComponent();
        }

        private void ButtonPayItemUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Both numbers are read from the user settings at click time and passed unchanged to
            // PayItemUpdater.Update, which applies them to all three libraries.
            PayItemUpdater.Update("PayItemNumber", Properties.Settings.Default.userPayItemNumberOld, Properties.Settings.Default.userPayItemNumberNew);
        }
    }
}

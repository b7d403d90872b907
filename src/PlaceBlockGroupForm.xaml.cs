/*
 * Drives a WPF panel, used with MicroStation interop, for choosing a center cell and optional
 * upstream and downstream cells from a pay item database, previewing them, and saving or loading
 * them as patterns. Construction loads a pay item database and an AEC merge database from XML,
 * flattens the category tree into one list, and fills the three cell combos from the categories
 * that hold the cells stored in user settings. Application settings are the shared state: handlers
 * write the chosen cell name, display member and library path there, then resolve the matching pay
 * item into PayItemUtility and rebuild the preview image. The spacing style and justification
 * lists are rebuilt whenever an end cell is switched on or off, and some controls are enabled from
 * the chosen spacing style or angle type. Placing and alignment association hand off to
 * MicroStation locate commands.
 */
using Bentley.Interop.MicroStationDGN;

using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Serialization;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PlaceBlockGroup.AECObjects;

namespace PlaceBlockGroup {
    /// <summary>
    /// Interaction logic for PlaceBlockGroupForm.xaml
    /// </summary>
    public partial class PlaceBlockGroupForm: System.Windows.Controls.UserControl, INotifyPropertyChanged {
        /// <summary>
        /// Set true only at the end of a constructor run that loaded a pay item database; the combo
        /// LostFocus handlers do nothing while it is false, so focus events raised during setup, or
        /// a form whose database failed to load, never write settings.
        /// </summary>
        private bool isinitialized = false;

        /// <summary>
        /// Pay item database deserialized from XML by SetActivePID; stays null if no file was found
        /// or chosen, which makes the combo fill methods and OpenPID return without doing anything.
        /// </summary>
        private PayitemDatabase pid;

        /// <summary>
        /// Backing list for the justification cell combo, rebuilt in place by
        /// UpdateJustificationCellItems and exposed through JustificationCellItems.
        /// </summary>
        private ObservableCollection<string> justificationCellItems;

        private ObservableCollection<string> justificationEdgeItems;

        /// <summary>
        /// Blocks offered in the upstream combo; the three block collections are refilled either
        /// from the category of the stored cell or from the blocks returned by the pay item
        /// database dialog.
        /// </summary>
        private ObservableCollection<Block> upstreamBlockCollection;

        private ObservableCollection<Block> centerBlockCollection;

        private ObservableCollection<Block> downstreamBlockCollection;
        private ObservableCollection<string> spacingStyleItems;
        public PlaceBlockGroupForm() {
            try {
                isinitialized = false;
                InitializeComponent();
                // The MicroStation location controls are shown and the Civil 3D ones collapsed.
                ExpanderLocationORD.Visibility = Visibility.Visible;
                ExpanderLocationC3D.Visibility = Visibility.Collapsed;
                // The stored alignment choice is cleared each time the form is built, so an
                // alignment picked in an earlier session is not carried into this one.
                Properties.Settings.Default.userSelectedAlignment = string.Empty;

                PayItemItemTypes pit = new PayItemItemTypes();
                pit.Create();
                // The control is its own binding source, so bindings resolve against the public
                // collection properties below.
                DataContext = this;

                justificationCellItems = new ObservableCollection<string>();
                spacingStyleItems = new ObservableCollection<string>();

                upstreamBlockCollection = new ObservableCollection<Block>();
                centerBlockCollection = new ObservableCollection<Block>();
                downstreamBlockCollection = new ObservableCollection<Block>();

                //Build PID data
                InitializePayItemDatabase();
                // The pay item database is loaded first; an exception thrown by either loader
                // skips everything after it and lands in the catch, leaving isinitialized false.
                InitializeAECMergeDatabase();
                // Without a pay item database no combo is filled and isinitialized stays false, so
                // the form stays inert.
                if (pid != null) {
                    // The category tree must be flattened before the Fill methods run, because
                    // they search masterListOfCategories for the stored cells.
                    GetCategories(pid.Categories);
                    FillUpstreamCellCombo();
                    FillCenterCellCombo();
                    FillDownstreamCellCombo();
                    UpdateSpacingStyle();
                    UpdateJustificationCellItems();
                    UpdateBufferDistancesIsEnabled();

                    // The center preview is always built; an end preview is built only when its
                    // cell is enabled, otherwise its image and combo selection are cleared (index
                    // -1 means no selection).
                    PopulateActiveCenterCellImage();
                    if (Properties.Settings.Default.userEnableUpstreamCell) {
                        PopulateActiveUpStreamCellImage();
                    } else {
                        UpstreamImage.Source = null;
                        DropDownUpstreamCell.SelectedIndex = -1;
                    }
                    if (Properties.Settings.Default.userEnableDownstreamCell) {
                        PopulateActiveDownStreamCellImage();
                    } else {
                        DownstreamImage.Source = null;
                        DropDownDownstreamCell.SelectedIndex = -1;
                    }
                    isinitialized = true;
                }
            } catch (Exception ex) {
                Program.LogEx(ex);
            }
        }

        /// <summary>
        /// Rebuilds the upstream preview from the stored library, cell and field text, then
        /// resolves the stored cell to its pay item so PayItemUtility matches the preview.
        /// </summary>
        private void PopulateActiveUpStreamCellImage() {
            BitmapImage bmpImage = PreviewCell(
                Properties.Settings.Default.userUpstreamLibrary,
                Properties.Settings.Default.userUpstreamCell,
                Properties.Settings.Default.userUpstreamField);
            // The preview is built before this check, so the work is done even when the image
            // control does not exist yet.
            if (UpstreamImage == null) {
                return;
            }
            // Clearing first means a failed preview leaves the image blank rather than showing the
            // previous cell.
            UpstreamImage.Source = null;
            if (bmpImage != null) {
                UpstreamImage.Source = bmpImage;
            }
            Category cat = FindCategoryFromBlockMemberDisplay(
                Properties.Settings.Default.userUpstreamDisplayMember,
                Properties.Settings.Default.userUpstreamCell);
            // If no category holds a pay item with this cell name and number,
            // PayItemUtility.UpstreamPayItem keeps its previous value.
            if (cat == null) {
                return;
            }
            PayItemUtility.UpstreamPayItem = FindPayItemFromCellNameAndCategory(
                cat,
                Properties.Settings.Default.userUpstreamCell,
                Properties.Settings.Default.userUpstreamDisplayMember);
        }

        /// <summary>
        /// Replaces any existing render transform on the image with a group holding a zero-degree
        /// rotation, so the image renders unrotated.
        /// </summary>
        private void RotateImageForC3D(Image imageControl) {
            RotateTransform rotation = new RotateTransform();
            rotation.Angle = 0;
            TransformGroup tGroup = new TransformGroup();
            tGroup.Children.Add(rotation);
            imageControl.RenderTransform = tGroup;
        }

        /// <summary>
        /// Same steps as the upstream version, using the center settings and
        /// PayItemUtility.CenterPayItem.
        /// </summary>
        private void PopulateActiveCenterCellImage() {
            BitmapImage bmpImage = PreviewCell(
                Properties.Settings.Default.userCenterLibrary,
                Properties.Settings.Default.userCenterCell,
                Properties.Settings.Default.userCenterField);
            if (CenterImage == null) {
                return;
            }
            CenterImage.Source = null;
            if (bmpImage != null) {
                CenterImage.Source = bmpImage;
            }
            Category cat = FindCategoryFromBlockMemberDisplay(
               Properties.Settings.Default.userCenterDisplayMember,
               Properties.Settings.Default.userCenterCell);
            if (cat == null) {
                return;
            }
            PayItemUtility.CenterPayItem = FindPayItemFromCellNameAndCategory(
                cat,
                Properties.Settings.Default.userCenterCell,
                Properties.Settings.Default.userCenterDisplayMember);
        }

        /// <summary>
        /// Same steps as the upstream version, using the downstream settings and
        /// PayItemUtility.DownstreamPayItem.
        /// </summary>
        private void PopulateActiveDownStreamCellImage() {
            BitmapImage bmpImage = PreviewCell(
                Properties.Settings.Default.userDownStreamLibrary,
                Properties.Settings.Default.userDownstreamCell,
                Properties.Settings.Default.userDownstreamField);
            if (DownstreamImage == null) {
                return;
            }
            DownstreamImage.Source = null;
            if (bmpImage != null) {
                DownstreamImage.Source = bmpImage;
            }
            Category cat = FindCategoryFromBlockMemberDisplay(
                Properties.Settings.Default.userDownstreamDisplayMember,
                Properties.Settings.Default.userDownstreamCell);
            if (cat == null) {
                return;
            }
            PayItemUtility.DownstreamPayItem = FindPayItemFromCellNameAndCategory(
                cat,
                Properties.Settings.Default.userDownstreamCell,
                Properties.Settings.Default.userDownstreamDisplayMember);
        }

        #region "  Button Events  "
        private void ButtonLoadPattern_Click(object sender, RoutedEventArgs e) {
            // Pattern.Open returns null when no pattern is obtained, and then nothing in the form
            // or settings changes.
            Pattern pat = Pattern.Open();
            if (pat == null) {
                return;
            }
            if (pat.UpstreamChecked) {
                // Settings are written before FillUpstreamCellCombo runs, because the fill reads
                // the stored cell and display member to find the category whose pay items make up
                // the combo.
                upstreamBlockCollection.Clear();
                Properties.Settings.Default.userEnableUpstreamCell = true;
                Properties.Settings.Default.userUpstreamCell = pat.UpstreamBlock.Name;
                Properties.Settings.Default.userUpstreamOffset = pat.UpstreamOffset;
                Properties.Settings.Default.userUpstreamSpacing = pat.UpstreamSpacing;
                Properties.Settings.Default.userUpstreamCellPlacement = pat.UpstreamPlacement;
                Properties.Settings.Default.userUpstreamDisplayMember = pat.UpstreamBlock.BlockDisplayMember;
                Properties.Settings.Default.userUpstreamLibrary = pat.UpstreamBlock.LibraryFilePath;
                FillUpstreamCellCombo();
                PopulateActiveUpStreamCellImage();
            } else {
                Properties.Settings.Default.userEnableUpstreamCell = false;
                UpstreamImage.Source = null;
            }
            // The center part is applied whenever the pattern has a center block; the field text
            // used for the preview is not part of the pattern and keeps its current value.
            if (pat.CenterBlock != null) {
                centerBlockCollection.Clear();
                Block pattern = pat.CenterBlock;
                Properties.Settings.Default.userCenterCell = pattern.Name;
                Properties.Settings.Default.userCenterDisplayMember = pat.CenterBlock.BlockDisplayMember;
                Properties.Settings.Default.userCenterOffset = pat.CenterOffset;
                Properties.Settings.Default.userCenterLibrary = pattern.LibraryFilePath;
                FillCenterCellCombo();
                PopulateActiveCenterCellImage();
            } else {
                CenterImage.Source = null;
            }
            if (pat.DownstreamChecked) {
                downstreamBlockCollection.Clear();
                Properties.Settings.Default.userEnableDownstreamCell = true;
                Properties.Settings.Default.userDownstreamCell = pat.DownstreamBlock.Name;
                Properties.Settings.Default.userDownstreamOffset = pat.DownstreamOffset;
                Properties.Settings.Default.userDownstreamSpacing = pat.DownstreamSpacing;
                Properties.Settings.Default.userDownstreamCellPlacement = pat.DownstreamPlacement;
                Properties.Settings.Default.userDownstreamDisplayMember = pat.DownstreamBlock.BlockDisplayMember;
                Properties.Settings.Default.userDownStreamLibrary = pat.DownstreamBlock.LibraryFilePath;
                FillDownstreamCellCombo();
                PopulateActiveDownStreamCellImage();
            } else {
                Properties.Settings.Default.userEnableDownstreamCell = false;
                DownstreamImage.Source = null;
            }
            // One Save persists every setting changed above at once.
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Fills the upstream part of a pattern from the form. UpstreamChecked is reset first so
        /// that each early return saves the part as disabled.
        /// </summary>
        private void SaveUpstreamPattern(ref Pattern pat) {
            pat.UpstreamChecked = false;
            if (!Properties.Settings.Default.userEnableUpstreamCell) {
                return;
            } else if (DropDownUpstreamCell.Items.Count == 0) {
                return;
            }
            Block block = (Block)DropDownUpstreamCell.SelectedItem;
            if (block == null) {
                return;
            } else if (string.IsNullOrWhiteSpace(block.Name)) {
                return;
            }
            pat.UpstreamChecked = true;
            pat.UpstreamBlock = block;
            // Placement comes from the combo text, while offset and spacing come from the settings
            // the form's inputs write to.
            pat.UpstreamPlacement = DropDownUpstreamCellPlacement.Text;
            pat.UpstreamOffset = Properties.Settings.Default.userUpstreamOffset;
            pat.UpstreamSpacing = Properties.Settings.Default.userUpstreamSpacing;
        }

        /// <summary>
        /// Fills the center part of a pattern; returns false when the combo is empty, nothing is
        /// selected or the selected block has a blank name.
        /// </summary>
        private bool SaveCenterPattern(ref Pattern pat) {
            if (DropDownCenterCell.Items.Count == 0) {
                return false;
            }
            Block block = (Block)DropDownCenterCell.SelectedItem;
            if (block == null) {
                return false;
            } else if (string.IsNullOrWhiteSpace(block.Name)) {
                return false;
            }
            pat.CenterBlock = block;
            pat.CenterOffset = Properties.Settings.Default.userCenterOffset;

            return true;
        }

        /// <summary>
        /// Mirror of SaveUpstreamPattern for the downstream part, resetting DownstreamChecked
        /// before any check.
        /// </summary>
        private void SaveDownstreamPattern(ref Pattern pat) {
            pat.DownstreamChecked = false;
            if (!Properties.Settings.Default.userEnableDownstreamCell) {
                return;
            } else if (DropDownDownstreamCell.Items.Count == 0) {
                return;
            }
            Block block = (Block)DropDownDownstreamCell.SelectedItem;
            if (block == null) {
                return;
            } else if (string.IsNullOrWhiteSpace(block.Name)) {
                return;
            }
            pat.DownstreamChecked = true;
            pat.DownstreamBlock = block;
            pat.DownstreamPlacement = DropDownDownstreamCellPlacement.Text;
            pat.DownstreamOffset = Properties.Settings.Default.userDownstreamOffset;
            pat.DownstreamSpacing = Properties.Settings.Default.userDownstreamSpacing;
        }

        private void ButtonSavePattern_Click(object sender, RoutedEventArgs e) {
            Pattern pat = new Pattern();
            // A pattern is saved only when it has a center block; the end parts are optional and
            // saved as disabled when not usable.
            if (!SaveCenterPattern(ref pat)) {
                return;
            }
            SaveUpstreamPattern(ref pat);
            SaveDownstreamPattern(ref pat);
            pat.Save();
        }

        private void ButtonInfo_Click(object sender, RoutedEventArgs e) {
            InformationWindow info = new InformationWindow();
            info.ShowDialog();
        }

        #endregion

        #region "  CheckBox Events  "
        private void CheckBoxEnableUpstreamCell_Click(object sender, RoutedEventArgs e) {
            // The two-way IsChecked binding has already stored the new state when Click fires, so
            // the setting matches the box. The lists are rebuilt either way, because an enabled end
            // cell narrows the spacing styles and adds a justification entry.
            UpdateSpacingStyle();
            UpdateJustificationCellItems();
            if (!Properties.Settings.Default.userEnableUpstreamCell) {
                UpstreamImage.Source = null;
            } else {
                PopulateActiveUpStreamCellImage();
            }
        }

        private void CheckBoxEnableDownstreamCell_Click(object sender, RoutedEventArgs e) {
            // Same steps as the upstream checkbox handler, for the downstream cell.
            UpdateSpacingStyle();
            UpdateJustificationCellItems();
            if (!Properties.Settings.Default.userEnableDownstreamCell) {
                DownstreamImage.Source = null;
            } else {
                PopulateActiveDownStreamCellImage();
            }
        }
        #endregion

        #region "  DropDown Events  "

        /// <summary>
        /// Rebuilds the edge justification list: three entries with Origin as the default (index 1)
        /// when either end cell is checked, otherwise Origin alone at index 0.
        /// </summary>
        private void UpdateJustificationEdgeItems() {
            string currentItem = string.Empty;
            if (!string.IsNullOrEmpty(Properties.Settings.Default.userJustificationEdge)) {
                currentItem = Properties.Settings.Default.userJustificationEdge;
            }
            int index = 0;
            justificationEdgeItems.Clear();
            // Casting IsChecked to bool throws if a checkbox is ever left in the indeterminate
            // (null) state, so these checkboxes must stay two-state.
            if ((bool)CheckBoxEnableUpstreamCell.IsChecked || (bool)CheckBoxEnableDownstreamCell.IsChecked) {
                justificationEdgeItems.Add("Upstream Edge");
                justificationEdgeItems.Add("Origin");
                justificationEdgeItems.Add("Downstream  Edge");
                index = 1;
            } else {
                justificationEdgeItems.Add("Origin");
            }
            // The stored choice is restored when it is still an item of the combo; otherwise the
            // default index is selected.
            if (JustificationEdgeC3D.Items.Contains(currentItem)) {
                JustificationEdgeC3D.Text = currentItem;
            } else {
                JustificationEdgeC3D.SelectedIndex = index;
            }
        }
        /// <summary>
        /// Builds the justification list from the enabled cells in upstream, center, downstream
        /// order, and picks a default that always lands on the center entry.
        /// </summary>
        private void UpdateJustificationCellItems() {
            string currentItem = string.Empty;
            if (!string.IsNullOrEmpty(Properties.Settings.Default.userJustificationCell)) {
                currentItem = Properties.Settings.Default.userJustificationCell;
            }
            int index = 0;
            justificationCellItems.Clear();

            const string cell = "Cell";
            if ((bool)CheckBoxEnableUpstreamCell.IsChecked) {
                justificationCellItems.Add("Upstream " + cell);
                // With the upstream entry first, the center entry moves to index 1. For example,
                // both ends enabled gives [Upstream Cell, Center Cell, Downstream Cell] and index
                // 1; only downstream gives [Center Cell, Downstream Cell] and index 0.
                index = 1;
            }
            justificationCellItems.Add("Center " + cell);
            if ((bool)CheckBoxEnableDownstreamCell.IsChecked) {
                justificationCellItems.Add("Downstream " + cell);
            }

            // A stored choice that names a cell no longer enabled is not among the items, so the
            // center default is selected instead.
            if (JustificationCell.Items.Contains(currentItem)) {
                JustificationCell.Text = currentItem;
            } else {
                JustificationCell.SelectedIndex = index;
            }
        }
        /// <summary>
        /// Offers only Increment and Once when either end cell is enabled, and all six styles
        /// otherwise, keeping the stored style when it is still offered.
        /// </summary>
        private void UpdateSpacingStyle() {
            string currentItem = string.Empty;
            if (!string.IsNullOrEmpty(Properties.Settings.Default.userSpacingStyle)) {
                currentItem = Properties.Settings.Default.userSpacingStyle;
            }
            spacingStyleItems.Clear();
            if ((bool)CheckBoxEnableUpstreamCell.IsChecked || (bool)CheckBoxEnableDownstreamCell.IsChecked) {
                // Both lists start with Increment and Once, so the SpacingStyleName indexes 0 and
                // 1 mean the same style in either list.
                spacingStyleItems.Add("Increment");
                spacingStyleItems.Add("Once");
            } else {
                spacingStyleItems.Add("Increment");
                spacingStyleItems.Add("Once");
                spacingStyleItems.Add("Even");
                spacingStyleItems.Add("Max Spacing");
                spacingStyleItems.Add("End Points");
                spacingStyleItems.Add("Each Vertex");
            }
            if (spacingStyleItems.Contains(currentItem)) {
                SpacingStyleORD.Text = currentItem;
            } else {
                // Falls back to index 0, which is Increment in both lists; a stored style such as
                // Even is dropped this way when an end cell is switched on.
                SpacingStyleORD.SelectedIndex = (int)SpacingStyleName.INCREMENT;
            }
        }

        #endregion

        #region "  Properties  "
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the caller's name when no argument is given; the setters below
        /// pass their names explicitly.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName]String propertyName = "") {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Setting a whole new collection raises PropertyChanged so bindings pick it up; the fill
        /// methods instead change the existing collection in place and rely on its own change
        /// notifications.
        /// </summary>
        public ObservableCollection<string> JustificationCellItems {
            get {
                return justificationCellItems;
            }
            set {
                justificationCellItems = value;
                NotifyPropertyChanged("JustificationCellItems");
            }
        }
        public ObservableCollection<string> JustificationEdgeItems {
            get {
                return justificationEdgeItems;
            }
            set {
                justificationEdgeItems = value;
                NotifyPropertyChanged("JustificationEdgeItems");
            }
        }
        public ObservableCollection<Block> UpStreamBlockCollection {
            get {
                return upstreamBlockCollection;
            }
            set {
                upstreamBlockCollection = value;
                NotifyPropertyChanged("UpStreamBlockCollection");
            }
        }
        public ObservableCollection<Block> CenterBlockCollection {
            get {
                return centerBlockCollection;
            }
            set {
                centerBlockCollection = value;
                NotifyPropertyChanged("CenterBlockCollection");
            }
        }
        public ObservableCollection<Block> DownStreamBlockCollection {
            get {
                return downstreamBlockCollection;
            }
            set {
                downstreamBlockCollection = value;
                NotifyPropertyChanged("DownStreamBlockCollection");
            }
        }
        public ObservableCollection<string> SpacingStyleItems {
            get {
                return spacingStyleItems;
            }
            set {
                spacingStyleItems = value;
                NotifyPropertyChanged("SpacingStyleItems");
            }
        }
        #endregion

        #region  "  Functions  "

        /// <summary>
        /// Locates the AEC merge database in order: the stored path, then a fixed relative path
        /// under the organization folder read from a machine-wide registry key, then a file dialog.
        /// </summary>
        private void InitializeAECMergeDatabase() {
            string filepath = Properties.Settings.Default.userAECMergeDatabaseLocation;
            if (File.Exists(filepath)) {
                SetActiveAECMergeDb(filepath);
                return;
            }
            // A stored path that no longer exists is cleared and saved before the search
            // continues, so it is not retried on the next run.
            Properties.Settings.Default.userAECMergeDatabaseLocation = string.Empty;
            Properties.Settings.Default.Save();
            Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\PELTELIN\PELTELIN_CONNECT");
            // When the registry key or its organization value is missing, the method returns
            // without offering the file dialog, and Program.aecdb is not set here.
            if (regKey == null) {
                return;
            }
            string orgDatabase = regKey.GetValue("PELTELIN_ORGANIZATION") as string;
            regKey.Dispose();
            if (string.IsNullOrEmpty(orgDatabase)) {
                return;
            }
            filepath = Path.Combine(orgDatabase, "PELTELIN\\Asset Manager\\AECMERGE.XML");
            if (File.Exists(filepath)) {
                Properties.Settings.Default.userAECMergeDatabaseLocation = filepath;
                Properties.Settings.Default.Save();
                SetActiveAECMergeDb(filepath);
                return;
            }
            // Reached only when the registry-based file is missing; a cancelled dialog returns an
            // empty string, which File.Exists rejects.
            if (!File.Exists(filepath)) {
                filepath = BrowseForDbPath();
                if (!File.Exists(filepath)) {
                    return;
                }
            }
            // The chosen path is stored only after deserialization succeeds; a file that fails to
            // parse throws before the path is saved.
            SetActiveAECMergeDb(filepath);
            Properties.Settings.Default.userAECMergeDatabaseLocation = filepath;
            Properties.Settings.Default.Save();
        }
        /// <summary>
        /// Locates the pay item database with the same three-step search as the AEC merge database,
        /// ending with pid set or left null.
        /// </summary>
        private void InitializePayItemDatabase() {
            string paydbLocation = Properties.Settings.Default.userPayItemDatabaseLocation;
            if (File.Exists(paydbLocation)) {
                SetActivePID(paydbLocation);
                return;
            }
            Properties.Settings.Default.userPayItemDatabaseLocation = string.Empty;
            Properties.Settings.Default.Save();
            Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\PELTELIN\PELTELIN_CONNECT");
            if (regKey == null) {
                return;
            }
            string orgDatabase = regKey.GetValue("PELTELIN_ORGANIZATION") as string;
            regKey.Dispose();
            if (string.IsNullOrEmpty(orgDatabase)) {
                return;
            }
            paydbLocation = Path.Combine(orgDatabase, "PELTELIN\\StandardsData\\payitemdb.xml");
            if (File.Exists(paydbLocation)) {
                Properties.Settings.Default.userPayItemDatabaseLocation = paydbLocation;
                Properties.Settings.Default.Save();
                SetActivePID(paydbLocation);
                return;
            }
            if (!File.Exists(paydbLocation)) {
                paydbLocation = BrowseForDbPath();
                if (!File.Exists(paydbLocation)) {
                    return;
                }
            }
            SetActivePID(paydbLocation);
            Properties.Settings.Default.userPayItemDatabaseLocation = paydbLocation;
            Properties.Settings.Default.Save();
        }
        /// <summary>
        /// Reads the whole XML file into a new PayitemDatabase and replaces pid; the using block
        /// closes the file even when deserialization throws.
        /// </summary>
        private void SetActivePID(string fullPath) {
            using (TextReader reader = new StreamReader(fullPath)) {
                XmlSerializer deserializer = new XmlSerializer(typeof(PayitemDatabase));
                pid = (PayitemDatabase)deserializer.Deserialize(reader);
            }
        }
        /// <summary>
        /// Deserializes the AEC merge file into the program-wide Program.aecdb rather than a field
        /// of this form.
        /// </summary>
        private void SetActiveAECMergeDb(string fullPath) {
            using (TextReader reader = new StreamReader(fullPath)) {
                XmlSerializer deserializer = new XmlSerializer(typeof(AECMergeDatabase));
                Program.aecdb = (AECMergeDatabase)deserializer.Deserialize(reader);
            }
        }
        /// <summary>
        /// Shows a single-file dialog filtered to XML (with an all-files option) and returns the
        /// chosen path, or an empty string when the dialog is not confirmed.
        /// </summary>
        private string BrowseForDbPath() {
            System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
            ofd.Filter = "Xml file (*.xml)|*.xml|All files (*.*)|*.*";
            ofd.Multiselect = false;
            ofd.Title = "Payitem Database";
            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                return ofd.FileName;
            } else {
                return string.Empty;
            }
        }
        /// <summary>
        /// Builds the Cell Library path from tags of the PID.xml file
        /// </summary>
        /// <param name="pi">In PayItemS class</param>
        private string GetCellLibraryPath(PayItem pi) {
            // A pay item with no block library gets an empty path.
            if (string.IsNullOrWhiteSpace(pi.attributes.BlockLibrary) || string.IsNullOrEmpty(pi.attributes.BlockLibrary)) {
                return string.Empty;
            }
            string fdotcivil3dinstallDir = new ApplicationFolders() { AssemblyLocation = GetType().Assembly.Location }.AppExecutable;
            // Goes two directory levels up from the path AppExecutable returns and uses that as
            // the root that holds the Cell folder.
            string fdotrootDir = Directory.GetParent(Directory.GetParent(fdotcivil3dinstallDir).FullName).FullName;
            // The drawing extension is swapped for a cell library one, so a BlockLibrary of
            // "signs.dwg" gives root\Cell\signs.cel; Replace is case-sensitive and changes every
            // occurrence.
            string library = pi.attributes.BlockLibrary.Replace(".dwg", ".cel");
            return Path.Combine(fdotrootDir, "Cell\\" + library);
        }
        /// <summary>
        /// Every category of the pay item database in depth-first order, parents before children;
        /// only appended to, so the single call from the constructor fills it once.
        /// </summary>
        List<Category> masterListOfCategories = new List<Category>();
        /// <summary>
        /// Recursively adds each category and then its subcategories, so nested categories can be
        /// searched with one flat loop.
        /// </summary>
        private void GetCategories(List<Category> cats) {
            foreach (var cat in cats) {
                masterListOfCategories.Add(cat);
                GetCategories(cat.Categories);
            }
        }
        /// <summary>
        /// True when the pay item's Id equals the given number exactly, using case-sensitive
        /// ordinal comparison; a blank Id never matches, not even a blank number.
        /// </summary>
        private bool PIMatchSelectedCombo(PayItem pi, string pinumber) {
            if (string.IsNullOrWhiteSpace(pi.attributes.Id) || string.IsNullOrEmpty(pi.attributes.Id)) {
                return false;
            }
            if (pi.attributes.Id.Equals(pinumber)) {
                return true;
            }
            return false;
        }
        /// <summary>
        /// True when the pay item's block name equals the cell name exactly; pay items without a
        /// block never match.
        /// </summary>
        private bool PIEqualsCellName(PayItem pi, string cellname) {
            if (string.IsNullOrWhiteSpace(pi.attributes.Block) || string.IsNullOrEmpty(pi.attributes.Block)) {
                return false;
            }
            if (pi.attributes.Block.Equals(cellname)) {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns the first pay item in the category whose block name and Id both match, or null;
        /// the Id is taken from the parenthesized part of the display member.
        /// </summary>
        private PayItem FindPayItemFromCellNameAndCategory(Category cat, string cellName, string memberdisplay) {
            if (cat == null) {
                return null;
            }
            string payItemNumber = PiNumberFromMemberDisplay(memberdisplay);
            foreach (PayItem pi in cat.PayItems) {
                if (PIEqualsCellName(pi, cellName) && PIMatchSelectedCombo(pi, payItemNumber)) {
                    return pi;
                }
            }
            return null;
        }
        private string PiNumberFromMemberDisplay(string description) {
            // RightToLeft makes the match the last parenthesized group, so "Post (A) (123)" gives
            // "123". Without parentheses the group value is an empty string, which no pay item Id
            // matches.
            Regex r = new Regex(@"\((.*?)\)", RegexOptions.RightToLeft);
            return r.Match(description).Groups[1].Value;
        }
        /// <summary>
        /// Scans the flattened categories in order and returns the first one that directly holds a
        /// pay item with this cell name and number, so a duplicate in a later category is never
        /// found.
        /// </summary>
        private Category FindCategoryFromBlockMemberDisplay(string memberdisplay, string cellname) {
            string selectedPI = PiNumberFromMemberDisplay(memberdisplay);
            foreach (var cat in masterListOfCategories) {
                foreach (var pi in cat.PayItems) {
                    if (PIEqualsCellName(pi, cellname) && PIMatchSelectedCombo(pi, selectedPI)) {
                        return cat;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Rebuilds the upstream combo with every pay item in the category of the stored upstream
        /// cell, so the user can switch to another cell of that category. If the category is not
        /// found the collection stays empty.
        /// </summary>
        private void FillUpstreamCellCombo() {
            if (pid == null) {
                return;
            } else if (masterListOfCategories == null) {
                return;
            }
            upstreamBlockCollection.Clear();

            Category cat = FindCategoryFromBlockMemberDisplay(
                Properties.Settings.Default.userUpstreamDisplayMember,
                Properties.Settings.Default.userUpstreamCell);
            if (cat == null) {
                return;
            }
            // The stored cell is resolved to its pay item again here so PayItemUtility matches the
            // combo contents after the fill.
            PayItemUtility.UpstreamPayItem = FindPayItemFromCellNameAndCategory(
                cat,
                Properties.Settings.Default.userUpstreamCell,
                Properties.Settings.Default.userUpstreamDisplayMember);
            foreach (var pi in cat.PayItems) {
                upstreamBlockCollection.Add(BuildPIBlock(pi));
            }
        }
        /// <summary>
        /// Same steps as FillUpstreamCellCombo for the center cell.
        /// </summary>
        private void FillCenterCellCombo() {
            if (pid == null) {
                return;
            } else if (masterListOfCategories == null) {
                return;
            }
            centerBlockCollection.Clear();

            Category cat = FindCategoryFromBlockMemberDisplay(
                Properties.Settings.Default.userCenterDisplayMember,
                Properties.Settings.Default.userCenterCell);
            if (cat == null) {
                return;
            }
            PayItemUtility.CenterPayItem = FindPayItemFromCellNameAndCategory(
                cat,
                Properties.Settings.Default.userCenterCell,
                Properties.Settings.Default.userCenterDisplayMember);
            foreach (var pi in cat.PayItems) {
                centerBlockCollection.Add(BuildPIBlock(pi));
            }
        }
        /// <summary>
        /// Same steps as FillUpstreamCellCombo for the downstream cell.
        /// </summary>
        private void FillDownstreamCellCombo() {
            if (pid == null) {
                return;
            } else if (masterListOfCategories == null) {
                return;
            }
            downstreamBlockCollection.Clear();

            Category cat = FindCategoryFromBlockMemberDisplay(
                Properties.Settings.Default.userDownstreamDisplayMember,
                Properties.Settings.Default.userDownstreamCell);
            if (cat == null) {
                return;
            }
            PayItemUtility.DownstreamPayItem = FindPayItemFromCellNameAndCategory(
                cat,
                Properties.Settings.Default.userDownstreamCell,
                Properties.Settings.Default.userDownstreamDisplayMember);
            foreach (var pi in cat.PayItems) {
                downstreamBlockCollection.Add(BuildPIBlock(pi));
            }
        }
        /// <summary>
        /// Wraps a pay item as a combo Block: the block name becomes the cell name, the library
        /// path is derived by GetCellLibraryPath and the layer becomes the level.
        /// </summary>
        private Block BuildPIBlock(PayItem pi) {
            return new Block() {
                payitem = pi,
                Name = pi.attributes.Block,
                LibraryFilePath = GetCellLibraryPath(pi),
                Description = pi.attributes.Description,
                Id = pi.attributes.Id,
                Level = pi.attributes.Layer
            };
        }
        /// <summary>
        /// Builds a new preview for each call; callers treat a null result as no preview available.
        /// </summary>
        private BitmapImage PreviewCell(string library, string cell, string field) {
            return new BuildPreviews(library, cell, field).BuildPreview();
        }

        /// <summary>
        /// Fills the upstream combo with the blocks shown in the pay item database dialog and
        /// stores the block the user picked there.
        /// </summary>
        private void BrowseUpstreamCell_Click(object sender, RoutedEventArgs e) {
            upstreamBlockCollection.Clear();
            PlaceBlockGroupPayItemDatabaseWindow pidgw = OpenPID();
            if (pidgw == null) {
                return;   //user cancelled.
            }
            foreach (Block block in pidgw.BlockCollection) {
                upstreamBlockCollection.Add(block);
            }
            Properties.Settings.Default.userUpstreamCell = pidgw.SelectedBlock.Name;
            Properties.Settings.Default.userUpstreamDisplayMember = pidgw.SelectedBlock.BlockDisplayMember;
            Properties.Settings.Default.userUpstreamLibrary = pidgw.SelectedBlock.LibraryFilePath;
            Category upcat = FindCategoryFromBlockMemberDisplay(
                Properties.Settings.Default.userUpstreamDisplayMember,
                Properties.Settings.Default.userUpstreamCell);
            // Save comes after the pay item lookup, so an unresolved category returns before the
            // new upstream settings are persisted or the preview changes.
            if (upcat == null) {
                return;
            }
            PayItemUtility.UpstreamPayItem = FindPayItemFromCellNameAndCategory(
                upcat,
                Properties.Settings.Default.userUpstreamCell,
                Properties.Settings.Default.userUpstreamDisplayMember);
            Properties.Settings.Default.Save();

            // The preview uses the picked block's library and name directly and only the field
            // text from settings.
            BitmapImage bmpImage = PreviewCell(
                pidgw.SelectedBlock.LibraryFilePath, 
                pidgw.SelectedBlock.Name, 
                Properties.Settings.Default.userUpstreamField);
            if (bmpImage != null) {
                UpstreamImage.Source = bmpImage;
            }
        }
        /// <summary>
        /// Center counterpart of the upstream browse handler; here the settings are saved before
        /// the category lookup, so they persist even when no category is found.
        /// </summary>
        private void BrowseCenterCell_Click(object sender, RoutedEventArgs e) {
            centerBlockCollection.Clear();
            PlaceBlockGroupPayItemDatabaseWindow pidgw = OpenPID();
            if (pidgw == null) {
                return;   //user cancelled.
            }
            foreach (Block block in pidgw.BlockCollection) {
                centerBlockCollection.Add(block);
            }
            Properties.Settings.Default.userCenterCell = pidgw.SelectedBlock.Name;
            Properties.Settings.Default.userCenterDisplayMember = pidgw.SelectedBlock.BlockDisplayMember;
            Properties.Settings.Default.userCenterLibrary = pidgw.SelectedBlock.LibraryFilePath;
            Properties.Settings.Default.Save();
            Category centercat = FindCategoryFromBlockMemberDisplay(
                Properties.Settings.Default.userCenterDisplayMember,
                Properties.Settings.Default.userCenterCell);
            if (centercat == null) {
                return;
            }
            PayItemUtility.CenterPayItem = FindPayItemFromCellNameAndCategory(
                centercat,
                Properties.Settings.Default.userCenterCell,
                Properties.Settings.Default.userCenterDisplayMember);

            if (CenterImage == null) {
                return;
            }
            CenterImage.Source = null;
            BitmapImage bmpImage = PreviewCell(
                pidgw.SelectedBlock.LibraryFilePath, 
                pidgw.SelectedBlock.Name,
                Properties.Settings.Default.userCenterField);
            if (bmpImage != null) {
                CenterImage.Source = bmpImage;
            }
        }
        /// <summary>
        /// Downstream counterpart of the upstream browse handler, saving only after the category
        /// resolves.
        /// </summary>
        private void BrowseDownstreamCell_Click(object sender, RoutedEventArgs e) {
            downstreamBlockCollection.Clear();
            PlaceBlockGroupPayItemDatabaseWindow pidgw = OpenPID();
            if (pidgw == null) {
                return;   //user cancelled.
            }
            foreach (Block block in pidgw.BlockCollection) {
                downstreamBlockCollection.Add(block);
            }
            Properties.Settings.Default.userDownstreamCell = pidgw.SelectedBlock.Name;
            Properties.Settings.Default.userDownstreamDisplayMember = pidgw.SelectedBlock.BlockDisplayMember;
            Properties.Settings.Default.userDownStreamLibrary = pidgw.SelectedBlock.LibraryFilePath;
            Category dncat = FindCategoryFromBlockMemberDisplay(
                Properties.Settings.Default.userDownstreamDisplayMember,
                Properties.Settings.Default.userDownstreamCell);
            if (dncat == null) {
                return;
            }
            PayItemUtility.DownstreamPayItem = FindPayItemFromCellNameAndCategory(
                dncat,
                Properties.Settings.Default.userDownstreamCell,
                Properties.Settings.Default.userDownstreamDisplayMember);
            Properties.Settings.Default.Save();
            if (DownstreamImage == null) {
                return;
            }
            DownstreamImage.Source = null;
            BitmapImage bmpImage = PreviewCell(
                pidgw.SelectedBlock.LibraryFilePath, 
                pidgw.SelectedBlock.Name,
                Properties.Settings.Default.userDownstreamField);
            if (bmpImage != null) {
                DownstreamImage.Source = bmpImage;
            }
        }
        /// <summary>
        /// Returns the dialog only when a database is loaded and the dialog closed with a true
        /// result; DialogResult is a nullable bool, so a closed window with no result counts as a
        /// cancel.
        /// </summary>
        private PlaceBlockGroupPayItemDatabaseWindow OpenPID() {
            if (pid == null) {
                return null;
            }
            PlaceBlockGroupPayItemDatabaseWindow pidgw = new PlaceBlockGroupPayItemDatabaseWindow();
            pidgw.ShowDialog();
            if (pidgw.DialogResult == true) {
                return pidgw;   //user did not click Cancel
            } else {
                return null;
            }
        }
        private void ButtonPlacePattern_Click(object sender, RoutedEventArgs e) {
            // Starts an interactive MicroStation locate command with PlaceCellsAtCursor as its
            // handler and returns at once; the placing happens in that handler.
            Program.microstation.CommandState.StartLocate(new PlaceCellsAtCursor());
        }
        /// <summary>
        /// Positions in the full six-item spacing list; comparisons with SelectedIndex rely on the
        /// list order in UpdateSpacingStyle.
        /// </summary>
        private enum SpacingStyleName : int {
            INCREMENT = 0, ONCE = 1, EVEN = 2, MAXSPACING = 3, ENDPOINTS = 4, VERTICES = 5
        }
        #endregion

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            // Blocks typed input holding any character other than a digit, a period or a minus
            // sign; "5" and "-" pass, "a" or "," is rejected. This does not check the order of
            // characters, so "1-.2" can still be typed.
            e.Handled = new Regex("[^0-9.-]+").IsMatch(e.Text);
        }

        #region  " Update Cell Library "

        /// <summary>
        /// Commits the center combo choice when focus leaves it: stores the block, resolves its pay
        /// item, saves settings and refreshes the preview. Exceptions are logged rather than thrown
        /// back to WPF.
        /// </summary>
        private void DropDownCenterCell_LostFocus(object sender, RoutedEventArgs e) {
            if (!isinitialized) {
                return;
            }
            try {
                ComboBox combobox = (ComboBox)sender;
                // Nothing is stored for an empty combo, blank text, or text that does not
                // correspond to a selected block.
                if (combobox.Items.Count == 0) {
                    return;
                } else if (string.IsNullOrWhiteSpace(combobox.Text)) {
                    return;
                }
                Block selectedBlock = (Block)combobox.SelectedItem;
                if (selectedBlock == null) {
                    return;
                }
                Properties.Settings.Default.userCenterCell = selectedBlock.Name;
                Properties.Settings.Default.userCenterDisplayMember = selectedBlock.BlockDisplayMember;
                Properties.Settings.Default.userCenterLibrary = selectedBlock.LibraryFilePath;
                Category cat = FindCategoryFromBlockMemberDisplay(
                    Properties.Settings.Default.userCenterDisplayMember,
                    Properties.Settings.Default.userCenterCell);
                // When no category holds the block, the earlier in-memory setting changes stay but
                // are not saved here.
                if (cat == null) {
                    return;
                }
                PayItemUtility.CenterPayItem = FindPayItemFromCellNameAndCategory(
                    cat,
                    Properties.Settings.Default.userCenterCell,
                    Properties.Settings.Default.userCenterDisplayMember);
                Properties.Settings.Default.Save();
                PopulateActiveCenterCellImage();
            } catch(Exception ex) {
                Program.LogEx(ex);
            }
        }

        /// <summary>
        /// Upstream counterpart of the center LostFocus handler.
        /// </summary>
        private void DropDownUpstreamCell_LostFocus(object sender, RoutedEventArgs e) {
            if (!isinitialized) {
                return;
            }
            try { 
                ComboBox combobox = (ComboBox)sender;
                if (combobox.Items.Count == 0) {
                    return;
                } else if (string.IsNullOrWhiteSpace(combobox.Text)) {
                    return;
                }
                Block selectedBlock = (Block)combobox.SelectedItem;
                if (selectedBlock == null) {
                    return;
                }
                Properties.Settings.Default.userUpstreamCell = selectedBlock.Name;
                Properties.Settings.Default.userUpstreamDisplayMember = selectedBlock.BlockDisplayMember;
                Properties.Settings.Default.userUpstreamLibrary = selectedBlock.LibraryFilePath;
                Category cat = FindCategoryFromBlockMemberDisplay(
                    Properties.Settings.Default.userUpstreamDisplayMember,
                    Properties.Settings.Default.userUpstreamCell);
                if (cat == null) {
                    return;
                }
                PayItemUtility.UpstreamPayItem = FindPayItemFromCellNameAndCategory(
                    cat,
                    Properties.Settings.Default.userUpstreamCell,
                    Properties.Settings.Default.userUpstreamDisplayMember);
                Properties.Settings.Default.Save();
                PopulateActiveUpStreamCellImage();
            } catch (Exception ex) {
                Program.LogEx(ex);
            }
        }

        /// <summary>
        /// Downstream counterpart of the center LostFocus handler.
        /// </summary>
        private void DropDownDownstreamCell_LostFocus(object sender, RoutedEventArgs e) {
            if (!isinitialized) {
                return;
            }
            try {
                ComboBox combobox = (ComboBox)sender;
                if (combobox.Items.Count == 0) {
                    return;
                } else if (string.IsNullOrWhiteSpace(combobox.Text)) {
                    return;
                }
                Block selectedBlock = (Block)combobox.SelectedItem;
                if (selectedBlock == null) {
                    return;
                }
                Properties.Settings.Default.userDownstreamCell = selectedBlock.Name;
                Properties.Settings.Default.userDownstreamDisplayMember = selectedBlock.BlockDisplayMember;
                Properties.Settings.Default.userDownStreamLibrary = selectedBlock.LibraryFilePath;
                Category cat = FindCategoryFromBlockMemberDisplay(
                    Properties.Settings.Default.userDownstreamDisplayMember,
                    Properties.Settings.Default.userDownstreamCell);
                if (cat == null) {
                    return;
                }
                PayItemUtility.DownstreamPayItem = FindPayItemFromCellNameAndCategory(
                    cat,
                    Properties.Settings.Default.userDownstreamCell,
                    Properties.Settings.Default.userDownstreamDisplayMember);
                Properties.Settings.Default.Save();
                PopulateActiveDownStreamCellImage();
            } catch (Exception ex) {
                Program.LogEx(ex);
            }
        }

        #endregion

        #region "  Spacing style selection changed Events  " 

        /// <summary>
        /// The justification cell is only enabled for the Increment or Once spacing styles;
        /// the spacing box is disabled for Once and End Points.
        /// </summary>
        /// <param name="stylebox"></param>
        private void EnableControlsBySpacingStyle(ComboBox stylebox) {
            // Both controls are reset to a default first, so each call derives their state from
            // the current selection alone.
            JustificationCell.IsEnabled = false;
            if (stylebox.SelectedIndex == (int)SpacingStyleName.INCREMENT || SpacingStyleORD.SelectedIndex == (int)SpacingStyleName.ONCE) {
                JustificationCell.IsEnabled = true;
            }
            // Spacing is enabled by default and disabled for Once and End Points (indexes 1 and
            // 4); with an end cell enabled, the list has only two items, so index 4 cannot occur.
            TextBoxSpacing.IsEnabled = true;
            if (stylebox.SelectedIndex == (int)SpacingStyleName.ONCE 
                || stylebox.SelectedIndex == (int)SpacingStyleName.ENDPOINTS) {
                TextBoxSpacing.IsEnabled = false;
            }
        }

        /// <summary>
        /// Control states are refreshed when the spacing combo loses focus rather than on each
        /// selection change.
        /// </summary>
        private void SpacingStyle_LostFocus(object sender, RoutedEventArgs e) {
            EnableControlsBySpacingStyle(SpacingStyleORD);
            UpdateBufferDistancesIsEnabled();
        }

        /// <summary>
        /// The begin and end buffer distances are disabled for the Once, End Points and Each Vertex
        /// styles, as reported by SpacingStyle, and enabled for the others.
        /// </summary>
        private void UpdateBufferDistancesIsEnabled() {
            BeginBufferDistance.IsEnabled = true;
            EndBufferDistance.IsEnabled = true;
            if (SpacingStyle.IsOnce 
                || SpacingStyle.IsEndPoints 
                || SpacingStyle.IsVertex) {
                BeginBufferDistance.IsEnabled = false;
                EndBufferDistance.IsEnabled = false;
            }
        }

        #endregion

        #region "  Preview Cells  "
        /// <summary>
        /// Each text change rebuilds the upstream preview and re-resolves its pay item from the
        /// stored settings.
        /// </summary>
        private void TextBoxUpstreamField_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) {
            PopulateActiveUpStreamCellImage();
        }

        private void TextBoxCenterField_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) {
            PopulateActiveCenterCellImage();
        }

        private void TextBoxDownstreamField_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) {
            PopulateActiveDownStreamCellImage();
        }
        #endregion

        private void TextBoxAngle_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) {

        }

        private void AngleType_LostFocus(object sender, RoutedEventArgs e) {
            // The angle box is enabled only when the Absolute item is shown, the one angle type
            // that uses it.
            if (AngleType.Text == "Absolute") {
                TextBoxAngle.IsEnabled = true;
            } else {
                TextBoxAngle.IsEnabled = false;
            }
        }

        private void AngleType_Loaded(object sender, RoutedEventArgs e) {
            // Applies the Absolute rule when the combo loads, so the angle box matches the
            // restored angle type before any focus change.
            if (AngleType.Text == "Absolute") {
                TextBoxAngle.IsEnabled = true;
            } else {
                TextBoxAngle.IsEnabled = false;
            }
        }
        /// <summary>
        /// Shows the field label and text box only for a cell that FieldSetters reports as holding
        /// an enter-data field.
        /// </summary>
        private Visibility FieldIsVisible(Block block) {
            return (FieldSetters.CellContainsEnterDataField(block)) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Called with whatever block the combo now selects, which is null right after its
        /// collection is cleared.
        /// </summary>
        private void DropDownUpstreamCell_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            Visibility field = FieldIsVisible((Block)DropDownUpstreamCell.SelectedItem);
            LabelUpstreamField.Visibility = field;
            TextBoxUpstreamField.Visibility = field;
        }

        private void DropDownCenterCell_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            Visibility field = FieldIsVisible((Block)DropDownCenterCell.SelectedItem);
            LabelCenterField.Visibility = field;
            TextBoxCenterField.Visibility = field;
        }

        private void DropDownDownstreamCell_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            Visibility field = FieldIsVisible((Block)DropDownDownstreamCell.SelectedItem);
            LabelDownstreamField.Visibility = field;
            TextBoxDownstreamField.Visibility = field;
        }

        #region "  C3D  "

        private void ButtonSelectEndPointDWG_Click(object sender, RoutedEventArgs e) {
        }

        private void ButtonSelectBeginPointDWG_Click(object sender, RoutedEventArgs e) {
        }
        private void ButtonSelectEntityDWG_Click(object sender, RoutedEventArgs e) {
        }

        private void ButtonSelectAlignment_Click(object sender, RoutedEventArgs e) {
            // Starts an interactive MicroStation locate command handled by SelectAlignment.
            Program.microstation.CommandState.StartLocate(new SelectAlignment());
        }

        private void ButtonAssocAlignment_Click(object sender, RoutedEventArgs e) {
            try {
                // With a selection set, the selected elements are processed directly; otherwise an
                // AssociateAlignment locate command lets the user pick elements.
                if (Program.microstation.ActiveModelReference.AnyElementsSelected) {
                    int counter = 0;
                    Active.InfoMessage("Processing selection...");
                    ElementEnumerator elemenum = Program.microstation.ActiveModelReference.GetSelectedElements();
                    while (elemenum.MoveNext()) {
                        Element element = elemenum.Current;
                        // Non-graphical and locked elements are skipped, and only elements for
                        // which AttachAlignment returns true are counted.
                        if (element.IsGraphical && !element.IsLocked) {
                            PayItemItemTypes pi = new PayItemItemTypes();
                            if (pi.AttachAlignment(element)) {
                                counter++;
                            }
                        }
                    }
                    // Reports how many elements were associated; an exception during the loop goes
                    // to the log and this count message is not shown.
                    Active.InfoMessage("Associated " + counter.ToString() + " traffic element(s).");
                } else {
                    Program.microstation.CommandState.StartLocate(new AssociateAlignment());
                }
            } catch (Exception exp) {
                Program.LogEx(exp);
            }
        }
        #endregion
    }
}

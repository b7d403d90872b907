/*
 * Lets the user pick a block from a pay item database read from XML. Initialization restores the
 * saved window bounds, deserializes the database and builds a tree. Categories become branches,
 * and each pay item that names a block becomes a leaf tagged with its PayItem. Search stores a
 * filter and rebuilds the tree. OK needs a leaf to be selected. It gathers every block under that
 * leaf's parent into BlockCollection and sets SelectedBlock to the entry built from the chosen pay
 * item. The caller reads both after DialogResult is true.
 */
using PlaceBlockGroup;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Xml.Serialization;
using Forms = System.Windows.Forms;

namespace PlaceBlockGroup
{
    /// <summary>
    /// Interaction logic for PlaceBlockGroupPayItemDatabaseWindow.xaml
    /// </summary>
    public partial class PlaceBlockGroupPayItemDatabaseWindow : Window
    {
        #region "Private variables"

        /// <summary>
        /// Set only by ButtonOk_Click. It stays null until OK succeeds.
        /// </summary>
        private Block selectedblock = null;
        /// <summary>
        /// Replaced with a new collection on each OK, so entries from earlier selections never
        /// carry over.
        /// </summary>
        private Blocks blockcollection = null;

        #endregion

        #region "Properties"

        private PayitemDatabase pid { get; set; }

        public Block SelectedBlock
        {
            get
            {
                return selectedblock;
            }
            set
            {
                selectedblock = value;
            }
        }

        public Blocks BlockCollection
        {
            get
            {
                return blockcollection;
            }
            set
            {
                blockcollection = value;
            }
        }

        private bool DontShow
        {
            get { return false; }
        }
        /// <summary>
        /// Trimmed search text. When it is empty or whitespace, getPayItems adds every block item.
        /// </summary>
        private string FilterString = string.Empty;

        #endregion

        public PlaceBlockGroupPayItemDatabaseWindow()
        {
            InitializeComponent();
        }

        #region "Form events"

        private void PIDWindow_Loaded(object sender, RoutedEventArgs e)
        {
            base.Activate();
        }

        /// <summary>
        /// Stores the current bounds in the settings object, where PIDWindow_Initialized reads them
        /// back the next time the window opens.
        /// </summary>
        private void PIDWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            //save the windows settings
            Properties.Settings.Default.piddialogheight = this.Height;
            Properties.Settings.Default.piddialogwidth = this.Width;
            Properties.Settings.Default.piddialogtop = this.Top;
            Properties.Settings.Default.piddialogleft = this.Left;
        }

        /// <summary>
        /// Opens an OpenFileDialog box to browse to the standard payitem database xml file.
        /// </summary>
        /// <returns>Returns the file to be opened to be read as the standard database</returns>
        private string BrowseForDbPath()
        {
            Forms.OpenFileDialog fd = new Forms.OpenFileDialog();

            fd.Filter = "Xml file (*.xml)|*.xml|All files (*.*)|*.*";
            fd.Multiselect = false;
            fd.Title = "Payitem Database";

            if (fd.ShowDialog() == Forms.DialogResult.OK)
            {
                return fd.FileName;
            }

            // An empty string means the dialog was cancelled.
            return string.Empty;
        }

        private void PIDWindow_Initialized(object sender, EventArgs e)
        {
            this.Width = Properties.Settings.Default.piddialogwidth;
            this.Height = Properties.Settings.Default.piddialogheight;
            this.Top = Properties.Settings.Default.piddialogtop;
            this.Left = Properties.Settings.Default.piddialogleft;
            // Reading or deserializing the database is not caught here, so a missing or malformed
            // file throws out of this handler.
            using (System.IO.TextReader tr = new System.IO.StreamReader(Properties.Settings.Default.userPayItemDatabaseLocation))
            {
                XmlSerializer deserializer = new XmlSerializer(typeof(PayitemDatabase));
                pid = (PayitemDatabase)deserializer.Deserialize(tr);
            }
            LoadTreeView();
        }

        private void LoadTreeView()
        {
            // Clears first, because Search calls this again to rebuild the whole tree with the new
            // filter.
            this.TreeViewPayItem.Items.Clear();

            if (this.pid == null)
            {
                return;
            }

            // Top-level categories are always added, even when the filter leaves them with no
            // children. Nested categories are not.
            foreach (Category item in this.pid.Categories)
            {
                TreeViewItem t = new TreeViewItem();
                t.Header = item.Title;
                this.TreeViewPayItem.Items.Add(t);
                getCategories(t, item.Categories);
                getPayItems(t, item);
            }

            // Expands the whole rebuilt tree so filtered matches are visible at once.
            InitializeExpander();
        }

        /// <summary>
        /// Writes the file name as the Custom value under the current user's database key. With no
        /// key passed it creates the key; otherwise it closes the passed key and reopens the same
        /// path writable.
        /// </summary>
        private void SaveRegKey(Microsoft.Win32.RegistryKey registrykey, string filename)
        {
            if (this.pid == null)
            {
                return;
            }

            if (registrykey == null)
            {
                registrykey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\VB and VBA Program Settings\PELTELINEntityManager\Database");
            }
            else
            {
                registrykey.Close();
                registrykey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\VB and VBA Program Settings\PELTELINEntityManager\Database", true);
            }

            registrykey.SetValue("Custom", filename);
        }

        /// <summary>
        /// Builds each subcategory's children first, through recursion and its pay items. It then
        /// attaches the subcategory only if something remained, which prunes branches the filter
        /// emptied.
        /// </summary>
        private void getCategories(TreeViewItem n, List<Category> cats)
        {
            foreach (Category item in cats)
            {
                TreeViewItem t = new TreeViewItem();
                t.Header = item.Title;
                getCategories(t, item.Categories);
                getPayItems(t, item);
                if (t.Items.Count > 0)
                {
                    n.Items.Add(t);
                }
            }
        }

        private void getPayItems(TreeViewItem n, Category cat)
        {
            if (cat.PayItems == null)
            {
                return;
            }

            //Cell access of PayItem --> pi.attributes.Block

            foreach (PayItem item in cat.PayItems)
            {
                // Skips pay items without a block name; only block items become selectable leaves.
                if (string.IsNullOrWhiteSpace(item.attributes.Block) == false && string.IsNullOrEmpty(item.attributes.Block) == false)
                {
                    // The filter is matched against this header text. For example, Id 12 and
                    // Description Sign give "BLOCK - 12 - Sign", which the filter "sign" matches
                    // after both are lowercased.
                    string hdr = "BLOCK" + " - " + item.attributes.Id + " - " + item.attributes.Description;
                    bool addit = false;
                    if (string.IsNullOrWhiteSpace(this.FilterString))
                    {
                        addit = true;
                    }
                    else
                    {
                        if (hdr.ToLower().Contains(this.FilterString.ToLower()))
                        {
                            addit = true;
                        }
                    }

                    if (addit)
                    {
                        TreeViewItem t = new TreeViewItem();
                        t.Header = hdr;
                        // The Tag marks a leaf as a pay item. ButtonOk_Click and GetCells use a
                        // null Tag to recognise category nodes.
                        t.Tag = item;
                        n.Items.Add(t);
                    }
                }
            }
        }

        private void InitializeExpander()
        {
            // Expands every node, then each top-level node itself.
            foreach (TreeViewItem item in this.TreeViewPayItem.Items)
            {
                if (item != null)
                {
                    ExpandAllNodes(item);
                    item.IsExpanded = true;
                }
            }
        }

        private string GetCellLibraryPath(PayItem pi)
        {
            // The product folder is two levels above the folder reported here. For example, A\B\C
            // gives A.
            string appfolder = new ApplicationFolders() { AssemblyLocation = GetType().Assembly.Location }.AppExecutable;
            string productLibraryFolder = System.IO.Directory.GetParent(System.IO.Directory.GetParent(appfolder).FullName).FullName;
            // Maps the block library name to a cell file in the Cell folder, for example signs.dwg
            // becomes A\Cell\signs.cel. The replacement is case-sensitive.
            string cfilename = pi.attributes.BlockLibrary.Replace(@".dwg", @".cel");
            string filepath = System.IO.Path.Combine(productLibraryFolder, (@"Cell\" + cfilename));
            return filepath;
        }
        private void GetCells(TreeViewItem ti)
        {
            foreach (TreeViewItem subnode in ti.Items)
            {
                // Category nodes with children are descended into, so blocks in nested categories
                // under the parent are collected too.
                if (subnode.Tag == null && subnode.Items.Count > 0)
                {
                    GetCells(subnode);
                    continue;
                }

                // Any node reaching here is treated as a pay item leaf and its Tag is cast to
                // PayItem.
                PayItem payItem = (PayItem)subnode.Tag;
                //How to add blocks
                Block addBlock = new Block();
                addBlock.payitem = payItem;
                addBlock.Name = payItem.attributes.Block;
                addBlock.LibraryFilePath = GetCellLibraryPath(payItem);
                addBlock.Description = payItem.attributes.Description;
                addBlock.Id = payItem.attributes.Id;
                addBlock.Level = payItem.attributes.Layer;

                // Adds to the collection that ButtonOk_Click created just before the call.
                blockcollection.Add(addBlock);
            }
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                PayItem selectedPayItem = null;
                // SelectedItem is null when nothing is chosen, which the null-conditional check
                // below also catches.
                TreeViewItem j = (TreeViewItem)this.TreeViewPayItem.SelectedItem;
                // A category node has no Tag, and is no block either.
                if (j?.Tag == null)
                {
                    Forms.MessageBox.Show("Nothing selected. Please select a block.", "No Block Selected", Forms.MessageBoxButtons.OK, Forms.MessageBoxIcon.Exclamation);
                    return;
                }

                //the Tag of a selected pay item is in the item itself; its siblings are collected from the parent TreeViewItem
                if (j.Tag != null)
                {
                    // Only a leaf pay-item node carries a Tag; its pay item is kept so the
                    // matching entry can be picked out once the siblings are gathered, even
                    // when a sibling has the same block name.
                    selectedPayItem = (PayItem)j.Tag;
                    // Moves up to the parent so GetCells collects every pay item beside the
                    // selected one.
                    j = (TreeViewItem)ItemsControl.ItemsControlFromItemContainer(j);
                }

                // Built from the parent's subtree, so the caller receives the chosen block
                // together with its neighbours.
                blockcollection = new Blocks();
                GetCells(j);

                //find the block in the register
                foreach (Block b in blockcollection)
                {
                    // Matches by PayItem reference rather than by name, so two entries with the
                    // same block name are not confused.
                    if (selectedPayItem == b.payitem)
                    {
                        selectedblock = b;
                    }
                }

                // Setting DialogResult ends a modal ShowDialog call and returns true to the
                // caller.
                this.DialogResult = true;
                this.Close();
            }
            catch (Exception ex)
            {
                Forms.MessageBox.Show("Error occured selecting the block.", "Error", Forms.MessageBoxButtons.OK, Forms.MessageBoxIcon.Exclamation);
                Program.LogEx(ex);
            }
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // The caller gets false here, and SelectedBlock and BlockCollection keep their
            // previous values.
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// Recursive collapse nodes
        /// </summary>
        /// <param name="rootitem"></param>
        private void CollapseAllNodes(TreeViewItem rootitem)
        {
            // Collapses children before their parent, recursing through the whole subtree.
            foreach (TreeViewItem item in rootitem.Items)
            {
                if (item != null && item.Items != null)
                {
                    CollapseAllNodes(item);
                    item.IsExpanded = false;
                }
            }
        }

        /// <summary>
        /// Recursive expand nodes
        /// </summary>
        /// <param name="rootitem"></param>
        private void ExpandAllNodes(TreeViewItem rootitem)
        {
            // Children are expanded before their parent, down to every leaf.
            foreach (TreeViewItem item in rootitem.Items)
            {
                if (item != null)
                {
                    ExpandAllNodes(item);
                    item.IsExpanded = true;
                }
            }
        }

        #endregion

        #region "Tree view"

        /// <summary>
        /// Collapses every top-level node and everything below it. The Expand button reverses this
        /// through InitializeExpander.
        /// </summary>
        private void ButtonCollapse_Click(object sender, RoutedEventArgs e)
        {
            foreach (TreeViewItem item in this.TreeViewPayItem.Items)
            {
                if (item != null)
                {
                    CollapseAllNodes(item);
                    item.IsExpanded = false;
                }
            }
        }

        private void ButtonExpand_Click(object sender, RoutedEventArgs e)
        {
            InitializeExpander();
        }

        private void ButtonSearch_Click(object sender, RoutedEventArgs e)
        {
            // The filter takes effect only when Search is clicked, not while the user types.
            FilterString = this.TextBoxSearch.Text.Trim();
            LoadTreeView();
        }

        #endregion


    }
}

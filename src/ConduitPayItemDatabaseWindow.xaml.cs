/*
 * A dialog that loads a pay item database from XML and shows its conduit items as a tree so the
 * user can pick one. On initialization it finds the database file (saved setting, then a
 * registry-derived default, then a file browser), deserializes it into pid and builds the tree;
 * the path is remembered only after that succeeds. The tree is rebuilt from pid whenever a search
 * filter is applied, and OK returns the PayItem stored in the chosen leaf's Tag. Window size is
 * restored on open and saved on close.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows;
using Microsoft.Win32;

namespace PlaceBlockGroup
{
	/// <summary>
	/// Interaction logic for ConduitPayItemDatabaseWindow.xaml
	/// </summary>
	public partial class ConduitPayItemDatabaseWindow : Window
	{
		/// <summary>
		/// The deserialized database; it stays null when no file could be loaded, in which case the
		/// tree is left empty.
		/// </summary>
		private PayitemDatabase pid;
		/// <summary>
		/// Search text set by ButtonSearch_Click; empty or whitespace shows every conduit item.
		/// </summary>
		private string FilterString = string.Empty;
		private bool DontShow { get; }
		/// <summary>
		/// Holds the header text in the form "Id - Description - Layer". SelectedPayItem holds the
		/// PayItem from the node's Tag. Both are set only by OK.
		/// </summary>
		public string SelectedPayItemHeader { get; set; }
		public PayItem SelectedPayItem { get; set; }
		
		
		public ConduitPayItemDatabaseWindow()
		{
			InitializeComponent();
		}

		private void PIDWindow_Loaded(object sender, RoutedEventArgs e)
		{
			Activate();
		}

		/// <summary>
		/// Runs on every close, so the size is saved after Cancel as well as after OK.
		/// </summary>
		private void PIDWindow_Closing(object sender, CancelEventArgs e)
		{
			try
			{
				// store current size for next time it's shown.
				Program.Settings.PayItemDialogWidth = this.Width;
				Program.Settings.PayItemDialogHeight = this.Height;
				Program.Settings.SaveSettings();
			}
			catch (System.Exception ex)
			{
				Program.LogEx(ex);
			}
		}

		private string BrowseForDbPath()
		{
			System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
			dialog.Filter = "Xml file (*.xml)|*.xml|All files (*.*)|*.*";
			dialog.Multiselect = false;
			dialog.Title = "Payitem Database";

			if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				return dialog.FileName;
			}
			return string.Empty;
		}

		/// <summary>
		/// Returns the saved path if that file still exists. Otherwise it clears the saved setting
		/// and tries a standard file under the organization folder named in a machine-wide registry
		/// value, saving that path when found; an empty string means nothing was found.
		/// </summary>
		private string GetPayItemDatabaseLocation()
		{
			string payitemdblocation = PlaceBlockGroup.Properties.Settings.Default.userPayItemDatabaseLocation;
			if (File.Exists(payitemdblocation)) { return payitemdblocation; }
			
			//reset it
			PlaceBlockGroup.Properties.Settings.Default.userPayItemDatabaseLocation = string.Empty;
			PlaceBlockGroup.Properties.Settings.Default.Save();

			payitemdblocation = string.Empty;		

			// Try to locate the payitemdb.xml file automatically.			
			var regKeyConnect = Registry.LocalMachine.OpenSubKey(@"Software\PELTELIN\PELTELIN_CONNECT");
			
			if (regKeyConnect == null){ return payitemdblocation;}
			var orgPath = regKeyConnect.GetValue(@"PELTELIN_ORGANIZATION") as string;
			regKeyConnect.Dispose();
			
			if (string.IsNullOrEmpty(orgPath)) { return payitemdblocation; }
			
			var tmpPath = System.IO.Path.Combine(orgPath, @"PELTELIN\StandardsData\payitemdb.xml");
			if (File.Exists(tmpPath))
			{
				payitemdblocation = tmpPath;
				PlaceBlockGroup.Properties.Settings.Default.userPayItemDatabaseLocation = payitemdblocation;
				PlaceBlockGroup.Properties.Settings.Default.Save();

			}
			return payitemdblocation;
		}

		private void PIDWindow_Initialized(object sender, EventArgs e)
		{
			try
			{
				string path = GetPayItemDatabaseLocation();

				if (Program.Settings != null)
				{
					this.Width = Program.Settings.PayItemDialogWidth;
					this.Height = Program.Settings.PayItemDialogHeight;
				}

				// If no file was found, the user browses for one; cancelling or choosing a missing
				// file returns early with the tree left unbuilt.
				if (!File.Exists(path))
				{
					path = BrowseForDbPath();

					if (!File.Exists(path)) { return; }
				}

				// Generate the payitemdatabase from the specified path
				using (TextReader r = new StreamReader(path))
				{
					XmlSerializer s = new XmlSerializer(typeof(PayitemDatabase));

					pid = (PayitemDatabase)s.Deserialize(r);
				}

				LoadTreeView();

				// we got this far, so must be a recognised xml file. store the path in the settings file for next time.
				PlaceBlockGroup.Properties.Settings.Default.userPayItemDatabaseLocation = path;
				PlaceBlockGroup.Properties.Settings.Default.Save();
			}
			catch (System.Exception ex)
			{
				Program.LogEx(ex);
			}
		}

		/// <summary>
		/// Only top-level categories whose title contains "Signalization" (case-sensitive) are
		/// shown, and such a category is added even if nothing under it matches.
		/// </summary>
		private void LoadTreeView()
		{
			TreeViewPayItem.Items.Clear();

			if (pid == null) { return; }

			foreach (var c in pid.Categories)
			{
				if (c.Title.Contains("Signalization"))
				{
					TreeViewItem item = new TreeViewItem();
					item.Header = c.Title;
					TreeViewPayItem.Items.Add(item);

					getCategories(item, c.Categories);
					getPayItems(item, c);
				}
			}

			//set last node to expanded
			InitializeExpander();
		}

		/// <summary>
		/// Builds children before deciding: a subcategory is added only when it ends up holding pay
		/// items or non-empty subcategories, so filtering prunes empty branches. Subcategory nodes
		/// come before the category's own items.
		/// </summary>
		private void getCategories(TreeViewItem n, List<Category> cats)
		{
			foreach (var c in cats)
			{
				TreeViewItem item = new TreeViewItem();
				item.Header = c.Title;
				getCategories(item, c.Categories);
				getPayItems(item, c);
				if (item.Items.Count > 0) { n.Items.Add(item); }
			}
		}

		private void getPayItems(TreeViewItem n, Category cat)
		{
			if (cat.PayItems == null) { return; }

			foreach (var p in cat.PayItems)
			{
				// Keeps only items whose description contains "conduit" in any case, then applies
				// the search filter to the full header, also ignoring case; for example, filter
				// "pvc" keeps a header containing "PVC".
				if (p.attributes.Description.ToLower().Contains("conduit"))
				{
					string payitem = p.attributes.Id + " - " + p.attributes.Description + " - " + p.attributes.Layer;
					bool add = false;
					if (string.IsNullOrWhiteSpace(FilterString)) { add = true; }
					else if (payitem.ToLower().Contains(FilterString.ToLower())) { add = true; }

					if (add) 
					{
						TreeViewItem item = new TreeViewItem();
						item.Header = payitem;
						// The Tag marks this node as a selectable pay item; category nodes have no
						// Tag, which is how OK tells them apart.
						item.Tag = p;
						n.Items.Add(item);
					}
				}
			}
		}

		private void ButtonSearch_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// The tree is rebuilt from the database already in memory; the file is not read
				// again.
				FilterString = TextBoxSearch.Text.Trim();
				LoadTreeView();
			}
			catch (System.Exception ex)
			{
				Program.LogEx(ex);
			}
		}

		private void ButtonCancel_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
			Close();
		}

		private void ButtonOk_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				TreeViewItem s = (TreeViewItem)TreeViewPayItem.SelectedItem;
				// With nothing or only a category selected, the dialog stays open.
				if (s?.Tag == null) { return; }

				SelectedPayItemHeader = s.Header.ToString();
				SelectedPayItem = (PayItem)s.Tag;
				DialogResult = true;
				Close();
			}
			catch (System.Exception ex)
			{
				Program.LogEx(ex);
			}
		}

		private void ExpandAllNodes(TreeViewItem rootitem)
		{
			foreach (TreeViewItem item in rootitem.Items)
			{
				if (item != null)
				{
					ExpandAllNodes(item);
					item.IsExpanded = true;
				}
			}
		}

		private void CollapseAllNodes(TreeViewItem rootitem)
		{
			foreach (TreeViewItem item in rootitem.Items)
			{
				if (item != null)
				{
					CollapseAllNodes(item);
					item.IsExpanded = false;
				}
			}
		}

		/// <summary>
		/// Expands every node at every level under each root, not just the roots.
		/// </summary>
		private void InitializeExpander()
		{
			foreach (TreeViewItem rootitem in TreeViewPayItem.Items)
			{
				if (rootitem != null)
				{	
					ExpandAllNodes(rootitem);
					rootitem.IsExpanded = true;
				}
			}
		}

		private void ButtonExpand_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				InitializeExpander();
			}
			catch (System.Exception ex)
			{
				Program.LogEx(ex);
			}
		}

		private void ButtonCollapse_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				foreach (TreeViewItem rootitem in TreeViewPayItem.Items)
				{
					if (rootitem != null)
					{
						CollapseAllNodes(rootitem);
						rootitem.IsExpanded = false;
					}
				}
			}
			catch (System.Exception ex)
			{
				Program.LogEx(ex);
			}
		}
	}
}

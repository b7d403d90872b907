/*
 * A WPF panel that lets the user pick a conduit pay item, keeps a most-recent-first history of
 * picks in Program.Settings, and starts MicroStation commands that draw conduits or tie them to an
 * alignment. A pick made in ConduitPayItemDatabaseWindow is wrapped in a Conduits object, pushed
 * into the history by UpdateHistory, saved and reread, and shown again in the combo box with the
 * newest entry selected. Drawing looks up the combo box text in that history, stores the match in
 * Program.conduit and then installs the draw command.
 */
using Bentley.Interop.MicroStationDGN;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using PlaceBlockGroup;

namespace PlaceBlockGroup
{
	/// <summary>
	/// Interaction logic for ConduitForm.xaml
	/// </summary>
	public partial class ConduitForm : UserControl
	{

		public enum HistoryType
		{
			conduits
		}

		public enum ElementType
		{
			linecomplex,
			linestring,
			line,
			arc
		}

		public ConduitForm()
		{
			InitializeComponent();

			// Settings may not exist yet the first time the panel opens, so they are created
			// before being saved and reread.
			if (Program.Settings == null)
			{
				Program.InitSettings();
			}
			Program.Settings.SaveSettings();
			Program.Settings.LoadSettings();

			//call to populate dictionary etc
			ConduitPayItemItemTypes pmit = new ConduitPayItemItemTypes();
			pmit.Create();

			ComboboxConduit.Items.Clear();
			// The combo box lists the history in its stored order, so the first entry, selected
			// below, is the most recently picked item.
			foreach (Conduits pm in Program.Settings.ConduitPayItemHistory)
			{
				ComboboxConduit.Items.Add(pm);
			}
			if (ComboboxConduit.Items.Count > 0) { ComboboxConduit.SelectedIndex = 0; }
		}

		private void DrawConduit_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// An empty list and blank combo text both stop with the same warning in the
				// message center.
				if (ComboboxConduit.Items.Count == 0)
				{
					Program.microstation.MessageCenter.AddMessage("Select pay item and try again.", "", MsdMessageCenterPriority.msdMessageCenterPriorityWarning, true);
					return;
				}
				if (ComboboxConduit.Text.Trim().Length == 0)
				{
					Program.microstation.MessageCenter.AddMessage("Select pay item and try again.", "", MsdMessageCenterPriority.msdMessageCenterPriorityWarning, true);
					return;
				}
				else
				{
					// The match is made by name against the history, and Program.conduit is set
					// before the command is installed.
					Program.conduit = Conduits.GetPavementMarkingFromName(Program.Settings.ConduitPayItemHistory, ComboboxConduit.Text);
					DrawConduitLines.InstallNewInstance();
				}
			}
			catch (System.Exception ex)
			{
				Program.LogEx(ex);
			}
		}

		private void ButtonSelectPayItem_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				ConduitPayItemDatabaseWindow pidwindow = new ConduitPayItemDatabaseWindow();
				pidwindow.ShowDialog();

				if (pidwindow.DialogResult == true)
				{
					Conduits conduit = new Conduits(pidwindow.SelectedPayItem);

					AddConduitsHistory(HistoryType.conduits, conduit);

					Program.Settings.SaveSettings();
					Program.Settings.LoadSettings();

					UpdatePayItemDropdown(conduit);
				}
			}
			catch (System.Exception ex)
			{
				Program.LogEx(ex);
			}
		}

		private void UpdatePayItemDropdown(Conduits selectedPM)
		{
			// Rebuilds the list from the updated history; because UpdateHistory puts the chosen
			// item first, index 0 is the item just picked.
			ComboboxConduit.Items.Clear();
			foreach (Conduits pm in Program.Settings.ConduitPayItemHistory)
			{
				ComboboxConduit.Items.Add(pm);
			}
			if (ComboboxConduit.Items.Count > 0) { ComboboxConduit.SelectedIndex = 0; }
		}

		public static void AddConduitsHistory(HistoryType historytype, Conduits pm)
		{
			if (Program.Settings == null)
			{
				Program.InitSettings();
			}

			if (historytype == HistoryType.conduits) { UpdateHistory(Program.Settings.ConduitPayItemHistory, pm); }
		}

		/// <summary>
		/// Matches entries by PayitemDisplay. A match further down is moved to the front, a match
		/// already first is replaced in place, and a new item is inserted first; when the list
		/// holds exactly ten entries, the last is dropped before inserting. Example: with [A, B, C]
		/// and B picked again, the result is [B, A, C].
		/// </summary>
		private static void UpdateHistory(List<Conduits> history, Conduits pm)
		{
			if (history.Count > 0)
			{
				foreach (Conduits tpm in history)
				{
					// Each branch returns right after changing the list, so the foreach never
					// continues over a modified list.
					if (tpm.PayitemDisplay.Equals(pm.PayitemDisplay))
					{
						int indexincrement = history.IndexOf(tpm);
						if (indexincrement > 0)
						{
							history.RemoveAt(indexincrement); //remove the item
							if (indexincrement > 0) { indexincrement--; } //reset counter to decrement index by 1 
							history.Insert(0, pm); //insert into first position?
							return;
						}
						else
						{
							history.RemoveAt(indexincrement); //remove the item
							history.Insert(indexincrement, pm); //insert into first position?
						}
						return;
					}
				}
				if (history.Count == 10)
				{
					history.RemoveAt(history.Count - 1); //remove last item
					history.Insert(0, pm); //insert into first position?
				}
				else
				{
					history.Insert(0, pm); //insert into first position?
				}
			}
			else
			{
				history.Add(pm);
			}
		}

		private void ButtonSelectAlignment_Click(object sender, RoutedEventArgs e)
		{
			Program.microstation.CommandState.StartLocate(new SelectAlignment());
		}

		private void ButtonAssocAlignment_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				int elementsassoc = 0;

				//08-24-18 - check for selecetd elements
				if (Program.microstation.ActiveModelReference.AnyElementsSelected)
				{
					Active.InfoMessage(@"Processing selection...");
					var selection = Program.microstation.ActiveModelReference.GetSelectedElements();
					while (selection.MoveNext())
					{
						var element = selection.Current;
						if (element.IsGraphical && !element.IsLocked)
						{
							if (new ConduitPayItemItemTypes().AttachAlignment(element)) { elementsassoc++; }
						}
					}
					Active.InfoMessage(@"Associated " + elementsassoc + " conduit element(s).");
				}
				else { Program.microstation.CommandState.StartLocate(new AssocConduitAlignment()); }
			}
			catch (System.Exception ex)
			{
				Program.LogEx(ex);
			}
		}
	}
}

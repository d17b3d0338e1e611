/*
 * Displays shortcut entries in a list view and lets the user delete a row, unless its entry is
 * marked processed. SetupData takes a list of shortcut names and the shortcut list; it binds the
 * view to the shortcut list by reference, so deletions also change the caller's list. The delete
 * handler walks from the clicked element up the visual tree to the row, gets the bound
 * PsfShortcuts, checks the processed flag, and removes it. It refreshes the view afterwards,
 * because a List does not signal the change.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;

namespace PsfTooling.UserControlComponents
{
    /// <summary>
    /// Interaction logic for UC_ShortcutsDetail.xaml
    /// </summary>

    public partial class UC_ShortcutsDetail : UserControl
    {
        /// <summary>
        /// Set from the first argument of SetupData, alongside the shortcut list.
        /// </summary>
        public List<string> ShortcutNames = new List<string>();
        /// <summary>
        /// Entries behind the list view, shared with the caller after SetupData.
        /// </summary>
        public List<PsfShortcuts> PsfShortcutsList = new List<PsfShortcuts>();
        
        public UC_ShortcutsDetail()
        {
            InitializeComponent();
         
        }

        /// <summary>
        /// Only the shortcut list becomes the ItemsSource; the names list is stored as given.
        /// </summary>
        public void SetupData(List<string> shortcutnames, List<PsfShortcuts> psfshortcutslist)
        {
            this.ShortcutNames = shortcutnames;
            this.PsfShortcutsList = psfshortcutslist;
            this.PsfShortcutsView.ItemsSource = this.PsfShortcutsList;
        }

        public void ViewRefresh()
        {
            // Makes the view reflect the list after an in-place removal.
            CollectionViewSource.GetDefaultView(PsfShortcutsList)?.Refresh();
        }

        private void Button_Click_DelRow(object sender, RoutedEventArgs e)
        {
            Button Button_Click_Delete = sender as Button;
            // OriginalSource may be a child of the button, so the walk goes up to the row
            // container.
            ListViewItem selecteditem = GetAncestorByType(e.OriginalSource as DependencyObject, typeof(ListViewItem)) as ListViewItem;
            if (selecteditem != null)
            {
                // Highlights the row being deleted; the last of four rows gives index 3.
                PsfShortcutsView.SelectedIndex = PsfShortcutsView.ItemContainerGenerator.IndexFromContainer(selecteditem);
                PsfShortcuts selectedNewPsfShortcut = PsfShortcutsView.ItemContainerGenerator.ItemFromContainer(selecteditem) as PsfShortcuts;
                if (selectedNewPsfShortcut != null)
                {
                    bool IsFoundIt = false;
                    foreach (PsfShortcuts eac in PsfShortcutsList)
                    {
                        if (selectedNewPsfShortcut == eac)
                        {
                            // A processed shortcut is kept and the user is told why; otherwise it
                            // is marked for removal.
                            if (!eac.IsProcessedIntoActionList)
                            {
                                IsFoundIt = true;
                                break;
                            }
                            else
                            {
                                MessageBox.Show($"This item has already been processed into the Json list.", "PsfTooling Shortcut Wizard", MessageBoxButton.OK);
                                return;
                            }
                        }
                    }
                    if (IsFoundIt)
                    {
                        // Removes the shortcut; five entries become four rows after the refresh.
                        PsfShortcutsList.Remove(selectedNewPsfShortcut);
                        ViewRefresh();
                    }
                }
            }
        }

        /// <summary>
        /// Recursive search by exact runtime type over visual parents, ending with null at the
        /// root.
        /// </summary>
        public static DependencyObject GetAncestorByType(DependencyObject element, Type type)
        {
            if (element == null)
            {
                return null;
            }
            else if (element.GetType() == type)
            {
                return element;
            }
            return GetAncestorByType(VisualTreeHelper.GetParent(element), type);
        }
    }
}

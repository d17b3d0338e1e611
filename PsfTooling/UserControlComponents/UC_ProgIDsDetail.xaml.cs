/*
 * Lists ProgID entries in a list view and lets a row's button delete its entry unless that entry
 * is marked processed. SetupData binds the view to the caller's list instance, so the caller's
 * collection changes on each deletion. The handler climbs the visual tree from the clicked element
 * to the ListViewItem and maps the container back to its PsfProgID. It searches the list for that
 * entry, blocks the deletion with a message if the entry is processed, and otherwise removes it
 * and refreshes the view.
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
    /// Interaction logic for UC_ProgIDsDetail.xaml
    /// </summary>
    public partial class UC_ProgIDsDetail : UserControl
    {
        /// <summary>
        /// Points at the caller's list once SetupData runs, not a copy.
        /// </summary>
        public List<PsfProgID> PsfProgIdsList = new List<PsfProgID>();

        public UC_ProgIDsDetail()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ItemsSource and the field share one list, which the remove handler and ViewRefresh
        /// depend on.
        /// </summary>
        public void SetupData(List<PsfProgID> psfprogidslist)
        {
            this.PsfProgIdsList = psfprogidslist;
            this.PsfProgIDsView.ItemsSource = this.PsfProgIdsList;
        }

        public void ViewRefresh()
        {
            // A plain List gives no change notification, so the view is refreshed by hand after
            // each removal.
            CollectionViewSource.GetDefaultView(PsfProgIdsList)?.Refresh();
        }

        /// <summary>
        /// Exact-type upward search through visual parents; null means no matching ancestor.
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
            return GetAncestorByType(System.Windows.Media.VisualTreeHelper.GetParent(element), type);
        }

        private void Button_RemoveChange_PID_Click(object sender, RoutedEventArgs e)
        {
            Button Button_RemoveChange_PID = sender as Button;
            // The clicked element can sit deep inside the button, so the search climbs until it
            // reaches the row container.
            ListViewItem selecteditem = GetAncestorByType(e.OriginalSource as DependencyObject, typeof(ListViewItem)) as ListViewItem;
            if (selecteditem != null)
            {
                // The clicked row's position becomes the selection, e.g. index 0 for the top row.
                PsfProgIDsView.SelectedIndex = PsfProgIDsView.ItemContainerGenerator.IndexFromContainer(selecteditem);
                PsfProgID selectedNewProgID = PsfProgIDsView.ItemContainerGenerator.ItemFromContainer(selecteditem) as PsfProgID;
                if (selectedNewProgID != null)
                {
                    bool IsFoundIt = false;
                    foreach (PsfProgID eac in PsfProgIdsList)
                    {
                        if (selectedNewProgID == eac)
                        {
                            // The flag decides the outcome: unprocessed entries are removed,
                            // processed ones trigger the message.
                            if (!eac.IsProcessedIntoActionList)
                            {
                                IsFoundIt = true;
                                break;
                            }
                            else
                            {
                                MessageBox.Show($"This item has already been processed into the Json list.", "PsfTooling FTA Wizard", MessageBoxButton.OK);
                                return;
                            }
                        }
                    }
                    if (IsFoundIt)
                    {
                        // Removes the entry; a list of three ProgIDs becomes two, and the view is
                        // redrawn to match.
                        PsfProgIdsList.Remove(selectedNewProgID);
                        ViewRefresh();
                    }
                }
            }
        }
    }
}

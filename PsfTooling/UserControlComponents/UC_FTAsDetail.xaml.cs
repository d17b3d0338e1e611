/*
 * Shows file-type association entries in a list view and removes an entry when its row's button is
 * clicked, unless the entry is already processed. SetupData hands the control the caller's list
 * itself, so the caller's data shrinks with each removal. The handler walks from the clicked
 * element up to its ListViewItem, turns the container into its data item, checks the processed
 * flag, then removes the item. It refreshes the view afterwards, because a List does not notify
 * the binding.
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
    /// Interaction logic for UC_FTAsDetail.xaml
    /// </summary>
    public partial class UC_FTAsDetail : UserControl
    {
        /// <summary>
        /// Shared with the caller after SetupData; edits here are edits to that list.
        /// </summary>
        public List<Psf_FTA> PsfFtasList = new List<Psf_FTA>();

        public UC_FTAsDetail()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Keeps the field and ItemsSource on one instance, so ViewRefresh targets the displayed
        /// collection.
        /// </summary>
        public void SetupData(List<Psf_FTA> psfftaslist)
        {
            this.PsfFtasList = psfftaslist;
            this.PsfFTAsView.ItemsSource = this.PsfFtasList;
        }

        public void ViewRefresh()
        {
            // Rebuilds the displayed view from the list's current contents.
            CollectionViewSource.GetDefaultView(PsfFtasList)?.Refresh();
        }

        /// <summary>
        /// Returns element if its type matches exactly, otherwise the nearest matching visual
        /// ancestor, or null at the root.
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

        private void Button_RemoveChange_FTA_Click(object sender, RoutedEventArgs e)
        {
            Button Button_RemoveChange_FTA = sender as Button;
            // Resolves the row from wherever inside it the click landed.
            ListViewItem selecteditem = GetAncestorByType(e.OriginalSource as DependencyObject, typeof(ListViewItem)) as ListViewItem;
            if (selecteditem != null)
            {
                // Selects the row first, so the user sees which entry the action concerns.
                PsfFTAsView.SelectedIndex = PsfFTAsView.ItemContainerGenerator.IndexFromContainer(selecteditem);
                Psf_FTA selectedNewPsf_FTA = PsfFTAsView.ItemContainerGenerator.ItemFromContainer(selecteditem) as Psf_FTA;
                if (selectedNewPsf_FTA != null)
                {
                    bool IsFoundIt = false;
                    foreach (Psf_FTA eac in PsfFtasList)
                    {
                        if (selectedNewPsf_FTA == eac)
                        {
                            // Entries already processed must stay; reaching the else shows a
                            // notice and exits.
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
                        // With two entries and the first clicked, the list drops to one and the
                        // refresh shows one row.
                        PsfFtasList.Remove(selectedNewPsf_FTA);
                        ViewRefresh();
                    }
                }
            }
        }
    }
}

/*
 * Shows registered-application file-type entries in a list view and removes a row's entry when its
 * button is clicked, unless the entry is processed. SetupData stores the caller's list and binds
 * the view to that same instance, so removals change the caller's data. The click handler climbs
 * from the clicked element to the enclosing ListViewItem, resolves the bound entry through the
 * item container generator, and checks its processed flag. It then either shows a message or
 * removes the entry. ViewRefresh follows each removal, because a List raises no notifications.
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
    /// Interaction logic for UC_RaFtasDetail.xaml
    /// </summary>
    public partial class UC_RaFtasDetail : UserControl
    {
        /// <summary>
        /// Replaced by reference in SetupData; afterwards it is the same list the view displays.
        /// </summary>
        public List<Psf_RegisteredApplicationFTA> Psf_RegisteredApplicationFTAList = new List<Psf_RegisteredApplicationFTA>();

        public UC_RaFtasDetail()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ItemsSource takes the parameter, which is the very object just stored in the field, so
        /// the field and the view stay aligned.
        /// </summary>
        public void SetupData(List<Psf_RegisteredApplicationFTA> psfraftaslist)
        {
            this.Psf_RegisteredApplicationFTAList = psfraftaslist;
            this.PsfRAProgIDsView.ItemsSource = psfraftaslist;
        }

        public void ViewRefresh()
        {
            // Refreshes the default view of the stored list, which is the view the list view
            // shows.
            CollectionViewSource.GetDefaultView(Psf_RegisteredApplicationFTAList)?.Refresh();
        }

        /// <summary>
        /// Returns the element or its closest visual ancestor whose type matches exactly, or null
        /// when none does.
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

        private void Button_RemoveChange_RaFTA_Click(object sender, RoutedEventArgs e)
        {
            Button Button_RemoveChange_RaFTA = sender as Button;
            // Starts from the innermost clicked element and climbs to the row it belongs to.
            ListViewItem selecteditem = GetAncestorByType(e.OriginalSource as DependencyObject, typeof(ListViewItem)) as ListViewItem;
            if (selecteditem != null)
            {
                // Selects the clicked row, e.g. index 1 for the second entry.
                PsfRAProgIDsView.SelectedIndex = PsfRAProgIDsView.ItemContainerGenerator.IndexFromContainer(selecteditem);
                Psf_RegisteredApplicationFTA selectedNewPsf_RegisteredApplicationFTA = PsfRAProgIDsView.ItemContainerGenerator.ItemFromContainer(selecteditem) as Psf_RegisteredApplicationFTA;
                if (selectedNewPsf_RegisteredApplicationFTA != null)
                {
                    bool IsFoundIt = false;
                    foreach (Psf_RegisteredApplicationFTA eac in Psf_RegisteredApplicationFTAList)
                    {
                        if (selectedNewPsf_RegisteredApplicationFTA == eac)
                        {
                            // Processed entries end the handler at the message; only unprocessed
                            // ones are marked for removal.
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
                        // Drops the entry and redraws; one of two rows is left on screen.
                        Psf_RegisteredApplicationFTAList.Remove(selectedNewPsf_RegisteredApplicationFTA);
                        ViewRefresh();
                    }
                }
            }
        }
    }
}

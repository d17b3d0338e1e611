/*
 * Shows a list of class-application entries in a list view and lets the user delete rows that are
 * not yet processed. SetupData binds the control to the caller's own list by reference, so a
 * removal made here also changes that list. A remove button inside a row triggers the click
 * handler. The handler climbs the visual tree from the clicked element to its ListViewItem, maps
 * that container back to its data item, and removes the item unless it is flagged as processed. A
 * List raises no change events, so each removal is followed by ViewRefresh to make the view
 * redraw.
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
    /// Interaction logic for UC_ClassesDetail.xaml
    /// </summary>
    public partial class UC_ClassesDetail : UserControl
    {
        /// <summary>
        /// Entries behind the list view; SetupData replaces this reference instead of copying into
        /// it.
        /// </summary>
        public List<Psf_ClassesApplication> Psf_ClassesApplicationList = new List<Psf_ClassesApplication>();
        
        public UC_ClassesDetail()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Call after construction; the field and ItemsSource then point at the same list instance,
        /// so the remove handler edits exactly what is displayed.
        /// </summary>
        public void SetupData(List<Psf_ClassesApplication> psfclasseslist)
        {
            this.Psf_ClassesApplicationList = psfclasseslist;
            this.Psf_ClassesApplicationsView.ItemsSource = this.Psf_ClassesApplicationList;
        }

        public void ViewRefresh()
        {
            // Rebuilds the default collection view, which is the one an ItemsControl uses when
            // ItemsSource is a plain list; the null-conditional skips the call if no view comes
            // back.
            CollectionViewSource.GetDefaultView(Psf_ClassesApplicationList)?.Refresh();
        }

        /// <summary>
        /// Starts at element itself and moves up one visual parent per call, returning the first
        /// node whose runtime type equals type exactly, so a subclass of type does not match; null
        /// means the root was passed without a match.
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

        private void Button_RemoveChange_ClassesApplication_Click(object sender, RoutedEventArgs e)
        {
            Button Button_RemoveChange_ClassesApplication = sender as Button;
            // OriginalSource is the innermost element hit, such as a part of the button's
            // template, so the search starts there and climbs to the row that hosts it.
            ListViewItem selecteditem = GetAncestorByType(e.OriginalSource as DependencyObject, typeof(ListViewItem)) as ListViewItem;
            if (selecteditem != null)
            {
                // Highlights the row being acted on; clicking the button in the second of three
                // rows gives index 1.
                Psf_ClassesApplicationsView.SelectedIndex = Psf_ClassesApplicationsView.ItemContainerGenerator.IndexFromContainer(selecteditem);
                Psf_ClassesApplication selectedNewPsf_ClassesApplication = Psf_ClassesApplicationsView.ItemContainerGenerator.ItemFromContainer(selecteditem) as Psf_ClassesApplication;
                if (selectedNewPsf_ClassesApplication != null)
                {
                    // Stays false if the item is not in the list, in which case nothing is
                    // removed.
                    bool IsFoundIt = false;
                    foreach (Psf_ClassesApplication eac in Psf_ClassesApplicationList)
                    {
                        if (selectedNewPsf_ClassesApplication == eac)
                        {
                            if (!eac.IsProcessedIntoActionList)
                            {
                                IsFoundIt = true;
                                break;
                            }
                            else
                            {
                                // Returning here leaves the processed entry in the list, so it
                                // cannot be deleted from this view.
                                MessageBox.Show($"This item has already been processed into the Json list.", "PsfTooling FTA Wizard", MessageBoxButton.OK);
                                return;
                            }
                        }
                    }
                    if (IsFoundIt)
                    {
                        // Removes the first matching entry; with rows A, B, C and B clicked, the
                        // list becomes A, C and the refresh redraws two rows.
                        Psf_ClassesApplicationList.Remove(selectedNewPsf_ClassesApplication);
                        ViewRefresh();
                    }
                }
            }
        }
    }
}

/*
 * WPF user control that lists registered application URLs and lets the user remove entries not yet
 * turned into actions. SetupData hands it a list that becomes the ListView's source. A remove
 * button inside a row walks up the visual tree from the click to its ListViewItem and maps that
 * container back to its item. The item is deleted from the shared list only while
 * IsProcessedIntoActionList is false, and the view is then refreshed so the row disappears.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PsfTooling.UserControlComponents
{
    public partial class UC_RaUrlsDetail : UserControl
    {
        /// <summary>
        /// Holds the list shown by the view; SetupData replaces it with the caller's list by
        /// reference, so removals made here also change the caller's list.
        /// </summary>
        public List<Psf_RegisteredApplicationURL> Psf_RegisteredApplicationURLsList = new List<Psf_RegisteredApplicationURL>();
        public UC_RaUrlsDetail()
        {
            InitializeComponent();
        }



        // Setup data to show registered url details
        public void SetupData(List<Psf_RegisteredApplicationURL> psfraurlslist)
        {
            // put the raurls into the listview
            Psf_RegisteredApplicationURLsList = psfraurlslist;
            // List<T> raises no change notifications, so later removals only show after
            // ViewRefresh.
            Psf_RegisteredApplicationURLsView.ItemsSource = Psf_RegisteredApplicationURLsList;
        }

        // refresh the registered urls listview incase we delete some
        public void ViewRefresh() => System.Windows.Data.CollectionViewSource.GetDefaultView(Psf_RegisteredApplicationURLsList)?.Refresh();


        // bubble up and find the object type wanted
        public static DependencyObject GetAncestorByType(DependencyObject element, Type type)
        {
            // Returns null once the walk passes the root without a match; matching is by exact
            // type, so a subclass of the wanted type is not found.
            if (element == null) return null;
            if (element.GetType() == type) return element;
            return GetAncestorByType(VisualTreeHelper.GetParent(element), type);
        }

        private void Button_RemoveChange_RaURL_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;

            // find the lvi and get the selectedRaUrl
            ListViewItem lvi = GetAncestorByType(e.OriginalSource as DependencyObject, typeof(ListViewItem)) as ListViewItem;
            // OriginalSource is the element actually clicked inside the button's template, so the
            // walk starts from it and climbs to the row that holds the button.
            if (lvi != null)
            {

                // select by index via container
                Psf_RegisteredApplicationURLsView.SelectedIndex = Psf_RegisteredApplicationURLsView.ItemContainerGenerator.IndexFromContainer(lvi);
                // get the selectedRaUrl via container
                Psf_RegisteredApplicationURL selectedRaUrl = Psf_RegisteredApplicationURLsView.ItemContainerGenerator.ItemFromContainer(lvi) as Psf_RegisteredApplicationURL;
                if (selectedRaUrl != null)
                {
                    // remove from list
                    bool removed = false;
                    foreach (Psf_RegisteredApplicationURL raUrl in Psf_RegisteredApplicationURLsList)
                    {
                        if (selectedRaUrl == raUrl)
                        {
                            if (raUrl.IsProcessedIntoActionList == false)
                            {
                                removed = true;
                                break;
                            }
                            else
                            {
                                // cant remove, already processed
                                MessageBox.Show("This item has already been processed into the Json list.", "PsfTooling FTA Wizard", MessageBoxButton.OK);
                                return;
                            }
                        }
                    }
                    if (removed == true)
                    {
                        // Removed after the loop has ended, because changing a List<T> while a
                        // foreach walks it throws.
                        Psf_RegisteredApplicationURLsList.Remove(selectedRaUrl);
                        // refresh listview
                        ViewRefresh();
                    }
                }
            }

        }
    }



}

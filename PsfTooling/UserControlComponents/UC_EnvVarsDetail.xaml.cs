/*
 * Lists environment-variable entries in a list view and lets the user delete any row that is not
 * yet processed. SetupData shares the caller's list rather than copying it, so deletions reach the
 * caller. A row's remove button leads the click handler up the visual tree to the row container,
 * then to the bound entry. That entry is removed unless its processed flag is set, and ViewRefresh
 * then redraws the view, because a List does not notify bindings of changes.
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
    /// Interaction logic for UC_EnvVarsDetail.xaml
    /// </summary>
    public partial class UC_EnvVarsDetail : UserControl
    {
        /// <summary>
        /// Same instance as the view's ItemsSource once SetupData has run.
        /// </summary>
        public List<Psf_EnvVar> Psf_EnvVarsList = new List<Psf_EnvVar>();

        public UC_EnvVarsDetail()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Both assignments must point at one list; if they differed, removals would not show up in
        /// the view.
        /// </summary>
        public void SetupData(List<Psf_EnvVar> psfenvvarslist)
        {
            this.Psf_EnvVarsList = psfenvvarslist;
            this.Psf_EnvVarsView.ItemsSource = this.Psf_EnvVarsList;
        }

        public void ViewRefresh()
        {
            // Forces the view to re-read the list after an in-place change.
            CollectionViewSource.GetDefaultView(Psf_EnvVarsList)?.Refresh();
        }

        /// <summary>
        /// Recursive upward search by exact type match; returns null if no ancestor has that type.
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

        private void Button_RemoveChange_EnvVar_Click(object sender, RoutedEventArgs e)
        {
            Button Button_RemoveChange_EnvVar = sender as Button;
            // The climb starts from the clicked element itself, so clicks on any part of the
            // button's content still resolve to the enclosing row.
            ListViewItem selecteditem = GetAncestorByType(e.OriginalSource as DependencyObject, typeof(ListViewItem)) as ListViewItem;
            if (selecteditem != null)
            {
                // Marks the clicked row as selected before acting on it.
                Psf_EnvVarsView.SelectedIndex = Psf_EnvVarsView.ItemContainerGenerator.IndexFromContainer(selecteditem);
                Psf_EnvVar selectedNewPsf_EnvVar = Psf_EnvVarsView.ItemContainerGenerator.ItemFromContainer(selecteditem) as Psf_EnvVar;
                if (selectedNewPsf_EnvVar != null)
                {
                    bool IsFoundIt = false;
                    foreach (Psf_EnvVar eac in Psf_EnvVarsList)
                    {
                        if (selectedNewPsf_EnvVar == eac)
                        {
                            // A processed entry stops the handler at the message box, so it stays
                            // in the list.
                            if (!eac.IsProcessedIntoActionList)
                            {
                                IsFoundIt = true;
                                break;
                            }
                            else
                            {
                                MessageBox.Show($"This item has already been processed into the Json list.", "PsfTooling EnvVar Wizard", MessageBoxButton.OK);
                                return;
                            }
                        }
                    }
                    if (IsFoundIt)
                    {
                        // Deletes the entry and refreshes; e.g. four variables become three rows.
                        Psf_EnvVarsList.Remove(selectedNewPsf_EnvVar);
                        ViewRefresh();
                    }
                }
            }
        }
    }
}

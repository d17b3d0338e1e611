/*
 * Displays executable entries in a list view and deletes a row when its delete button is clicked,
 * unless the entry is marked processed. SetupData makes the control work directly on the caller's
 * list, so the caller sees each deletion. The click handler finds the row by walking up the visual
 * tree with GetAncestorByType, asks the item container generator for the bound entry, and removes
 * it. ViewRefresh then redraws the view, because a List sends no change events.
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
    /// Interaction logic for UC_ExecutablesDetail.xaml
    /// </summary>
    public partial class UC_ExecutablesDetail : UserControl
    {
        /// <summary>
        /// Replaced by the list passed to SetupData; both names refer to one object afterwards.
        /// </summary>
        public List<PsfExe> PsfExesList = new List<PsfExe>();

        public UC_ExecutablesDetail()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The view binds to the same list held in the field, keeping removals and display in step.
        /// </summary>
        public void SetupData(List<PsfExe> psfexeslist)
        {
            this.PsfExesList = psfexeslist;
            this.PsfExesView.ItemsSource = this.PsfExesList;
        }

        public void ViewRefresh()
        {
            // Needed after every Remove; without it the deleted row would stay on screen.
            CollectionViewSource.GetDefaultView(PsfExesList)?.Refresh();
        }

        private void Button_Click_DelRow(object sender, RoutedEventArgs e)
        {
            Button Button_Click_Delete = sender as Button;
            // OriginalSource may be an element nested inside the button, so the walk climbs from
            // there to the enclosing row.
            ListViewItem selecteditem = GetAncestorByType(e.OriginalSource as DependencyObject, typeof(ListViewItem)) as ListViewItem;
            if (selecteditem != null)
            {
                // For the third row of five, IndexFromContainer returns 2, and that row becomes
                // selected.
                PsfExesView.SelectedIndex = PsfExesView.ItemContainerGenerator.IndexFromContainer(selecteditem);
                PsfExe selectedNewPsfExe = PsfExesView.ItemContainerGenerator.ItemFromContainer(selecteditem) as PsfExe;
                if (selectedNewPsfExe != null)
                {
                    bool IsFoundIt = false;
                    foreach (PsfExe eac in PsfExesList)
                    {
                        if (selectedNewPsfExe == eac)
                        {
                            // Only an unprocessed entry is allowed through to removal.
                            if (!eac.IsProcessedIntoActionList)
                            {
                                IsFoundIt = true;
                                break;
                            }
                            else
                            {
                                // Processed entries are kept; returning skips the removal below.
                                MessageBox.Show($"This item has already been processed into the Json list.", "PsfTooling Executable Wizard", MessageBoxButton.OK);
                                return;
                            }
                        }
                    }
                    if (IsFoundIt)
                    {
                        PsfExesList.Remove(selectedNewPsfExe);
                        ViewRefresh();
                    }
                }
            }
        }

        /// <summary>
        /// Compares runtime types exactly and recurses on the visual parent, returning null once
        /// the top of the tree is passed.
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

/*
 * A user control that carries a list of Action items and raises ViewJsonEventHandler when
 * Button_Click_EditJson runs, so the hosting code decides how to show or edit the JSON.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace PsfTooling.UserControlComponents
{
    /// <summary>
    /// Interaction logic for UCForActions.xaml
    /// </summary>
    public partial class UCForActions : UserControl
    {

        /// <summary>
        /// Holds PsfTooling.Action items, not System.Action.
        /// </summary>
        public List<Action> ActionList = new List<Action>();

        public event EventHandler ViewJsonEventHandler;

        public UCForActions()
        {
            InitializeComponent();
        }

        private void Button_Click_EditJson(object sender, RoutedEventArgs e)
        {
            // Without a subscriber the click does nothing; otherwise the control passes itself as
            // sender with empty event arguments.
            if (ViewJsonEventHandler != null)
                ViewJsonEventHandler(this, EventArgs.Empty);
        }
    }
}

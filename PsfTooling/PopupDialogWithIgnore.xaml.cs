using System.Windows;

namespace PsfTooling
{
    /// <summary>
    /// Interaction logic for PopupDialogWithIgnore.xaml
    /// </summary>
    public partial class PopupDialogWithIgnore : Window
    {
        /// <summary>
        /// Stays true unless OK is clicked, so closing the window any other way counts as Cancel.
        /// </summary>
        public bool IsCancel = true;

        /// <summary>
        /// The state of the check box, whichever way the window was closed.
        /// </summary>
        public bool NotInTheFuture
        {
            get { return SkipCheck.IsChecked == true; }
        }

        public PopupDialogWithIgnore(string title, string message, string extraInfo, string checkboxText, string okText, string cancelText)
        {
            InitializeComponent();

            Title = title;
            Message.Text = message;
            ExtraInfo.Text = extraInfo;
            SkipCheck.Content = checkboxText;
            OkButton.Content = okText;
            CancelButton.Content = cancelText;
        }

        private void Button_Click_OK(object sender, RoutedEventArgs e)
        {
            IsCancel = false;
            Close();
        }

        private void Button_Click_Cancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

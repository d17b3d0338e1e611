using System.Windows;
using System.Windows.Controls;

namespace PsfTooling
{
    /// <summary>
    /// Interaction logic for FlowDocumentHelp.xaml
    /// </summary>
    public partial class FlowDocumentHelp : Window
    {
        public FlowDocumentHelp(string title, string subtitle, RichTextBox box)
        {
            InitializeComponent();

            Title = title;
            HelpTitle.Text = title;
            HelpSubtitle.Text = subtitle;
            // The caller's box is shown as given; it scrolls when the text is longer than the window.
            box.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            HelpBox.Content = box;
        }

        private void Button_Click_Close(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

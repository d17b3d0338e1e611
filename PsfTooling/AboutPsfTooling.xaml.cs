/*
 * Shows an About window with the program title, the running assembly's version and an embedded
 * portrait; the button closes it and hyperlinks open through the shell.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;

namespace PsfTooling
{
    /// <summary>
    /// Interaction logic for AboutPsfTooling.xaml
    /// </summary>
    public partial class AboutPsfTooling : Window
    {
        public AboutPsfTooling()
        {
            // The named controls stay null until the XAML is loaded, so this must come first.
            InitializeComponent();

            ProgramTitle.Content = "PsfToolingD";
            // Three trailing spaces pad the version text.
            VersionField.Text = Assembly.GetExecutingAssembly().GetName().Version.ToString() + "   ";
            try
            {

                // Relative pack URI into the PsfTooling assembly's resources; if loading throws,
                // the catch leaves the image empty and the window still opens.
                Uri uri1 = new Uri(@"/PsfTooling;component/Images/Portrait.jpg", UriKind.Relative);
                Tim.Source = new BitmapImage(uri1);
            }
            catch
            {
            }


            
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Passes the link's absolute URI to the shell to open with its default handler.
            Process.Start(e.Uri.AbsoluteUri);
        }


    }
}

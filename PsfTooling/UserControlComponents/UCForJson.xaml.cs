/*
 * Sizes jcScroll to match the grid that raised SizeChanged, and keeps jcfile 30 units narrower so
 * it fits inside.
 */
using System.Windows.Controls;
using System.Windows;

namespace PsfTooling.UserControlComponents
{
    /// <summary>
    /// Interaction logic for UCForJson.xaml
    /// </summary>
    public partial class UCForJson : System.Windows.Controls.UserControl
    {
        public UCForJson()
        {
            InitializeComponent();
        }

        private void Grid_SizeChanged_JsonConfig(object sender, SizeChangedEventArgs e)
        {
            double userWidth = e.NewSize.Width;
            double userHeight = e.NewSize.Height;

            if (userWidth > 0) { jcScroll.Width = userWidth; }
            // For example, a 200-wide grid gives jcfile 170, but at 30 or less nothing is
            // subtracted, so the width can't go negative.
            if (userWidth > 30) { jcfile.Width = userWidth - 30; }
            else { jcfile.Width = userWidth; }
            jcScroll.Height = userHeight;
        }
    }
}

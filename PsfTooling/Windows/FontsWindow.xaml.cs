/*
 * Builds an AppXManifest shared-fonts snippet from a list of font definitions and shows it in a
 * text box; the close button copies that text to the clipboard. The constructor must fill
 * VFS2FolderMapping before building the text, because each font path is made relative through the
 * first mapping whose folder starts the path. Each relative path is then URL-decoded, has &
 * escaped and has doubled backslashes collapsed before it is written into a Font element.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace PsfTooling.Windows
{
    /// <summary>
    /// Interaction logic for FontsWindow.xaml
    /// </summary>
    public partial class FontsWindow : Window
    {
        /// <summary>
        /// Order matters: FindAppropriateFolderMapping takes the first prefix match, so
        /// C:\Windows\Fonts\a.ttf maps through Fonts rather than Windows, because Fonts is added
        /// first.
        /// </summary>
        public List<FolderMap> VFS2FolderMapping = new List<FolderMap>();

        public FontsWindow(List<UserControlComponents.FontDefinition> fonts)
        {
            InitializeComponent();
            InitializeVFSFolderMappings();
            CreateTemplateXML(fonts);
        }

        private void InitializeVFSFolderMappings()
        {
            // Cleared first so that calling this again does not append duplicate entries.
            VFS2FolderMapping.Clear();
            // A 64-bit process gets separate x86 and x64 entries for Program Files and System; any
            // other process gets only the x86 ones.
            if (Environment.Is64BitProcess)
            {
                VFS2FolderMapping.Add(new FolderMap("ProgramFilesx86", Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86)));
                VFS2FolderMapping.Add(new FolderMap("ProgramFilesx64", Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)));
                VFS2FolderMapping.Add(new FolderMap("SystemX86", Environment.GetFolderPath(Environment.SpecialFolder.SystemX86)));
                VFS2FolderMapping.Add(new FolderMap("SystemX64", Environment.GetFolderPath(Environment.SpecialFolder.System)));
            }
            else
            {
                VFS2FolderMapping.Add(new FolderMap("ProgramFilesx86", Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86)));
                VFS2FolderMapping.Add(new FolderMap("SystemX86", Environment.GetFolderPath(Environment.SpecialFolder.SystemX86)));
            }
            VFS2FolderMapping.Add(new FolderMap("Fonts", Environment.GetFolderPath(Environment.SpecialFolder.Fonts)));
            VFS2FolderMapping.Add(new FolderMap("Windows", Environment.GetFolderPath(Environment.SpecialFolder.Windows)));
            VFS2FolderMapping.Add(new FolderMap("LocalAppData", Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)));
            VFS2FolderMapping.Add(new FolderMap("AppData", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)));
            VFS2FolderMapping.Add(new FolderMap("CommonAppData", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)));

            // The first two characters of the Windows folder, such as "C:", match any path on that
            // drive, so this entry, added last, catches whatever the other entries miss there.
            VFS2FolderMapping.Add(new FolderMap("AppVPackageRoot", Environment.GetFolderPath(Environment.SpecialFolder.Windows).Substring(0, 2)));
        }

        private FolderMap FindAppropriateFolderMapping(string filename)
        {
            foreach (FolderMap fm in VFS2FolderMapping)
            {
                // Case-insensitive prefix test made by upper-casing both sides; no match gives
                // null.
                if (filename.ToUpper().StartsWith(fm.Value.ToUpper()))
                    return fm;
            }
            return null;
        }



        /// <summary>
        /// Builds the whole snippet as one string, then replaces FontDetailsText.Text with it;
        /// fonts keep their list order.
        /// </summary>
        private void CreateTemplateXML(List<UserControlComponents.FontDefinition> fonts)
        {
            string newText = NumberIndentations(2) + "<!-- Paste this inside an Application element of the AppXManifest -->\n";
            newText += NumberIndentations(2) + "<!-- Any application will do. -->\n";
            newText += NumberIndentations(2) + "<!-- You may also need to add uap4 to the namesspaces and ignorableNamespaces at the top of the file. -->\n";

            newText += NumberIndentations(2) + "<Extensions>\n";
            newText += NumberIndentations(3) + "<uap4:Extension Category=\"windows.sharedFonts\" >\n";
            newText += NumberIndentations(4) + "<uap4:SharedFonts>\n";
            foreach (UserControlComponents.FontDefinition fd in fonts)
            {
                // First, we are reversing the effect of Main.PrependVFSFileRefPath(string inString)
                // Second, we are reversing the effect of StringTreatment.ConvertStringToHtmlString(string inString)
                string relPath = GetRelativePath(fd.Path);
                // Decoding turns "%20" into a space and also turns "+" into a space. The &
                // escaping comes after decoding so a decoded ampersand stays valid in the
                // attribute, and "\\" then becomes "\".
                newText += NumberIndentations(5) + "<uap4:Font File=\"" + translateHtmlPctToAscii(relPath).Replace(@"\\", @"\") + "\" />\n";
            }
            // By manifest schema, there is at least one REQUIRED subelement of uap4:SharedFonts, and it is elements named "...:Font"
            if (fonts.Count == 0)
            {
                newText += NumberIndentations(5) + "<!--<uap4:Font File=\"VFS\\Fonts\\name.ttf\"/>-->\n";
            }

            newText += NumberIndentations(4) + "</uap4:SharedFonts>\n";
            newText += NumberIndentations(3) + "</uap4:Extension>\n";
            newText += NumberIndentations(2) + "</Extensions>\n";

            this.FontDetailsText.Text = newText;
        }

        /// <summary>
        /// Paths under no mapped folder are returned unchanged.
        /// </summary>
        private string GetRelativePath(string path)
        {
            FolderMap fm = FindAppropriateFolderMapping(path);
            if (fm != null) {
                return fm.MapValueToRelativeKeyPath(path);
            } else return path;            
        }

        /// <summary>
        /// Three spaces per level: count 2 gives six spaces, and count 0 gives "".
        /// </summary>
        private string NumberIndentations(int count)
        {
            string returner = "";
            for(int x = 0; x < count; x++)
                returner += "   ";
            return returner;
        }

        /// <summary>
        /// A clipboard failure is swallowed so the window still closes.
        /// </summary>
        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                Clipboard.SetText(FontDetailsText.Text);
            }
            catch { }
            this.Close();
        }

        private string translateHtmlPctToAscii(string path)
        {
            // source https://www.w3schools.com/tags/ref_urlencode.asp
            return System.Web.HttpUtility.UrlDecode(path).Replace("&", "&amp;");           
        }
    }
}

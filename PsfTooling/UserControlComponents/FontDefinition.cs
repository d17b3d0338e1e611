using System.IO;

namespace PsfTooling.UserControlComponents
{
    public class FontDefinition
    {
        #region PreLoadFile
        /// <summary>
        /// Disk path to a font file for preview panel, could be a pf2, ttf....
        /// </summary>
        public string Path { get; set; }
        /// <summary>
        /// The path is stored exactly as given, with no existence check or normalization.
        /// </summary>
        public FontDefinition(string path)
        {
            Path = path;
        }
        #endregion PreLoadFile
    }

}

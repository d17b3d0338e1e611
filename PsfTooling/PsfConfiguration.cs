using System;
using System.IO;
using System.Xml;

namespace PsfTooling
{
    /// <summary>
    /// The program's options, kept in PsfTooling\Options.xml under local AppData, the folder that
    /// also holds PreScan.xml.
    /// </summary>
    public class PsfConfiguration
    {
        /// <summary>
        /// How many minutes back the scans look for what the installer added.
        /// </summary>
        public int SearchMinutes = 60;
        public string DefRedirBase = "";
        public bool UseAdvancedMode = false;

        string OptionsFile = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\PsfTooling\Options.xml";

        /// <summary>
        /// Loads the saved options; when none were saved (or the file cannot be read) the defaults
        /// stay.
        /// </summary>
        public void ReadOptions()
        {
            try
            {
                if (!File.Exists(OptionsFile))
                    return;
                XmlDocument doc = new XmlDocument() { XmlResolver = null };
                doc.Load(OptionsFile);
                XmlElement options = doc.DocumentElement;
                if (options.HasAttribute("SearchMinutes"))
                    SearchMinutes = int.Parse(options.GetAttribute("SearchMinutes"));
                if (options.HasAttribute("DefRedirBase"))
                    DefRedirBase = options.GetAttribute("DefRedirBase");
                if (options.HasAttribute("UseAdvancedMode"))
                    UseAdvancedMode = bool.Parse(options.GetAttribute("UseAdvancedMode"));
            }
            catch { }
        }

        /// <summary>
        /// Keeps the options where ReadOptions reads them, creating the folder if needed.
        /// </summary>
        public void SaveOptions()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(OptionsFile));
            using (XmlWriter writer = XmlWriter.Create(OptionsFile, new XmlWriterSettings() { Indent = true }))
            {
                writer.WriteStartElement("Options");
                writer.WriteAttributeString("SearchMinutes", SearchMinutes.ToString());
                writer.WriteAttributeString("DefRedirBase", DefRedirBase);
                writer.WriteAttributeString("UseAdvancedMode", UseAdvancedMode.ToString());
                writer.WriteEndElement();
            }
        }
    }

    /// <summary>
    /// A folder that the installation created, a candidate for the package's folder (PVAD).
    /// </summary>
    public class PVAD_PotentialItem
    {
        public string Path;
        public PVAD_PotentialItem(string path)
        {
            Path = path;
        }
    }
}

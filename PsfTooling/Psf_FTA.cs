/*
 * Describes one file type association for a WPF view: a dotted extension with an IsHKLM flag, an
 * open-with PsfProgID list, an optional PsfShell and its own Psf_Configs. Computed properties turn
 * these into bindable values, such as the extension without its first character and Visibility
 * results that collapse empty sections.
 */
using System.Collections.Generic;
using System.Windows;

namespace PsfTooling
{
    public class Psf_FTA
    {
        public bool IsHKLM { get; set; }
        public string DottedExt { get; set; }
        /// <summary>
        /// Drops the first character, so ".txt" gives "txt"; null and "" are returned as they are.
        /// </summary>
        public string ExtNoDot
        {
            get
            {
                if (DottedExt != null && DottedExt.Length > 0)
                    return this.DottedExt.Substring(1);
                else
                    return DottedExt;
            }
        }

        public string Default { get; set; }
        public List<PsfProgID> OpenWithProgId
        {
            get { return _OpenWithProgIDs; }
            set
            {
                _OpenWithProgIDs = value;
            }
        }
        public bool IsProcessedIntoActionList { get; set; } = false;   // Using the flat GetFTA_RegisteredApplicationList ignored RegisteredApplication entries
        public PsfShell Shell { get; set; }
        /// <summary>
        /// Each instance gets its own Psf_Configs, so changing one entry's options leaves other
        /// entries untouched.
        /// </summary>
        public Psf_Configs PsfConfigs = new Psf_Configs();

        private List<PsfProgID> _OpenWithProgIDs = new List<PsfProgID>();

        public Psf_FTA(bool isHKLM, string dottedExt)
        {
            this.IsHKLM = isHKLM;
            this.DottedExt = dottedExt;
        }

        /// <summary>
        /// A null Shell short-circuits to Collapsed; otherwise the result is Visible only when
        /// Shell.Verbs has at least one entry.
        /// </summary>
        public Visibility ShowVerbs
        {
            get
            {
                if (this.Shell != null && Shell.Verbs.Count > 0)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
                
            }
        }

        /// <summary>
        /// Visible only when the open-with list has any entries.
        /// </summary>
        public Visibility ShowProgIDs
        {
            get
            {
                if (this._OpenWithProgIDs.Count > 0) return Visibility.Visible;
                else return Visibility.Collapsed;
            }
        }
    }
}

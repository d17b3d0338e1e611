/*
 * Pairs a file extension with a PsfProgID, an HKLM flag and a flag for whether the extension is
 * listed in the underlying FTA, plus a Psf_Configs that the constructor creates. Read-only
 * properties expose these as strings and Visibility values for a WPF view.
 */
using System.Windows;
using System.Windows.Controls;

namespace PsfTooling
{
    public class Psf_RegisteredApplicationFTA
    {
        public string FileExt { get; set; }
        public PsfProgID ProgId { get; set; }  // Link to the PSF_ProgID of a PSF_FTA
        public bool IsHklm { get; set; }
        public bool IsListedInUnderlyingFTA { get; set; } // If true, we should save PSF parameters to the FTA ProgID nodeblock
        public bool IsProcessedIntoActionList { get; set; } = false;   // Using the flat GetFTA_RegisteredApplicationList ignored RegisteredApplication entries
        public Psf_Configs PsfConfigs { get; set; }

        public Psf_RegisteredApplicationFTA(string fileExt, PsfProgID pid, bool isHklm, bool isListedInUnderlyingFTA)
        {
            this.FileExt = fileExt;
            this.ProgId = pid;
            this.IsHklm = isHklm;
            IsListedInUnderlyingFTA = isListedInUnderlyingFTA;
            PsfConfigs = new Psf_Configs();
        }

        /// <summary>
        /// Checks ProgId, then its Shell, for null before reading Verbs, so an entry missing either
        /// one collapses instead of throwing.
        /// </summary>
        public Visibility ShowVerbs
        {
            get
            {
                if (ProgId != null && ProgId.Shell != null && ProgId.Shell.Verbs.Count > 0)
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
        /// bool.ToString gives "True" or "False", so the view shows that text.
        /// </summary>
        public string IsKeyHklm
        {
            get { return IsHklm.ToString(); }
        }
        public string DisplayIsListedInUnderlyingFTA
        {
            get { return IsListedInUnderlyingFTA.ToString(); }
        }

        /// <summary>
        /// Visible while IsProcessedIntoActionList is false, which is its starting value, and
        /// Collapsed once it is set.
        /// </summary>
        public Visibility IsNotProcessedIntoActionVisibility
        {
            get
            {
                if (!IsProcessedIntoActionList) return Visibility.Visible;
                else return Visibility.Collapsed;
            }
        }
    }
}

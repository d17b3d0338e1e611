/*
 * Pairs a UrlAssociation with a PsfProgID and an HKLM flag, exposing string and Visibility forms
 * of them for a WPF view in the same way as Psf_RegisteredApplicationFTA.
 */
using System.Windows;
using System.Windows.Controls;

namespace PsfTooling
{
    public class Psf_RegisteredApplicationURL
    {
        public UrlAssociation UrlAssociation { get; set; }
        public PsfProgID PsfProgID { get; set; }
        public bool IsHklm { get; set; }
        public bool IsProcessedIntoActionList { get; set; } = false;   // Using the flat GetFTA_RegisteredApplicationList ignored RegisteredApplication entries

        public Psf_RegisteredApplicationURL(UrlAssociation urlAssociation, PsfProgID psfProgID, bool isHkLm)
        {
            this.UrlAssociation = urlAssociation;
            this.PsfProgID = psfProgID;
            this.IsHklm = isHkLm;
        }

        /// <summary>
        /// Collapsed when PsfProgID or its Shell is null or the verb list is empty. The null checks
        /// run left to right, so Verbs is only read on a non-null Shell.
        /// </summary>
        public Visibility ShowVerbs
        {
            get
            {
                if (PsfProgID != null && PsfProgID.Shell != null && PsfProgID.Shell.Verbs.Count > 0)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }

            }
        }

        public string IsKeyHklm
        {
            get { return IsHklm.ToString(); }
        }

        /// <summary>
        /// Visible until IsProcessedIntoActionList is set to true; a new instance starts Visible.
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

/*
 * Records one ProgID with its registry hive flag, shared configs and a PsfShell for its verbs. Its
 * display properties give "true" or "false" text and hide the entry once it has been processed
 * into the action list.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace PsfTooling
{
    public class PsfProgID
    {
        public string Name { get; set; }
        public PsfShell Shell { get; set; }

        public bool IsHklm { get; set; }
        public bool IsProcessedIntoActionList { get; set; } = false;

        public Psf_Configs PsfConfigs { get; set; }
        public PsfProgID(bool isHklm, string name, Psf_Configs psfConfigs)
        {
            IsHklm = isHklm;
            Name = name;
            PsfConfigs = psfConfigs;
            // Shell starts as an empty PsfShell, so Shell.Verbs can be used straight after
            // construction.
            Shell = new PsfShell();
        }

        public string DisplayIsHklm
        {
            get
            {
                if (IsHklm) return "true";
                return "false";
            }
        }


        public Visibility IsNotProcessedIntoActionVisibility
        {
            get
            {
                if (!IsProcessedIntoActionList) return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }
    }
}

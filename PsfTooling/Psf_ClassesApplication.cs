/*
 * Records one registered application by exe name and hive flag, along with an optional PsfShell of
 * verbs and its own fixup configs. Its display properties convert these values for WPF binding.
 */
using System.Windows;

namespace PsfTooling
{
    public class Psf_ClassesApplication
    {
        public bool IsHKLM { get; set; }
        public string ExeName { get; set; }
        public PsfShell Shell { get; set; }
        public bool IsProcessedIntoActionList { get; set; } = false;

        public Psf_Configs PsfConfigs = new Psf_Configs();

        /// <summary>
        /// Shell is not set here and starts null, so ShowVerbs treats a missing shell the same as
        /// one with no verbs.
        /// </summary>
        public Psf_ClassesApplication(bool isHKLM, string exeName)
        {
            IsHKLM = isHKLM;
            ExeName = exeName;
        }

        public string DisplayIsHklm
        {
            get
            {
                // bool.ToString gives capitalised "True" or "False", unlike the lowercase text in
                // PsfProgID.
                return IsHKLM.ToString();
            }
        }

        public Visibility ShowVerbs
        {
            get
            {
                // The null check comes first, so Shell.Verbs is read only when a shell exists.
                if (Shell != null && Shell.Verbs.Count > 0)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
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

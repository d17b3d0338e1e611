using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;

namespace PsfTooling.UserControlComponents
{
    // enum to store what type of control Id this is for
    public enum EverythingTypes
    {
        /// <summary>
        /// Zero is Shortcuts, so an unset value picks Shortcuts, not Error.
        /// </summary>
        Shortcuts,
        Executables,
        FTAs,
        ProgIDs,
        RaFTAs,
        RaURLs,
        Classes,
        Envs,
        Fonts,
        /// <summary>
        /// Error is last, so values ahead of it shift if members are inserted earlier.
        /// </summary>
        Error
    };





}

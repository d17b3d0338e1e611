/*
 * Declares the named values used by the PsfJson structures: format versions, trace output methods
 * and levels, registry hives, access remediations, legacy registry fixup types and known-folder
 * identifiers. Each is int-backed, so values convert directly to and from integers.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace PsfJson
{
    public enum PsfJsonVersion : System.Int32
    {
        Original = 1,
        Feb2019 = 2,
        Oct2019 = 3,
        Nov2019 = 4,
        Feb2020 = 5,
        June2020 = 6,
        August2020 = 7,
        /// <summary>
        /// At 99, Latest orders after every dated version and leaves room for more dated values
        /// below it.
        /// </summary>
        Latest = 99
    }

    public enum JConfig_TraceMethodValues : System.Int32
    {
        /// <summary>
        /// Without explicit values these number from zero, so outputDebugString is 0 and eventlog
        /// is 2.
        /// </summary>
        outputDebugString,
        printf,
        eventlog
    }

    public enum JConfig_TraceValues : System.Int32
    {
        /// <summary>
        /// NOTSPECIFIED is 0, the value an unset field of this type holds by default.
        /// </summary>
        NOTSPECIFIED,
        always,
        ignoreSuccess,
        allFailures,
        unexpectedFailures,
        ignore
    }

    public enum JConfig_FixupConfig_RegLegacyFixups_Remediation_Hives : System.Int32
    {
        /// <summary>
        /// Each Description text matches its member name, so reading the attribute or calling
        /// ToString gives the same string.
        /// </summary>
        [Description("HKCU")]
        HKCU,
        [Description("HKLM")]
        HKLM
    }

    public enum JConfig_FixupConfig_RegLegacyFixups_Remediation_Accesses : int
    {
        [Description("Full2RW")]
        Full2RW,
        [Description("Full2R")]
        Full2R,
        [Description("Full2MaxAllowed")]
        Full2MaxAllowed,
        [Description("RW2R")]
        RW2R,
        [Description("RW2MaxAllowed")]
        RW2MaxAllowed,
        /// <summary>
        /// NotAllowed is set apart at 99; the members above it run from 0 to 4.
        /// </summary>
        [Description("NotAllowed")]
        NotAllowed = 99
    }

    public enum JConfig_FixupConfig_RegLegacyFixups_Types : int
    {
        [Description("ModifyKeyAccess")]
        ModifyKeyAccess,
        [Description("FakeDelete")]
        FakeDelete
    }

    /// <summary>
    /// The following values are inspired by the item values from FOLDERID for known folders (https://msdn.microsoft.com/en-us/library/windows/desktop/dd378457(v=vs.85).aspx#physical_folder_value).
    /// No use is made of the SHGetKnownFolderPath() function, because only those applications initiated by users can make calls to that function (https://msdn.microsoft.com/en-us/library/windows/desktop/bb762188(v=vs.85).aspx#NOTES).
    /// </summary>
    public enum ISTRUCT_KNOWNFOLDERIDs : System.Int32
    {
        System,
        SystemX86,
        ProgramFilesX86,
        ProgramFilesX64,
        ProgramFilesCommonX86,
        ProgramFilesCommonX64,
        Windows,
        ProgramData,
        LocalAppData,
        RoamingAppData
    }
}

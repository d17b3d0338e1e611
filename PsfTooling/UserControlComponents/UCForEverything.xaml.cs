/*
 * Reads the fixup settings chosen in this control and, when Find is clicked, scans for items new
 * or changed within the last ConfigSearchMiniutes minutes: shortcuts, executables under the
 * potential install folders, Classes and RegisteredApplications shell verbs, environment variables
 * and fonts. Setup must run first, because it supplies the search window, the folders that make a
 * command relevant, and the Next button that the search enables. Each found item carries its own
 * snapshot of the current settings and goes into a public per-category list. One row in
 * EverythingResults summarises each list, and its View button opens it. Fonts and environment
 * variables are also filtered against a baseline kept in PreScan.xml.
 */
using IWshRuntimeLibrary;

using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

using PsfTooling.Windows;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;



namespace PsfTooling.UserControlComponents
{
    /// <summary>
    /// Interaction logic for UCForEverything.xaml
    /// </summary>
    public partial class UCForEverything : UserControl
    {
        /// <summary>
        /// Baseline of fonts registered before the install being captured. DetectFonts treats a
        /// font whose path is listed here as old unless its file was created or written inside the
        /// search window. Run_PreScanInUIE or Read_PreScan fill it, and Write_PreScan saves it.
        /// </summary>
        public List<FontDefinition> PreScan_ExistingFonts = new List<FontDefinition>();
        /// <summary>
        /// Baseline of environment variables. EnvVarIsNotInPrescan drops a variable only when an
        /// entry here has the same name, ignoring case, and exactly the same value, so a variable
        /// whose value changed is still reported.
        /// </summary>
        public List<Psf_EnvVar> PreScan_ExistingEnvVars = new List<Psf_EnvVar>();

        /// <summary>
        /// Native key query used only for its last-write-time output, which RegistryKey does not
        /// expose. WasKeyUpdatedWithin passes it the handle from RegOpenKeyEx_DllImport and reads
        /// lpftLastWriteTime as a FILETIME count.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "RegQueryInfoKey", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern int RegQueryInfoKey(UIntPtr hkey, StringBuilder lpClass,
          ref uint lpcbClass, IntPtr lpReserved,
          out uint lpcSubKeys, out uint lpcbMaxSubKeyLen, out uint lpcbMaxClassLen,
          out uint lpcValues, out uint lpcbMaxValueNameLen, out uint lpcbMaxValueLen,
          out uint lpcbSecurityDescriptor, out long lpftLastWriteTime );

        /// <summary>
        /// Opens a key under a predefined root handle by a path relative to that root.
        /// WasKeyUpdatedWithin asks only for query access and closes the handle with RegCloseKey
        /// when the open returned 0.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "RegOpenKeyEx", CharSet = CharSet.Unicode)]
        static extern int RegOpenKeyEx_DllImport(
            UIntPtr hKey,
            string lpSubKey,
            uint ulOptions,
            int samDesired,
            out UIntPtr phkResult);

        /// <summary>
        /// Releases a handle obtained from RegOpenKeyEx_DllImport.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "RegCloseKey")]
        static extern int RegCloseKey(UIntPtr hKey);

        /// <summary>
        /// Summary rows bound to EverythingResultsLV, one per category posted by PostResult. It is
        /// a plain List, so the view only shows added rows or changed counts after ViewRefresh.
        /// </summary>
        List<EverythingResults> EverythingResults = new List<EverythingResults>();
        /// <summary>
        /// Fonts found by the Find search through ProcessFonts4NewUpdated. The Fonts row and
        /// FontsWindow read it, and that row can be opened even when the list is empty.
        /// </summary>
        List<FontDefinition> FontsDetected = new List<FontDefinition>();
        /// <summary>
        /// PVAD folder from Setup, used as the starting folder of both script browse dialogs.
        /// </summary>
        string RememberedPVAD;
        /// <summary>
        /// Candidate install folders from Setup. FindInFolderIfNew scans each one that is not under
        /// the Windows folder, and IsCommandRelevant accepts a command only if it contains one of
        /// these paths. Both loop over this list, so it must be set before Find is clicked.
        /// </summary>
        List<PVAD_PotentialItem> Pvad_PotentialItems;
        /// <summary>
        /// Length of the search window in minutes. It stays at 60 until Setup copies
        /// config.SearchMinutes. Every window in this control is built as this many minutes of
        /// ticks: 60 gives 60 × 600,000,000 = 36,000,000,000 ticks, computed as long because
        /// TicksPerMinute is long.
        /// </summary>
        int ConfigSearchMiniutes = 60;
        PsfJson.PsfJson RememberedJsonConfig;
        /// <summary>
        /// Button handed in by Setup. It is enabled only after a search finishes without an
        /// exception and without rejected script arguments.
        /// </summary>
        Button NextStep_Button;

        //Wonders - a place to hold data which can be passed ItemsSource and then drilled down to the details form

        public List<string> ShortcutNames = new List<string>();
        /// <summary>
        /// Shortcut entries built by AddShortcutsToList, in the order they were added. Its Count
        /// also numbers the PsfLauncher target names, so the order of additions decides those
        /// names.
        /// </summary>
        public List<PsfShortcuts> PsfShortcutsList = new List<PsfShortcuts>();
        /// <summary>
        /// Executables found by FindInFolderIfNew. It holds no two entries with the same path
        /// (ignoring case) and no executable whose file name a shortcut already targets.
        /// </summary>
        public List<PsfExe> PsfExesList = new List<PsfExe>();
        /// <summary>
        /// File type associations from the extension-like Classes keys. Each entry holds only shell
        /// verbs whose command mentions a potential install folder.
        /// </summary>
        public List<Psf_FTA> PsfFtasList = new List<Psf_FTA>();
        /// <summary>
        /// ProgIDs from the other Classes keys, kept unique by name through IsInPsfProgIdList.
        /// </summary>
        public List<PsfProgID> PsfProgIdsList = new List<PsfProgID>();
        /// <summary>
        /// RegisteredApplications FileAssociations entries whose ProgID has at least one relevant
        /// shell verb.
        /// </summary>
        public List<Psf_RegisteredApplicationFTA> Psf_RegisteredApplicationFTAList = new List<Psf_RegisteredApplicationFTA>();
        /// <summary>
        /// RegisteredApplications URLAssociations entries whose ProgID has at least one relevant
        /// shell verb.
        /// </summary>
        public List<Psf_RegisteredApplicationURL> Psf_RegisteredApplicationURLsList = new List<Psf_RegisteredApplicationURL>();
        /// <summary>
        /// Entries under Classes\Applications that changed within the window and have a relevant
        /// Shell verb.
        /// </summary>
        public List<Psf_ClassesApplication> Psf_ClassesApplicationList = new List<Psf_ClassesApplication>();
        /// <summary>
        /// Environment variables from the last scan. Find replaces this list when the EnvVar box is
        /// ticked, and the suggestion box fills it, lists it and then clears it.
        /// </summary>
        public List<Psf_EnvVar> Psf_EnvVarsList = new List<Psf_EnvVar>();

        public string DefaultSelectFolder;

        public UCForEverything()
        {
            // Must come first, because every named control used below is created by it.
            InitializeComponent();

            // Both script detail grids start collapsed, and the Start and End script checkboxes
            // show them.
            Grid_StartScript.Visibility = Visibility.Collapsed;
            Grid_EndScript.Visibility = Visibility.Collapsed;

            ShortcutNames = new List<string>();
            PsfShortcutsList = new List<PsfShortcuts>();

        }

        public void Setup(PsfConfiguration config, bool UsePVAD, string PVAD, List<PVAD_PotentialItem> PVAD_PotentialItems, int SearchMinutes, PsfJson.PsfJson JsonConfig, Button NextStepButton)
        {
            // Must be called before Find or the suggestion box. It supplies the PVAD folder, the
            // potential install folders that the scans loop over, the search window, and the Next
            // button that is enabled once searching ends.
            RememberedPVAD = PVAD;
            DefaultSelectFolder = PVAD;
            Pvad_PotentialItems = PVAD_PotentialItems;
            // The search window comes from config, and every later TimeSpan in this control is
            // built from this value.
            ConfigSearchMiniutes = config.SearchMinutes;
            // Default Start script timeout text. SetPsfConfigsFromUI and AddShortcutsToList parse
            // it with Convert.ToUInt32.
            Timeout_StartScript.Text = "30000";
            FRF_redirectTargetBase.Text = config.DefRedirBase;
            // VFS referencing is ticked exactly when the PVAD is not used.
            UseVFSRef.IsChecked = (UsePVAD ? false : true);
            RememberedJsonConfig = JsonConfig;
            NextStep_Button = NextStepButton;


            // Runs each section's Unchecked handler directly to draw its panel in the disabled
            // style. The handlers ignore sender and e, so null arguments work. These calls only
            // restyle and enable or disable controls, except that InjectTrace_Unchecked also
            // unticks InjectMonitor and hides its reminder.
            InjectTrace_Unchecked(null, null);
            InjectFileRedirection_Unchecked(null, null);
            InjectDynamicLibrary_Unchecked(null, null);
            InjectRegLegacy_Unchecked(null, null);
            InjectEnvVar_Unchecked(null, null);
            InjectWaitForDebugger_Unchecked(null, null);
            InjectScripts_Unchecked(null, null);
        }

        //For PreScan support
        #region PreScan Functions
        public List<FontDefinition> DetectFonts(TimeSpan interval)
        {
            // Reads the per-user and machine Fonts registry keys, each only if that key was
            // written within the interval, and turns every value into a full path. A path is kept
            // if its file was created or written within the interval, or if PreScan_ExistingFonts
            // has no entry for it. An exception outside the per-value handlers ends the method and
            // returns the fonts gathered so far.
            List<FontDefinition> ret = new List<FontDefinition>();
            try
            {
                String userFontKeyPath = @"Software\Microsoft\Windows NT\CurrentVersion\Fonts";
                String machFontKeyPath = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts";
                List<String> stPotentialFonts = new List<string>();

                //Get USER fonts
                if (WasKeyUpdatedWithin(false, userFontKeyPath, interval))
                {
                    // The HKCU values are read only when the key itself changed within the
                    // interval, so a font registered earlier is not found here even if its file is
                    // new.
                    var allFontskey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default);
                    var subFontskey = allFontskey.OpenSubKey(userFontKeyPath);

                    if (subFontskey != null)
                    {
                        var subfontnames = subFontskey.GetValueNames();
                        foreach (var subfontname in subfontnames)
                        {
                            try
                            {
                                // A value that is not a string makes this cast throw. The
                                // per-value catch logs it and moves on to the next name.
                                string stValue = (string)subFontskey.GetValue(subfontname);
                                if (stValue != null && stValue.Length > 0)
                                {
                                    // A value holding a drive path is used as is. A bare file name
                                    // is joined to the Fonts folder, so "x.ttf" becomes the Fonts
                                    // folder path followed by "\x.ttf".
                                    if (stValue.Contains(":\\"))
                                    {
                                        stPotentialFonts.Add(stValue);
                                    }
                                    else
                                    {
                                        stPotentialFonts.Add(Environment.GetFolderPath(Environment.SpecialFolder.Fonts) + "\\" + stValue);
                                    }
                                }
                            }
                            catch (Exception Ex)
                            {
                                Debug.WriteLine("PsfTooling: DetectFonts HKCU registry Exception: " + Ex.Message);
                            }
                        }
                    }
                }
                Debug.WriteLine("PsfTooling: Potential Fonts in HKCU=" + stPotentialFonts.Count.ToString());
                // Remembers how many paths came from HKCU, so the HKLM count can be logged as the
                // difference.
                int icount = stPotentialFonts.Count;

                //Get MACHINE fonts
                if (WasKeyUpdatedWithin(true, machFontKeyPath, interval))
                {
                    // The machine key is handled the same way and appended to the same list. A
                    // font registered in both hives therefore appears twice and can be returned
                    // twice.
                    var allFontskey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
                    var subFontskey = allFontskey.OpenSubKey(machFontKeyPath);

                    if (subFontskey != null)
                    {
                        var subfontnames = subFontskey.GetValueNames();
                        foreach (var subfontname in subfontnames)
                        {
                            try
                            {
                                string stValue = (string)subFontskey.GetValue(subfontname);
                                if (stValue != null && stValue.Length > 0)
                                {
                                    if (stValue.Contains(":\\"))
                                    {
                                        stPotentialFonts.Add(stValue);
                                    }
                                    else
                                    {
                                        stPotentialFonts.Add(Environment.GetFolderPath(Environment.SpecialFolder.Fonts) + "\\" + stValue);
                                    }
                                }
                            }
                            catch (Exception Ex)
                            {
                                Debug.WriteLine("PsfTooling: DetectFonts HKLM registry Exception: " + Ex.Message);
                            }
                        }
                    }
                }
                Debug.WriteLine("PsfTooling: Potential Fonts in HKLM=" + (stPotentialFonts.Count - icount).ToString());

                foreach (var stfileName in stPotentialFonts)
                {
                    DateTime dtCreation = System.IO.File.GetCreationTime(stfileName);
                    DateTime dtWrite = System.IO.File.GetLastWriteTime(stfileName);
                    Debug.WriteLine("PsfTooling: PotentialFont '" + stfileName + "' created " + dtCreation.ToString() + " written " + dtWrite.ToString() + " NotInPreScan=" + FontIsNotInPrescan(stfileName).ToString());

                    // A path passes if its last write or creation is newer than the interval, or
                    // if no baseline entry matches it. With an empty baseline every path passes.
                    // With the interval used by Run_PreScanInUIE, every path also passes the time
                    // test.
                    if (((DateTime.Now - dtWrite < interval)
                        || (DateTime.Now - dtCreation < interval)
                        || FontIsNotInPrescan(stfileName)
                        )
                        )
                    {
                        Debug.WriteLine("PsfTooling: Font '" + stfileName + "' added to list");
                        ret.Add(new FontDefinition(stfileName));
                    }
                }

            }
            catch { }

            return ret;
        }

        /// <summary>
        /// Captures the baseline before an install. With the interval reaching back to
        /// DateTime.MinValue, every registered font and every non-empty environment variable passes
        /// the time checks.
        /// </summary>
        public void Run_PreScanInUIE()
        {
            TimeSpan tsInterval;

            tsInterval = (DateTime.Now - DateTime.MinValue);
            // The clears must happen before the scans, because DetectFonts and
            // ProcessEnvVars4NewUpdated filter against these same lists. Without them,
            // ProcessEnvVars4NewUpdated would drop every unchanged variable already in the old
            // baseline, leaving it out of the new one.
            PreScan_ExistingFonts.Clear();
            PreScan_ExistingEnvVars.Clear();

            PreScan_ExistingFonts = DetectFonts(tsInterval);
            PreScan_ExistingEnvVars = ProcessEnvVars4NewUpdated(tsInterval);
        }

        public void Write_PreScan()
        {
            // Saves the baseline lists as %LocalAppData%\PsfTooling\PreScan.xml, creating the
            // folder if needed and replacing any earlier file. Read_PreScan reads back the same
            // element and attribute names.
            string stPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + @"\PsfTooling";
            DirectoryInfo di = new DirectoryInfo(stPath);

            if (!di.Exists) di.Create();

            // Indented output, each attribute on its own line, and no XML declaration.
            XmlWriterSettings writerSettings = new XmlWriterSettings() { Indent = true, OmitXmlDeclaration = true, NewLineOnAttributes = true };
            using (XmlWriter writer = XmlWriter.Create( stPath + @"\" + "PreScan.xml", writerSettings))
            {
                writer.WriteStartElement("PreScan");

                writer.WriteStartElement("Fonts");
                foreach (var thisFont in PreScan_ExistingFonts)
                {
                    writer.WriteStartElement("Font");
                    writer.WriteAttributeString("Path", thisFont.Path);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                writer.WriteStartElement("EnvVars");
                foreach (var thisEnvVar in PreScan_ExistingEnvVars)
                {
                    writer.WriteStartElement("EnvVar");
                    writer.WriteAttributeString("Name", thisEnvVar.VariableName);
                    writer.WriteAttributeString("Value", thisEnvVar.VariableValue);
                    // bool.ToString writes "True" or "False", and Read_PreScan compares the
                    // upper-cased text with "TRUE".
                    writer.WriteAttributeString("IsSystem", thisEnvVar.WasSystem.ToString());
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                writer.WriteEndElement();
                writer.Flush();
            }

        }

        /// <summary>
        /// Loads PreScan.xml back into the baseline lists. Returns true only if at least one
        /// environment variable was read. A missing or unreadable file, a malformed document, or an
        /// EnvVar without IsSystem makes it return false.
        /// </summary>
        public bool Read_PreScan()
        {
            bool bRet = true;

            try
            {
                string stPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + @"\PsfTooling";
                XmlTextReader textReader = new XmlTextReader(stPath + @"\" + "PreScan.xml");
                // Clearing the resolver stops the reader from fetching external DTDs or entities
                // that the file names.
                textReader.XmlResolver = null;

                if (textReader != null)
                {
                    // The baseline is replaced here before parsing, so a failure partway through
                    // leaves whatever had been read up to that point.
                    PreScan_ExistingFonts = new List<FontDefinition>();
                    PreScan_ExistingEnvVars = new List<Psf_EnvVar>();
                }

                //Read the next line
                while (textReader.Read())
                {
                    switch(textReader.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch(textReader.Name)
                            {
                                case "Fonts":
                                    break;
                                case "EnvVars":
                                    break;
                                case "Font":
                                    string stFontPath = textReader.GetAttribute("Path");
                                    PreScan_ExistingFonts.Add(new FontDefinition(stFontPath));
                                    break;
                                case "EnvVar":
                                    string stName = textReader.GetAttribute("Name");
                                    string stValue = textReader.GetAttribute("Value");
                                    string stIsSystem = textReader.GetAttribute("IsSystem");
                                    bool bIsSystem = false;
                                    // A missing IsSystem attribute gives null, and ToUpper then
                                    // throws into the catch, which returns false.
                                    if (stIsSystem.ToUpper().Equals("TRUE")) bIsSystem = true;
                                    PreScan_ExistingEnvVars.Add(new Psf_EnvVar() { VariableName = stName, VariableValue = stValue, WasSystem = bIsSystem });
                                    break;
                            }
                            break;
                    }
                }
                textReader.Close();
                // Fonts alone do not count as a successful read.
                if (PreScan_ExistingEnvVars.Count == 0) bRet = false;
            }
            catch { bRet = false; }

            return bRet;
        }


        /// <summary>
        /// Case-insensitive full-path match against the baseline. Returns true when nothing
        /// matches, including when the baseline is empty.
        /// </summary>
        bool FontIsNotInPrescan(string name)
        {
            foreach (FontDefinition thisFont in PreScan_ExistingFonts)
            {
                if( thisFont.Path.ToUpper().Equals(name.ToUpper())) return false;
            }
            return true;
        }
        #endregion


        #region Save Config Information

        //For this UC, we need to grab the nextUI configuration data
        public Psf_Configs SetPsfConfigsFromUI()
        {
            // Builds a fresh Psf_Configs from the controls as they are right now. Scanned items
            // call this or copy the same fields, so each item carries the settings in effect when
            // the search ran, not those in place when the item is viewed later.
            Psf_Configs config = new Psf_Configs();

            config.PsfLaunch = PsfLaunch.IsChecked;

            config.UseVFSRef = UseVFSRef.IsChecked;
            config.ApplyAllBitness = ApplyAllBitness.IsChecked;
            config.ForceCWD = ForceCWD.IsChecked;

            config.InjectTrace = InjectTrace.IsChecked;
            config.LaunchWaitForDebugger = LauncherWaitForDebug.IsChecked;

            // Trace sub-options are copied only when tracing is on. Otherwise they keep whatever a
            // new Psf_Configs starts with.
            if (config.InjectTrace == true)
            {
                config.TraceUsesEtw = UseEventLog.IsChecked;
                config.InjectMonitor = InjectMonitor.IsChecked;
                config.TraceWaitForDebugger = Wait4Debugger.IsChecked;
            }

            config.InjectFileRedirection = InjectFileRedirection.IsChecked;
            // The redirection options, including the three text fields, are likewise copied only
            // when redirection is ticked.
            if (config.InjectFileRedirection == true)
            {
                config.FRF_IsExclusion = FRF_IsExclusion.IsChecked;
                config.FRF_IsAllKnownFolders = FRF_IsAllKnownFolders.IsChecked;
                config.FRF_IsAppDataRoaming = FRF_IsAppDataRoaming.IsChecked;
                config.FRF_IsAppDataLocal = FRF_IsAppDataLocal.IsChecked;
                config.FRF_IsGeneral = FRF_IsGeneral.IsChecked;
                config.FRF_IsReadOnly = FRF_IsReadOnly.IsChecked;

                config.FRF_base = FRF_base.Text;
                config.FRF_pattern = FRF_pattern.Text;
                config.FRF_redirectTargetBase = FRF_redirectTargetBase.Text;
            }

            config.InjectDynamicLibrary = InjectDynamicLibrary.IsChecked;

            config.InjectRegLegacy = InjectRegLegacy.IsChecked;
            if (config.InjectRegLegacy == true)
            {
                // Each item of the RegLegacy control is added to this config's own RegLegacyItems
                // list.
                foreach (var thisItem in UC_RegLegacyConfigInstance.ConfigItems)
                {
                    config.RegLegacyItems.Add(thisItem);
                }
            }

            config.InjectEnvVar = InjectEnvVar.IsChecked;
            // Unlike the trace and redirection options, the read-only flag is copied whether or
            // not EnvVar injection is on.
            config.EnvVarIsReadOnly = EnvVar_IsReadOnly.IsChecked;
            config.InjectWaitForDebugger = InjectWaitForDebugger.IsChecked;

            // With scripts off, only InjectScripts is written, and the stop-on-error, bypass and
            // per-script fields keep their constructed values.
            if (InjectScripts.IsChecked == true)
            {
                config.InjectScripts = true;

                if (StopOnScriptError.IsChecked == true) config.StopOnScriptError = true; else config.StopOnScriptError = false;
                if (ExecuteScriptByPassMode.IsChecked == true) config.ExecuteScriptByPassMode = true; else config.ExecuteScriptByPassMode = false;

                if (Check_StartScript.IsChecked == true)
                {
                    config.Inject_StartScript = true;
                    if (RunInVirtualEnvironment_StartScript.IsChecked == true) config.StartScript_RunInVirtualEnvironment = true; else config.StartScript_RunInVirtualEnvironment = false;
                    if (RunOnce_StartScript.IsChecked == true) config.StartScript_RunOnce = true; else config.StartScript_RunOnce = false;
                    config.StartScript_scriptArguments = ScriptArguments_StartScript.Text;
                    config.StartScript_ScriptPath = ScriptPath_StartScript.Text;
                    if (ShowWindow_StartScript.IsChecked == true) config.StartScript_ShowWindow = true; else config.StartScript_ShowWindow = false;

                    if (Wait_StartScript.IsChecked == true)
                    {
                        config.StartScript_Wait = true;

                        try
                        {
                            // A timeout that is empty, non-numeric, negative or above
                            // uint.MaxValue makes this throw. The catch stores 0 and writes "0"
                            // back into the box, so the UI shows the value actually saved.
                            config.StartScript_Timeout = Convert.ToUInt32(Timeout_StartScript.Text);
                        }
                        catch
                        {
                            config.StartScript_Timeout = 0;
                            Timeout_StartScript.Text = "0";
                        }
                    }
                    else config.StartScript_Wait = false;
                }
                else config.Inject_StartScript = false;

                // The end script has no wait or timeout settings; only the start script does.
                if (Check_EndScript.IsChecked == true)
                {
                    config.Inject_EndScript = true;
                    if (RunInVirtualEnvironment_EndScript.IsChecked == true) config.EndScript_RunInVirtualEnvironment = true; else config.EndScript_RunInVirtualEnvironment = false;
                    if (RunOnce_EndScript.IsChecked == true) config.EndScript_RunOnce = true; else config.EndScript_RunOnce = false;
                    config.EndScript_scriptArguments = ScriptArguments_EndScript.Text;
                    config.EndScript_ScriptPath = ScriptPath_EndScript.Text;
                    if (ShowWindow_EndScript.IsChecked == true) config.EndScript_ShowWindow = true; else config.EndScript_ShowWindow = false;
                }
                else config.Inject_EndScript = false;
            }
            else
            { 
                config.InjectScripts = false;
            }
            return config;
        }
        #endregion


        #region perSetting UI Changes
        #region Core Changes
        /// <summary>
        /// Turning on VFS referencing forces All Known Folders on and locks it, and locks the two
        /// AppData options, so redirection covers all known folders.
        /// </summary>
        private void UseVFSRef_Checked(object sender, RoutedEventArgs e)
        {
            // The null checks let this handler run before these controls have been created.
            if (FRF_IsAppDataRoaming != null)
            {
                FRF_IsAppDataRoaming.IsEnabled = false;
            }

            if (FRF_IsAppDataLocal != null)
            {
                FRF_IsAppDataLocal.IsEnabled = false;
            }

            if (FRF_IsAllKnownFolders != null)
            {
                FRF_IsAllKnownFolders.IsChecked = true;
                FRF_IsAllKnownFolders.IsEnabled = false;
            }

        }
        /// <summary>
        /// Unlocks the three options again but leaves All Known Folders ticked as it was.
        /// </summary>
        private void UseVFSRef_Unchecked(object sender, RoutedEventArgs e)
        {
            if (FRF_IsAppDataRoaming != null)
            {
                FRF_IsAppDataRoaming.IsEnabled = true;
            }

            if (FRF_IsAppDataLocal != null)
            {
                FRF_IsAppDataLocal.IsEnabled = true;
            }

            if (FRF_IsAllKnownFolders != null)
            {
                FRF_IsAllKnownFolders.IsEnabled = true;
            }
        }

        private void ApplyAllBitness_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void ApplyAllBitness_Unchecked(object sender, RoutedEventArgs e)
        {
        }
        #endregion


        #region Utility Changes
        #endregion

        #region Optional Changes
        //Defaults done in page 1, so no local setup here
        private void UsePsfLaunch_Checked(object sender, RoutedEventArgs e)
        {
            SetPsfLaunchConfigItemEnablement(true);
        }
        private void UsePsfLaunch_Unchecked(object sender, RoutedEventArgs e)
        {
            SetPsfLaunchConfigItemEnablement(false);
        }

        private void SetPsfLaunchConfigItemEnablement(bool doEnable)
        {
            // EnableBorder changes only brushes, so the controls inside stay enabled. This call
            // only greys or restores the look of the PsfLaunch panel.
            EnableBorder(PsfLaunchConfig, doEnable);
        }
        #endregion

        #region RegLegacy setup
        private void InjectRegLegacy_Checked(object sender, RoutedEventArgs e)
        {
            SetRegLegacyConfigItemEnablement(true);
        }
        private void InjectRegLegacy_Unchecked(object sender, RoutedEventArgs e)
        {
            SetRegLegacyConfigItemEnablement(false);
        }
        private void SetRegLegacyConfigItemEnablement(bool doEnable)
        {
            EnableBorder(RegLegacyConfig, doEnable);
        }
        #endregion
        #region EnvVar Changes
        private void InjectEnvVar_Checked(object sender, RoutedEventArgs e)
        {
            SetEnvVarConfigItemEnablement(true);
        }
        private void InjectEnvVar_Unchecked(object sender, RoutedEventArgs e)
        {
            SetEnvVarConfigItemEnablement(false);
        }

        private void SetEnvVarConfigItemEnablement(bool doEnable)
        {
            EnableBorder(EnvVarConfig, doEnable);
        }
        #endregion

        #region WaitForDebugger
        //Nothing to do but enable and disable the border
        private void InjectWaitForDebugger_Checked(object sender, RoutedEventArgs e)
        {
            SetWaitForDebuggerConfigItemEnablement(true);
        }
        private void InjectWaitForDebugger_Unchecked(object sender, RoutedEventArgs e)
        {
            SetWaitForDebuggerConfigItemEnablement(false);
        }

        private void SetWaitForDebuggerConfigItemEnablement(bool doEnable)
        {
            EnableBorder(WaitForDebuggerConfig, doEnable);
        }
        #endregion

        #region Script Injection
        private void InjectScripts_Checked(object sender, RoutedEventArgs e)
        {
            SetScriptsConfigItemEnablement(true);
        }
        private void InjectScripts_Unchecked(object sender, RoutedEventArgs e)
        {
            SetScriptsConfigItemEnablement(false);
        }

        private void SetScriptsConfigItemEnablement(bool doEnable)
        {
            // Turns the script option boxes and the Start and End checkboxes on or off, and
            // restyles both the border and the grid behind them. The Start and End grids keep
            // their current visibility.
            StopOnScriptError.IsEnabled = doEnable;
            ExecuteScriptByPassMode.IsEnabled = doEnable;

            Check_StartScript.IsEnabled = doEnable;
            Check_EndScript.IsEnabled = doEnable;

            EnableBorder(ScriptsConfig, doEnable);
            EnableBorder(ScriptsConfigGrid, doEnable);
        }

        private void Check_StartScript_Checked(object sender, RoutedEventArgs e)
        {
            Grid_StartScript.Visibility = Visibility.Visible;

        }
        private void Check_StartScript_Unchecked(object sender, RoutedEventArgs e)
        {
            Grid_StartScript.Visibility = Visibility.Collapsed;
        }

        private void Check_EndScript_Checked(object sender, RoutedEventArgs e)
        {
            Grid_EndScript.Visibility = Visibility.Visible;
        }
        private void Check_EndScript_Unchecked(object sender, RoutedEventArgs e)
        {
            Grid_EndScript.Visibility = Visibility.Collapsed;
            // Unticking End script also collapses Generate_EndScript.
            Generate_EndScript.Visibility = Visibility.Collapsed;
        }
        #endregion


        #region EventTracing
        //Required for all trace categories (only one can be active at a time).
        private void InjectTrace_Checked(object sender, RoutedEventArgs e)
        {
            // Makes tracing exclusive: redirection and dynamic library are unticked, and
            // monitoring is ticked with its reminder shown before the trace options are enabled.
            InjectFileRedirection.IsChecked = false;
            InjectFileRedirection.IsChecked = false;
            InjectMonitor.IsChecked = true;
            MonitorReminder.Visibility = Visibility.Visible;
            InjectDynamicLibrary.IsChecked = false;
            SetTraceConfigItemEnablement(true);
        }
        private void InjectTrace_Unchecked(object sender, RoutedEventArgs e)
        {
            // Disables the trace options first, then unticks monitoring and hides the reminder, so
            // no monitor setting stays selected while tracing is off.
            SetTraceConfigItemEnablement(false);
            InjectMonitor.IsChecked = false;
            MonitorReminder.Visibility = Visibility.Hidden;
        }

        private void SetTraceConfigItemEnablement(bool doEnable)
        {
            // Enables or disables the three trace sub-options together and restyles the trace
            // panel.
            UseEventLog.IsEnabled = doEnable;
            InjectMonitor.IsEnabled = doEnable;
            Wait4Debugger.IsEnabled = doEnable;
            EnableBorder(TraceConfig, doEnable);
        }

        private void InjectMonitor_Checked(object sender, RoutedEventArgs e)
        {
            MonitorReminder.Visibility = Visibility.Visible;
        }

        private void InjectMonitor_Unchecked(object sender, RoutedEventArgs e)
        {
            MonitorReminder.Visibility = Visibility.Hidden;
        }

        private void Wait4Debugger_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void Wait4Debugger_Unchecked(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        #region File Redirection Fixups 
        //Tracing and Redir are exclusive, but dont require each other, so I'll turn 'em both off when checking.  User can change.
        private void InjectFileRedirection_Checked(object sender, RoutedEventArgs e)
        {
            // Turning redirection on unticks tracing and greys its options; InjectTrace_Checked
            // does the reverse.
            InjectTrace.IsChecked = false;
            SetTraceConfigItemEnablement(false);

            SetFrfConfigItemEnablement(true);
        }

        private void InjectFileRedirection_Unchecked(object sender, RoutedEventArgs e)
        {
            SetFrfConfigItemEnablement(false);
        }

        private void SetFrfConfigItemEnablement(bool doEnable)
        {
            // Enables the six redirection option boxes together. The base, pattern and target text
            // boxes are not touched here.
            FRF_IsGeneral.IsEnabled = doEnable;
            FRF_IsExclusion.IsEnabled = doEnable;
            FRF_IsAllKnownFolders.IsEnabled = doEnable;
            FRF_IsAppDataRoaming.IsEnabled = doEnable;
            FRF_IsAppDataLocal.IsEnabled = doEnable;
            FRF_IsReadOnly.IsEnabled = doEnable;
            EnableBorder(FRFConfig, doEnable);
        }

        private void FRF_IsAllKnownFolders_Checked(object sender, RoutedEventArgs e)
        {
            // All Known Folders covers both AppData choices, so those two are hidden while it is
            // ticked.
            if (FRF_IsAppDataRoaming != null) FRF_IsAppDataRoaming.Visibility = Visibility.Collapsed;
            if (FRF_IsAppDataLocal != null) FRF_IsAppDataLocal.Visibility = Visibility.Collapsed;
        }

        private void FRF_IsAllKnownFolders_Unchecked(object sender, RoutedEventArgs e)
        {
            // They come back only when VFS referencing is off, because UseVFSRef_Checked otherwise
            // keeps them locked.
            if (UseVFSRef != null && UseVFSRef.IsChecked == false)
            {
                if (FRF_IsAppDataRoaming != null) FRF_IsAppDataRoaming.Visibility = Visibility.Visible;
                if (FRF_IsAppDataLocal != null) FRF_IsAppDataLocal.Visibility = Visibility.Visible;
            }
        }

        #endregion 

        #region Dynamic Library Fixups
        private void InjectDynamicLibrary_Checked(object sender, RoutedEventArgs e)
        {
            // Same exclusion as for redirection: dynamic library unticks tracing and greys its
            // options.
            InjectTrace.IsChecked = false;
            SetTraceConfigItemEnablement(false);

            SetDynamicLibraryConfigItemEnablement(true);
        }

        private void InjectDynamicLibrary_Unchecked(object sender, RoutedEventArgs e)
        {
            SetDynamicLibraryConfigItemEnablement(false);
        }

        private void SetDynamicLibraryConfigItemEnablement(bool doEnable)
        {
            EnableBorder(DynamicLibraryConfig, doEnable);
        }

        #endregion


        #region PsfLauncher: UsePsfLaunch
        private void LauncherWaitForDebug_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void LauncherWaitForDebug_Unchecked(object sender, RoutedEventArgs e)
        {
       }
        #endregion
        #endregion

        #region setup functions to create panels the user can see
        void EnableBorder(Border bord, bool doEnable)
        {
            if (bord != null)
            {
                if (doEnable)
                {
                    // The enabled style is a black border on a light background, and the disabled
                    // style is a dark gray border on a slightly darker background. New brushes are
                    // created on every call, and a null border is ignored.
                    bord.BorderBrush = new SolidColorBrush(Colors.Black);
                    bord.Background = new SolidColorBrush(Color.FromRgb(253, 254, 255));
                }
                else
                {
                    bord.BorderBrush = new SolidColorBrush(Colors.DarkGray);
                    bord.Background = new SolidColorBrush(Color.FromRgb(240, 243, 246));
                }
            }
        }
        void EnableBorder(Grid grid, bool doEnable)
        {
            // The Grid overload has no null check, so the grid passed in must exist.
            if (doEnable)
            {
                grid.Background = new SolidColorBrush(Color.FromRgb(253, 254, 255));
            }
            else
            {
                grid.Background = new SolidColorBrush(Color.FromRgb(240, 243, 246));
            }
        }

        #endregion

        #region Script Injection

        private void Generate_StartScript_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Generate_EndScript_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Browse_StartScriptFile_Click(object sender, RoutedEventArgs e)
        {
            // Lets the user pick a single .ps1 file, starting in the PVAD folder. Cancelling
            // leaves the path box unchanged.
            var dlg = new Microsoft.Win32.OpenFileDialog();

            dlg.Title = "Select the PowerShell file to be used for Start Script.";
            dlg.Filter = "PS1 Files|*.ps1";
            dlg.Multiselect = false;
            dlg.InitialDirectory = RememberedPVAD;

            if (dlg.ShowDialog() == true)
            {
                if (dlg.FileNames.Length == 1)
                {
                    ScriptPath_StartScript.Text = dlg.FileNames[0];
                }
            }
        }


        private void Browse_EndScriptFile_Click(object sender, RoutedEventArgs e)
        {
            // Same dialog as for the start script, writing into the end script path box.
            var dlg = new Microsoft.Win32.OpenFileDialog();

            dlg.Title = "Select the PowerShell file to be used for End Script.";
            dlg.Filter = "PS1 Files|*.ps1";
            dlg.Multiselect = false;
            dlg.InitialDirectory = RememberedPVAD;

            if (dlg.ShowDialog() == true)
            {
                if (dlg.FileNames.Length == 1)
                {
                    ScriptPath_EndScript.Text = dlg.FileNames[0];
                }
            }
        }
        #endregion

        #region perform look for all exe launch related entities

        public void ViewRefresh()
        {
            // Re-reads EverythingResults into the list view. This is needed after rows are added
            // or counts change, because the underlying List raises no change notifications.
            ICollectionView dataView = CollectionViewSource.GetDefaultView(EverythingResults);
            if( dataView != null) dataView.Refresh();
        }

        //If there's a script control to process, must contain proper argument

        #region main search
        private void Button_Click_FindApps(object sender, RoutedEventArgs e)
        {
            // Only the result rows are cleared, not the item lists. Once a search starts the button
            // is disabled and stays disabled, so the search runs once per instance of this control.
            EverythingResults.Clear();

            // The search runs in order: shortcuts, executables, Classes and RegisteredApplications
            // in both hives, environment variables if ticked, then fonts, posting one summary row
            // after each stage. All of it runs on the UI thread inside this try, so an uncaught
            // exception ends the search and adds one EXCEPTION row after the rows already posted.
            try
            {
                // When a script argument is rejected, no search runs and the handler returns with
                // Find and the settings still usable and Apply unchanged, so it can be corrected.
                if ((Check_StartScript.IsChecked == true && MightBeBadPseudo(ScriptArguments_StartScript.Text))
                    || (Check_EndScript.IsChecked == true && MightBeBadPseudo(ScriptArguments_EndScript.Text)))
                {
                    // MightBeBadPseudo flags arguments that mention %MSIX without either accepted
                    // token. Only ticked scripts are checked.
                    MessageBox.Show("Script argument contains incorrect Pseudo-variable. Please correct using one of these:" +
                        "\n\t%MsixPackageRoot%" +
                        "\n\t%MsixWritablePackageRoot%","Script Warning",MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                else
                {
                    // The wait cursor stays until the end of the handler.
                    Mouse.OverrideCursor = Cursors.Wait;
                    (sender as Button).IsEnabled = false;
                    //Scale down the UC so we can click the hidden next button 
                    UC_Config.IsEnabled = false;
                    ScaleTransform newTransform = new ScaleTransform();
                    newTransform.CenterX = .5;
                    newTransform.CenterY = 0;
                    newTransform.ScaleX = .75;
                    newTransform.ScaleY = .6;
                    UC_Config.LayoutTransform = newTransform;
                    // Applies the new layout transform immediately instead of at the next layout
                    // pass.
                    UC_MainGrid.UpdateLayout();

                    //Do restricted search for shortcuts
                    List<String> scList = FindAllNewShortcuts();
                    // Found shortcuts are added as modified entries, neither duplicated nor
                    // removed, so each gets a Modified shortcut that targets a numbered
                    // PsfLauncher.
                    AddShortcutsToList(scList.ToArray(), false, false);
                    PostResult(EverythingTypes.Shortcuts, "Shortcuts found:", PsfShortcutsList.Count, false, false, "");

                    //Find all executables in list of known install folders, skipping windows
                    foreach (var thisPvad in Pvad_PotentialItems)
                    {
                        // Folders under the Windows folder are skipped by a case-insensitive
                        // prefix test. Shortcut targets found above are already in
                        // PsfShortcutsList, and FindInFolderIfNew leaves out executables with
                        // those file names.
                        if (!thisPvad.Path.ToUpper().StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.Windows).ToUpper())) FindInFolderIfNew(thisPvad.Path);
                    }

                    PostResult(EverythingTypes.Executables, "Additional executable files found:", PsfExesList.Count, false, false, "");


                    //Check for software\classes keys
                    TimeSpan tsInterval;
                    // Built from ConfigSearchMiniutes. With 60 minutes, every registry check below
                    // uses a one-hour window.
                    tsInterval = new TimeSpan((ConfigSearchMiniutes * TimeSpan.TicksPerMinute));

                    // Both hives are opened in the 64-bit view. If SOFTWARE\Classes cannot be
                    // opened, the null key makes ProcessClassesKey4NewUpdated throw, and the catch
                    // posts the EXCEPTION row.
                    var baseHklmkey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                    var HkLmSubkey = baseHklmkey.OpenSubKey("SOFTWARE");
                    var Hklmkey = baseHklmkey.OpenSubKey(@"SOFTWARE\Classes");
                    ProcessClassesKey4NewUpdated(true, Hklmkey, tsInterval);
                    // RegisteredApplications is read from the hive's base key because its values
                    // hold paths relative to the hive.
                    ProcessRegisteredApplicationsKey4New(true, baseHklmkey, tsInterval);

                    var baseHkcukey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
                    var HkCuSubkey = baseHkcukey.OpenSubKey("SOFTWARE");
                    var Hkcukey = baseHkcukey.OpenSubKey(@"SOFTWARE\Classes");
                    ProcessClassesKey4NewUpdated(false, Hkcukey, tsInterval);
                    ProcessRegisteredApplicationsKey4New(false, baseHkcukey, tsInterval);

                    // Counts are posted after both hives have been scanned, so each row totals
                    // HKLM and HKCU.
                    PostResult(EverythingTypes.FTAs, "File Type Associations found:", PsfFtasList.Count, false, false, "");
                    PostResult(EverythingTypes.ProgIDs, "ProgIds found:", PsfProgIdsList.Count, false, false, "");
                    PostResult(EverythingTypes.RaFTAs, "Registered Application FTAs found:", Psf_RegisteredApplicationFTAList.Count, false, false, "");
                    PostResult(EverythingTypes.RaURLs, "Registered Application Url Handlers found:", Psf_RegisteredApplicationURLsList.Count, false, false, "");
                    PostResult(EverythingTypes.Classes, "Other Classes found:", Psf_ClassesApplicationList.Count, false, false, "");

                    //EnvVar processing in same routine
                    if (InjectEnvVar.IsChecked==true)
                    {
                        TimeSpan tsInterval2;
                        tsInterval2 = new TimeSpan((ConfigSearchMiniutes * TimeSpan.TicksPerMinute));

                        // Replaces any list that the suggestion box left behind with a fresh scan.
                        Psf_EnvVarsList = ProcessEnvVars4NewUpdated(tsInterval2);
                        string extraNotes = "";
                        if (Psf_EnvVarsList.Count > 0) extraNotes = "Note: You may want to trim this list!";
                        PostResult(EverythingTypes.Envs, "Potential Environemt Variables found:", Psf_EnvVarsList.Count, false, false, extraNotes);
                    }

                    TimeSpan tsInterval3;
                    tsInterval3 = new TimeSpan((ConfigSearchMiniutes * TimeSpan.TicksPerMinute));
                    // Fonts are scanned on every search, using the same window as the registry
                    // checks.
                    ProcessFonts4NewUpdated(tsInterval);

                    string fontNotes = "Note: Informational only; View item to see Manifest syntax.";
                    // The note depends on the count. The Fonts row is posted with alwaysView true,
                    // so it can be opened even when it is empty.
                    if (FontsDetected.Count > 0) fontNotes = "Note: Requires manual AppXManifest changes; View item to copy to clipboard.";
                    PostResult(EverythingTypes.Fonts, "Fonts found:", FontsDetected.Count, false, true, fontNotes);
                }

                // Reached only when no exception was thrown: the suggestion box is locked and the
                // Next button is enabled.
                SuggestionBox.IsEnabled = false;  //Can't go back, so remove suggestion Box to make avail for next panel
                NextStep_Button.IsEnabled = true;

            }
            catch (Exception Ex)
            {
                // The row has a count of 1 and isError true, and the rows already posted stay in
                // the list.
                PostResult(EverythingTypes.Error, "EXCEPTION: " + Ex.Message, 1, true, false,"");
            }
            // Shown after a search whether or not it threw, but not for rejected script arguments,
            // which return before this point.
            EverythingResultsLabel.Visibility = Visibility.Visible;
            EverythingResultsLV.ItemsSource = EverythingResults;
            // After a search has started the button is disabled, so the cursor is restored after a
            // one-second pause that also holds the UI thread.
            if (!(sender as Button).IsEnabled)
            {
                System.Threading.Thread.Sleep(1000);
                Mouse.OverrideCursor = null;
            }
            ViewRefresh();
        }
        #endregion

        #region shortcut search routines

        List<string> FindAllNewShortcuts()
        {
            // Collects recently created files from the common Start Menu, the user Start Menu, the
            // common Desktop and the user Desktop, in that order. Repeats are not removed here,
            // but AddShortcutsToList ignores names it has already seen.
            List<string> ret = new List<string>();
            TimeSpan tsInterval;
            tsInterval = new TimeSpan((ConfigSearchMiniutes * TimeSpan.TicksPerMinute));
            string sCommonStart = Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu);
            string sUserStart = Environment.GetFolderPath(Environment.SpecialFolder.StartMenu);
            string sCommonDesktop = Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory);
            string sUserDesktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);


            Debug.WriteLine("PsfTooling: FindAllNewShortcuts: sCommonStart=" + sCommonStart);
            Debug.WriteLine("PsfTooling: FindAllNewShortcuts: sUserStart=" + sUserStart);
            Debug.WriteLine("PsfTooling: FindAllNewShortcuts: sCommonDesktop=" + sCommonDesktop);
            Debug.WriteLine("PsfTooling: FindAllNewShortcuts: sUserDesktop=" + sUserDesktop);
            Debug.WriteLine("PsfTooling: FindAllNewShortcuts: sProgramFiles=" + Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles));

            List<string> CommonShortCutsList = FindAllNewShortcuts(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu), tsInterval);
            foreach (var ShortCut in CommonShortCutsList)
            {
                ret.Add(ShortCut);
            }
            List<string> UserShortCutsList = FindAllNewShortcuts(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu), tsInterval);
            foreach (var ShortCut in UserShortCutsList)
            {
                ret.Add(ShortCut);
            }
            List<string> CommonDesktopShortCutsList = FindAllNewShortcuts(Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory), tsInterval);
            foreach (var ShortCut in CommonDesktopShortCutsList)
            {
                ret.Add(ShortCut);
            }
            List<string> DesktopShortCutsList = FindAllNewShortcuts(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), tsInterval);
            foreach (var ShortCut in DesktopShortCutsList)
            {
                ret.Add(ShortCut);
            }

            return ret;
        }

        List<string> FindAllNewShortcuts(string baseFolder, TimeSpan ts)
        {
            // Returns an empty list when the folder path is empty or invalid. DirectoryInfo throws
            // for such a path, and the catch keeps the empty list.
            List<string> ShortCutsList = new List<string>();

            try
            {
                DirectoryInfo diBaseFolder = new DirectoryInfo(baseFolder);
                ShortCutsList = FindAllNewShortcutsViaDI(diBaseFolder, ts);
            }
            catch (Exception Ex)
            {
                Debug.WriteLine("PsfTooling: FindAllNewShortcuts: " + Ex.Message);
                string ExMessage = Ex.Message;
            }

            return ShortCutsList;
        }

        List<string> FindAllNewShortcutsViaDI(DirectoryInfo diCurrLevel, TimeSpan ts)
        {
            // Depth-first walk that returns every file, of any extension, in this folder and its
            // subfolders whose creation time falls within ts. A folder's own files come before
            // those of its subfolders.
            List<string> ShortCutList = new List<string>();

            /* If new since date/time, add to list*/
            try
            {
                // A folder that does not exist yields an empty list.
                if (diCurrLevel.Exists)
                {
                    /* List all FILES that are recently created and apply to this folder */
                    try
                    {
                        // A failure while listing files is logged, and the subfolders are still
                        // visited.
                        foreach (var file in diCurrLevel.GetFiles())
                        {
                            try
                            {
                                DateTime CreationDate = file.CreationTime;
                                TimeSpan diffDate = DateTime.Now - CreationDate;
                                // Only creation time is compared, not last write time.
                                if (diffDate < ts)
                                {
                                    ShortCutList.Add(file.FullName);
                                }
                            }
                            catch (Exception Ex)
                            {
                                Debug.WriteLine("PsfTooling: " +
                                    "FindAllNewShortcuts: FileIssue=" + file.FullName);
                                Debug.WriteLine("PsfTooling: " +
                                    "FindAllNewShortcutsViaDI: " + Ex.Message);
                            }
                        }
                    }
                    catch (Exception Ex)
                    {
                        Debug.WriteLine("PsfTooling: " +
                            "FindAllNewShortcuts: FileSIssue in=" + diCurrLevel.FullName);
                        Debug.WriteLine("PsfTooling: " +
                            "FindAllNewShortcutsViaDI: " + Ex.Message);
                        Debug.WriteLine("PsfTooling: " +
                            "FindAllNewShortcutsViaDI: parent=" + (diCurrLevel.Parent?.ToString()));
                    }

                    /* Call this same function for each subdirectory */
                    foreach (var dir in diCurrLevel.EnumerateDirectories())
                    {
                        try
                        {
                            // Each subfolder has its own catch, so one unreadable folder does not
                            // stop its siblings. An exception while enumerating the subfolders
                            // themselves ends at the outer catch, which keeps what was gathered.
                            List<string> MoreShortcuts = FindAllNewShortcutsViaDI(dir, ts);
                            foreach (var sMoreShortcuts in MoreShortcuts)
                            {
                                ShortCutList.Add(sMoreShortcuts);
                            }
                        }
                        catch (Exception Ex)
                        {
                            Debug.WriteLine("PsfTooling: " +
                                "FindAllNewShortcuts: DirIssue=" + dir.FullName);
                            Debug.WriteLine("PsfTooling: " +
                                "FindAllNewShortcutsViaDI: " + Ex.Message);
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                /* This is OK since we got a null directory from Unaccesible Directories */
                Debug.WriteLine("PsfTooling: " +
                    "FindAllNewShortcutsViaDI: Error accessing.FullName=" + diCurrLevel.FullName);
                Debug.WriteLine("PsfTooling: " +
                    "FindAllNewShortcutsViaDI: Error accessing.Name=" + diCurrLevel.Name);
                Debug.WriteLine("PsfTooling: " +
                    "FindAllNewShortcutsViaDI: " + Ex.Message);
            }
            return ShortCutList;
        }

        void AddShortcutsToList(string[] shortlist, bool ForDuplication, bool ForRemoval)
        {
            // Turns each path into a PsfShortcuts entry. With ForRemoval it records the shortcut
            // as removed and drops any existing entry for it. Otherwise it snapshots the current
            // settings, reads the link, and builds either an Added copy (ForDuplication) or a
            // Modified replacement that targets a numbered PsfLauncher. Names stay in
            // ShortcutNames even when the file is missing or processing fails, so a later call
            // skips the same path.
            WshShell shell = new WshShell();

            foreach (string ShortCutName in shortlist)
            {
                // Exact, case-sensitive match against every name seen before.
                bool bShortcutNameInList = false;
                foreach (string item in ShortcutNames)
                {
                    if (item.Equals(ShortCutName))
                    {
                        bShortcutNameInList = true;
                        break;
                    }
                }

                if (!bShortcutNameInList)
                {
                    ShortcutNames.Add(ShortCutName);
                    try
                    {
                        // A path that no longer exists produces no entry but stays in
                        // ShortcutNames.
                        if (System.IO.File.Exists(ShortCutName))
                        {
                            PsfShortcuts psfShortcutItem = new PsfShortcuts();

                            //If removal, populate removed (since this doesn't get processed by the main loop)
                            if (ForRemoval)
                            {

                                // A removed shortcut gets every fixup turned off, both in
                                // PsfConfigs and in the older flat fields, and only Removed
                                // describes it.
                                psfShortcutItem.PsfConfigs.PsfLaunch = false;
                                psfShortcutItem.PsfConfigs.ForceCWD = false;
                                psfShortcutItem.PsfConfigs.InjectTrace = false;
                                psfShortcutItem.PsfConfigs.InjectMonitor = false;
                                psfShortcutItem.PsfConfigs.TraceWaitForDebugger = false;
                                psfShortcutItem.PsfConfigs.InjectFileRedirection = false;
                                psfShortcutItem.PsfConfigs.InjectDynamicLibrary = false;
                                psfShortcutItem.PsfConfigs.InjectEnvVar = false;
                                psfShortcutItem.PsfConfigs.LaunchWaitForDebugger = false;

                                psfShortcutItem.UsePsfLaunch = false;
                                psfShortcutItem.ForceCwdToTargetFolder = false;
                                psfShortcutItem.InjectTrace = false;
                                psfShortcutItem.InjectMonitor = false;
                                psfShortcutItem.InjectFileRedirection = false;
                                psfShortcutItem.InjectDynamicLibrary = false;
                                psfShortcutItem.InjectEnvVarFixup = false;
                                psfShortcutItem.LauncherWaitForDebug = false;

                                psfShortcutItem.Removed = new PsfShortcut();
                                // The link is read through the WSH shell object, and its fields
                                // are copied into Removed.
                                IWshShortcut RemovedShortCut = (IWshShortcut)shell.CreateShortcut(ShortCutName);

                                psfShortcutItem.Removed.Arguments = RemovedShortCut.Arguments;
                                psfShortcutItem.Removed.Description = RemovedShortCut.Description;
                                psfShortcutItem.Removed.FullName = ShortCutName;
                                psfShortcutItem.Removed.Hotkey = RemovedShortCut.Hotkey;
                                psfShortcutItem.Removed.IconLocation = RemovedShortCut.IconLocation;
                                psfShortcutItem.Removed.TargetPath = RemovedShortCut.TargetPath;
                                psfShortcutItem.Removed.WindowStyle = RemovedShortCut.WindowStyle;
                                psfShortcutItem.Removed.WorkingDirectory = RemovedShortCut.WorkingDirectory;

                                psfShortcutItem.PsfUltimateTarget = psfShortcutItem.Removed.TargetPath;
                                psfShortcutItem.PsfUltimateArguments = psfShortcutItem.Removed.Arguments;

                                // If the same path was added earlier as an Existing entry, that
                                // entry is dropped, so the list ends up holding only the removal
                                // record for it.
                                PsfShortcuts RemoveIt = null;
                                //Find the one that matches path so we can remove it since it was already 
                                foreach (var thisPsfShortcutItem in PsfShortcutsList)
                                {
                                    if (thisPsfShortcutItem.Existing != null && thisPsfShortcutItem.Existing.FullName.Equals(psfShortcutItem.Removed.FullName))
                                    {
                                        RemoveIt = thisPsfShortcutItem;
                                        break;
                                    }
                                }
                                if (RemoveIt != null) PsfShortcutsList.Remove(RemoveIt);
                            }
                            else
                            {
                                //PsfLauncher Environment
                                //updated in v2.1.2 to use the config parameters as changed in v5
                                psfShortcutItem.PsfConfigs.PsfLaunch = this.PsfLaunch.IsChecked;
                                // Same snapshot as SetPsfConfigsFromUI, written field by field.
                                // The older flat fields further down are filled from the same
                                // controls.
                                psfShortcutItem.PsfConfigs.UseVFSRef = this.UseVFSRef.IsChecked;
                                psfShortcutItem.PsfConfigs.ForceCWD = this.ForceCWD.IsChecked;
                                psfShortcutItem.PsfConfigs.InjectTrace = this.InjectTrace.IsChecked;
                                psfShortcutItem.PsfConfigs.LaunchWaitForDebugger = this.LauncherWaitForDebug.IsChecked;

                                if (psfShortcutItem.PsfConfigs.InjectTrace == true)
                                {
                                    psfShortcutItem.PsfConfigs.TraceUsesEtw = this.UseEventLog.IsChecked;
                                    psfShortcutItem.PsfConfigs.InjectMonitor = this.InjectMonitor.IsChecked;
                                    psfShortcutItem.PsfConfigs.TraceWaitForDebugger = this.Wait4Debugger.IsChecked;
                                }

                                //Mutually exclusive with above
                                psfShortcutItem.PsfConfigs.InjectFileRedirection = this.InjectFileRedirection.IsChecked;
                                if (psfShortcutItem.PsfConfigs.InjectFileRedirection == true)
                                {
                                    psfShortcutItem.PsfConfigs.FRF_IsExclusion = this.FRF_IsExclusion.IsChecked;
                                    psfShortcutItem.PsfConfigs.FRF_IsAllKnownFolders = this.FRF_IsAllKnownFolders.IsChecked;
                                    psfShortcutItem.PsfConfigs.FRF_IsAppDataLocal = this.FRF_IsAppDataLocal.IsChecked;
                                    psfShortcutItem.PsfConfigs.FRF_IsAppDataRoaming = this.FRF_IsAppDataRoaming.IsChecked;
                                    psfShortcutItem.PsfConfigs.FRF_IsGeneral = this.FRF_IsGeneral.IsChecked;
                                    psfShortcutItem.PsfConfigs.FRF_IsReadOnly = this.FRF_IsReadOnly.IsChecked;

                                    psfShortcutItem.PsfConfigs.FRF_base = this.FRF_base.Text;
                                    psfShortcutItem.PsfConfigs.FRF_pattern = this.FRF_pattern.Text;
                                    psfShortcutItem.PsfConfigs.FRF_redirectTargetBase = this.FRF_redirectTargetBase.Text;
                                }

                                //mutually exclusive with above
                                psfShortcutItem.PsfConfigs.InjectDynamicLibrary = this.InjectDynamicLibrary.IsChecked;

                                psfShortcutItem.PsfConfigs.InjectRegLegacy = this.InjectRegLegacy.IsChecked;
                                if (psfShortcutItem.PsfConfigs.InjectRegLegacy == true)
                                {
                                    foreach (var thisItem in UC_RegLegacyConfigInstance.ConfigItems)
                                    {
                                        psfShortcutItem.PsfConfigs.RegLegacyItems.Add(thisItem);
                                    }
                                }

                                psfShortcutItem.PsfConfigs.InjectEnvVar = this.InjectEnvVar.IsChecked;
                                psfShortcutItem.PsfConfigs.EnvVarIsReadOnly = this.EnvVar_IsReadOnly.IsChecked;
                                psfShortcutItem.PsfConfigs.InjectWaitForDebugger = this.InjectWaitForDebugger.IsChecked;

                                if (InjectScripts.IsChecked == true)
                                {
                                    psfShortcutItem.PsfConfigs.InjectScripts = true;

                                    if (StopOnScriptError.IsChecked == true) psfShortcutItem.PsfConfigs.StopOnScriptError = true; else psfShortcutItem.PsfConfigs.StopOnScriptError = false;
                                    if (ExecuteScriptByPassMode.IsChecked == true) psfShortcutItem.PsfConfigs.ExecuteScriptByPassMode = true; else psfShortcutItem.PsfConfigs.ExecuteScriptByPassMode = false;

                                    if (Check_StartScript.IsChecked == true)
                                    {
                                        psfShortcutItem.PsfConfigs.Inject_StartScript = true;
                                        if (RunInVirtualEnvironment_StartScript.IsChecked == true) psfShortcutItem.PsfConfigs.StartScript_RunInVirtualEnvironment = true; else psfShortcutItem.PsfConfigs.StartScript_RunInVirtualEnvironment = false;
                                        if (RunOnce_StartScript.IsChecked == true) psfShortcutItem.PsfConfigs.StartScript_RunOnce = true; else psfShortcutItem.PsfConfigs.StartScript_RunOnce = false;
                                        psfShortcutItem.PsfConfigs.StartScript_scriptArguments = ScriptArguments_StartScript.Text;
                                        psfShortcutItem.PsfConfigs.StartScript_ScriptPath = ScriptPath_StartScript.Text;
                                        if (ShowWindow_StartScript.IsChecked == true) psfShortcutItem.PsfConfigs.StartScript_ShowWindow = true; else psfShortcutItem.PsfConfigs.StartScript_ShowWindow = false;

                                        if (Wait_StartScript.IsChecked == true)
                                        {
                                            psfShortcutItem.PsfConfigs.StartScript_Wait = true;

                                            try
                                            {
                                                // Same timeout rule as SetPsfConfigsFromUI: bad text
                                                // becomes 0, and the box is set to "0".
                                                psfShortcutItem.PsfConfigs.StartScript_Timeout = Convert.ToUInt32(Timeout_StartScript.Text);
                                            }
                                            catch
                                            {
                                                psfShortcutItem.PsfConfigs.StartScript_Timeout = 0;
                                                Timeout_StartScript.Text = "0";
                                            }
                                        }
                                        else psfShortcutItem.PsfConfigs.StartScript_Wait = false;
                                    }
                                    else psfShortcutItem.PsfConfigs.Inject_StartScript = false;

                                    if (Check_EndScript.IsChecked == true)
                                    {
                                        psfShortcutItem.PsfConfigs.Inject_EndScript = true;
                                        if (RunInVirtualEnvironment_EndScript.IsChecked == true) psfShortcutItem.PsfConfigs.EndScript_RunInVirtualEnvironment = true; else psfShortcutItem.PsfConfigs.EndScript_RunInVirtualEnvironment = false;
                                        if (RunOnce_EndScript.IsChecked == true) psfShortcutItem.PsfConfigs.EndScript_RunOnce = true; else psfShortcutItem.PsfConfigs.EndScript_RunOnce = false;
                                        psfShortcutItem.PsfConfigs.EndScript_scriptArguments = ScriptArguments_EndScript.Text;
                                        psfShortcutItem.PsfConfigs.EndScript_ScriptPath = ScriptPath_EndScript.Text;
                                        if (ShowWindow_EndScript.IsChecked == true) psfShortcutItem.PsfConfigs.EndScript_ShowWindow = true; else psfShortcutItem.PsfConfigs.EndScript_ShowWindow = false;
                                    }
                                    else psfShortcutItem.PsfConfigs.Inject_EndScript = false;
                                }
                                else
                                {
                                    psfShortcutItem.PsfConfigs.InjectScripts = false;
                                }

                                //Old PsfLauncher Version
                                psfShortcutItem.UsePsfLaunch = this.PsfLaunch.IsChecked;
                                // The older flat fields repeat a subset of the settings. Their
                                // trace options are only ETW and monitor, without the trace
                                // debugger wait.
                                psfShortcutItem.ForceCwdToTargetFolder = this.ForceCWD.IsChecked;
                                psfShortcutItem.InjectTrace = this.InjectTrace.IsChecked;
                                psfShortcutItem.LauncherWaitForDebug = this.LauncherWaitForDebug.IsChecked;

                                if (psfShortcutItem.InjectTrace == true)
                                {
                                    psfShortcutItem.TraceUsesEtw = this.UseEventLog.IsChecked;
                                    psfShortcutItem.InjectMonitor = this.InjectMonitor.IsChecked;
                                }

                                //Mutually exclusive with above
                                psfShortcutItem.InjectFileRedirection = this.InjectFileRedirection.IsChecked;
                                if (InjectFileRedirection.IsChecked == true)
                                {
                                    psfShortcutItem.FRF_IsExclusion = this.FRF_IsExclusion.IsChecked;
                                    psfShortcutItem.FRF_IsAllKnownFolders = this.FRF_IsAllKnownFolders.IsChecked;
                                    psfShortcutItem.FRF_IsAppDataLocal = this.FRF_IsAppDataLocal.IsChecked;
                                    psfShortcutItem.FRF_IsAppDataRoaming = this.FRF_IsAppDataRoaming.IsChecked;
                                    psfShortcutItem.FRF_IsGeneral = this.FRF_IsGeneral.IsChecked;
                                    psfShortcutItem.FRF_IsReadOnly = this.FRF_IsReadOnly.IsChecked;

                                    psfShortcutItem.FRF_base = this.FRF_base.Text;
                                    psfShortcutItem.FRF_pattern = this.FRF_pattern.Text;
                                    psfShortcutItem.FRF_redirectTargetBase = this.FRF_redirectTargetBase.Text;
                                }

                                //mutually exclusive with above
                                psfShortcutItem.InjectDynamicLibrary = this.InjectDynamicLibrary.IsChecked;

                                psfShortcutItem.InjectRegLegacy = this.InjectRegLegacy.IsChecked;
                                if (psfShortcutItem.InjectRegLegacy == true)
                                {
                                    foreach (var thisItem in UC_RegLegacyConfigInstance.ConfigItems)
                                    {
                                        psfShortcutItem.RegLegacyItems.Add(thisItem);
                                    }
                                }

                                psfShortcutItem.InjectEnvVarFixup = this.InjectEnvVar.IsChecked;
                                psfShortcutItem.EnvVar_IsReadOnly = this.EnvVar_IsReadOnly.IsChecked;

                                psfShortcutItem.InjectWaitForDebugger = this.InjectWaitForDebugger.IsChecked;

                                // The icon injection option is kept only in the flat fields.
                                psfShortcutItem.InjectIconIntoLauncher = this.FixupIcon.IsChecked;
                                psfShortcutItem.Existing = new PsfShortcut();

                                try
                                {
                                    // Reading the path as a shell link fills Existing from the
                                    // link's own properties. When that fails, the catch builds
                                    // Existing by hand: a .url file keeps its URL as Arguments and
                                    // itself as TargetPath, and any other file becomes its own
                                    // target with the default icon for its extension.
                                    var ShellLib = ((IWshShortcut)shell.CreateShortcut(ShortCutName));
                                    psfShortcutItem.Existing.Arguments = ShellLib.Arguments;
                                    psfShortcutItem.Existing.Description = ShellLib.Description;
                                    psfShortcutItem.Existing.FullName = ShortCutName;
                                    psfShortcutItem.Existing.Hotkey = ShellLib.Hotkey;
                                    psfShortcutItem.Existing.IconLocation = ShellLib.IconLocation;
                                    psfShortcutItem.Existing.TargetPath = ShellLib.TargetPath;
                                    psfShortcutItem.Existing.WindowStyle = ShellLib.WindowStyle;
                                    psfShortcutItem.Existing.WorkingDirectory = ShellLib.WorkingDirectory;
                                }
                                catch
                                {
                                    //Not an internal shortcut, but since they can launch something still, will have to accomodate
                                    Debug.WriteLine("PsfTooling: AddShortcutToList non-shortcut: " + ShortCutName);
                                    if (ShortCutName.ToLower().EndsWith(".url"))
                                    {
                                        var ShellLib = Statics.ReadUrlFile(ShortCutName);
                                        if (ShellLib != null)
                                        {
                                            // For a .url file, Arguments holds the URL from
                                            // ReadUrlFile and the target is the .url file itself.
                                            // If ReadUrlFile returns null, Existing keeps its
                                            // constructed values.
                                            psfShortcutItem.Existing.Arguments = ShellLib.TargetPath;
                                            psfShortcutItem.Existing.Description = "";
                                            psfShortcutItem.Existing.FullName = ShortCutName;
                                            psfShortcutItem.Existing.Hotkey = "";
                                            psfShortcutItem.Existing.IconLocation = (Statics.GetDefaultBrowserIcon());
                                            psfShortcutItem.Existing.TargetPath = ShortCutName;
                                            psfShortcutItem.Existing.WindowStyle = 0;
                                            psfShortcutItem.Existing.WorkingDirectory = "";
                                        }
                                    }
                                    else
                                    {
                                        psfShortcutItem.Existing.Arguments = "";
                                        psfShortcutItem.Existing.Description = "";
                                        psfShortcutItem.Existing.FullName = ShortCutName;
                                        psfShortcutItem.Existing.Hotkey = "";
                                        // The extension is everything from the last dot, such as
                                        // ".pdf" for "C:\Docs\a.pdf". A name with no dot makes
                                        // Substring(-1) throw, and the outer catch skips the
                                        // entry.
                                        psfShortcutItem.Existing.IconLocation = (Statics.GetDefaultIconForExt(ShortCutName.Substring(ShortCutName.LastIndexOf('.'))));
                                        psfShortcutItem.Existing.TargetPath = ShortCutName;
                                        psfShortcutItem.Existing.WindowStyle = 0;
                                        psfShortcutItem.Existing.WorkingDirectory = "";
                                    }

                                }

                                string sTargetPath = psfShortcutItem.Existing.TargetPath;
                                string sWorkingDir = psfShortcutItem.Existing.WorkingDirectory;
                                string sIconLocation = psfShortcutItem.Existing.IconLocation;

                                // With no working directory, the target's folder is used, so
                                // "C:\App\bin\a.exe" gives "C:\App\bin". A target without a
                                // backslash makes this Substring throw into the outer catch.
                                if (sWorkingDir == null || sWorkingDir.Length == 0) sWorkingDir = sTargetPath.Substring(0, sTargetPath.LastIndexOf("\\"));
                                psfShortcutItem.PsfComponentTargetDir = sWorkingDir;

                                //System32 on a 64-bit system, targets Wow64, so must cheat if we can get it to fix it.
                                //Flaw: You cant get to it this way if AppVDown32On64 is set, but cant detect it anyway
                                if (!System.IO.File.Exists(sTargetPath))
                                {
                                    // Only when the target file is missing: a target under the
                                    // system folder is retried under C:\Windows\SysWOW64 by
                                    // replacing its first 19 characters. If that file exists, the
                                    // working directory and icon get the same swap when they also
                                    // start with the system folder.
                                    if (sTargetPath.ToUpper().StartsWith(System.Environment.GetFolderPath(System.Environment.SpecialFolder.System).ToUpper())
                                        && sTargetPath.Length > 19)		//Handle any subdirectories
                                    {
                                        string sTemp = @"C:\Windows\SysWOW64" + sTargetPath.Substring(19);
                                        if (System.IO.File.Exists(sTemp))
                                        {
                                            sTargetPath = sTemp;
                                            if (sWorkingDir.ToUpper().StartsWith(System.Environment.GetFolderPath(System.Environment.SpecialFolder.System).ToUpper())) sWorkingDir = @"C:\Windows\SysWOW64" + sWorkingDir.Substring(19);
                                            if (sIconLocation.ToUpper().StartsWith(System.Environment.GetFolderPath(System.Environment.SpecialFolder.System).ToUpper())) sIconLocation = @"C:\Windows\SysWOW64" + sIconLocation.Substring(19);
                                        }
                                    }
                                }

                                if (psfShortcutItem.PsfConfigs.InjectScripts == true)
                                {
                                    if (psfShortcutItem.PsfConfigs.Inject_StartScript == true)
                                    {
                                        //New Methodology = no modification
                                        psfShortcutItem.PsfConfigs.StartScript_ScriptPath = psfShortcutItem.PsfConfigs.StartScript_ScriptPath;
                                    }
                                    if (psfShortcutItem.PsfConfigs.Inject_EndScript == true)
                                    {
                                        //New Methodology = no modification
                                        psfShortcutItem.PsfConfigs.EndScript_ScriptPath = psfShortcutItem.PsfConfigs.EndScript_ScriptPath;
                                    }
                                }

                                //Since we want to be able to undo the changes, create duplicate objects

                                if (ForDuplication)
                                {
                                    // Duplication keeps the original link and describes a new one
                                    // beside it, with "_Fixed" before the extension, so "App.lnk"
                                    // becomes "App_Fixed.lnk". Its target is the original target's
                                    // folder plus "PsfLauncher" and PsfShortcutsList.Count + 1, so
                                    // with two entries already listed it is "PsfLauncher3.exe".
                                    if (psfShortcutItem.Existing != null && psfShortcutItem.Added == null)
                                    {
                                        psfShortcutItem.Added = new PsfShortcut();
                                        psfShortcutItem.Added.FullName = psfShortcutItem.Existing.FullName.Substring(0, psfShortcutItem.Existing.FullName.LastIndexOf('.')) + "_Fixed" + psfShortcutItem.Existing.FullName.Substring(psfShortcutItem.Existing.FullName.LastIndexOf('.'));

                                        psfShortcutItem.Added.Arguments = psfShortcutItem.Existing.Arguments;
                                        psfShortcutItem.Added.LauncherWaitForDebug = psfShortcutItem.LauncherWaitForDebug; //v4.2.2
                                        // Non-empty arguments are marked with
                                        // ArgumentsWillBeMigrated, because the new link targets
                                        // the launcher instead of the original executable.
                                        if (psfShortcutItem.Added.Arguments != null && psfShortcutItem.Added.Arguments.Length > 0)
                                        {
                                            psfShortcutItem.Added.ArgumentsWillBeMigrated = true;
                                        }
                                        psfShortcutItem.Added.Description = psfShortcutItem.Existing.Description;
                                        // A location starting with a comma holds only an icon
                                        // index, so it is joined to the real target: ",2" gives
                                        // "C:\App\a.exe,2", and ",0" gives the bare target. Any
                                        // other location is used as it stands after the SysWOW64
                                        // swap. A null location falls back to the target.
                                        if (psfShortcutItem.Existing.IconLocation != null)
                                        {
                                            if (psfShortcutItem.Existing.IconLocation.StartsWith(","))
                                            {
                                                if (!psfShortcutItem.Existing.IconLocation.Equals(",0")) psfShortcutItem.Added.IconLocation = sTargetPath + psfShortcutItem.Existing.IconLocation;
                                                else psfShortcutItem.Added.IconLocation = sTargetPath;
                                            }
                                            else
                                                psfShortcutItem.Added.IconLocation = sIconLocation;
                                        }
                                        else
                                        {
                                            psfShortcutItem.Added.IconLocation = sTargetPath;
                                        }
                                        //sTargetPath will start with POI, and change to PsfLauncher
                                        psfShortcutItem.Added.TargetPath = sTargetPath.Substring(0, sTargetPath.LastIndexOf('\\') + 1) + "PsfLauncher" + (PsfShortcutsList.Count + 1).ToString() + ".exe";
                                        psfShortcutItem.Added.WindowStyle = psfShortcutItem.Existing.WindowStyle;
                                        psfShortcutItem.Added.WorkingDirectory = sWorkingDir;

                                        //ScriptStuff
                                        if (InjectScripts.IsChecked == true)
                                        {
                                            // Script settings are read again from the controls,
                                            // but the script paths come from PsfConfigs, which was
                                            // filled above.
                                            psfShortcutItem.Added.InjectScripts = true;

                                            if (StopOnScriptError.IsChecked == true) psfShortcutItem.Added.StopOnScriptError = true; else psfShortcutItem.Added.StopOnScriptError = false;
                                            if (ExecuteScriptByPassMode.IsChecked == true) psfShortcutItem.Added.ExecuteScriptByPassMode = true; else psfShortcutItem.Added.ExecuteScriptByPassMode = false;

                                            if (Check_StartScript.IsChecked == true)
                                            {
                                                psfShortcutItem.Added.Inject_StartScript = true;
                                                if (RunInVirtualEnvironment_StartScript.IsChecked == true) psfShortcutItem.Added.StartScript_RunInVirtualEnvironment = true; else psfShortcutItem.Added.StartScript_RunInVirtualEnvironment = false;
                                                if (RunOnce_StartScript.IsChecked == true) psfShortcutItem.Added.StartScript_RunOnce = true; else psfShortcutItem.Added.StartScript_RunOnce = false;
                                                psfShortcutItem.Added.StartScript_scriptArguments = ScriptArguments_StartScript.Text;
                                                psfShortcutItem.Added.StartScript_ScriptPath = psfShortcutItem.PsfConfigs.StartScript_ScriptPath;
                                                if (ShowWindow_StartScript.IsChecked == true) psfShortcutItem.Added.StartScript_ShowWindow = true; else psfShortcutItem.Added.StartScript_ShowWindow = false;

                                                if (Wait_StartScript.IsChecked == true)
                                                {
                                                    psfShortcutItem.Added.StartScript_Wait = true;

                                                    try
                                                    {
                                                        psfShortcutItem.Added.StartScript_Timeout = Convert.ToUInt32(Timeout_StartScript.Text);
                                                    }
                                                    catch
                                                    {
                                                        psfShortcutItem.Added.StartScript_Timeout = 0;
                                                        Timeout_StartScript.Text = "0";
                                                    }
                                                }
                                                else psfShortcutItem.Added.StartScript_Wait = false;
                                            }
                                            else psfShortcutItem.Added.Inject_StartScript = false;

                                            if (Check_EndScript.IsChecked == true)
                                            {
                                                psfShortcutItem.Added.Inject_EndScript = true;
                                                if (RunInVirtualEnvironment_EndScript.IsChecked == true) psfShortcutItem.Added.EndScript_RunInVirtualEnvironment = true; else psfShortcutItem.Added.EndScript_RunInVirtualEnvironment = false;
                                                if (RunOnce_EndScript.IsChecked == true) psfShortcutItem.Added.EndScript_RunOnce = true; else psfShortcutItem.Added.EndScript_RunOnce = false;
                                                psfShortcutItem.Added.EndScript_scriptArguments = ScriptArguments_EndScript.Text;
                                                psfShortcutItem.Added.EndScript_ScriptPath = psfShortcutItem.PsfConfigs.EndScript_ScriptPath;
                                                if (ShowWindow_EndScript.IsChecked == true) psfShortcutItem.Added.EndScript_ShowWindow = true; else psfShortcutItem.Added.EndScript_ShowWindow = false;
                                            }
                                            else psfShortcutItem.Added.Inject_EndScript = false;
                                        }
                                        else psfShortcutItem.Added.InjectScripts = false;

                                    }
                                }
                                else
                                {
                                    // Without duplication, the entry describes the existing
                                    // shortcut replaced in place by a Modified one. For .lnk files
                                    // the Modified one keeps the same FullName.
                                    if (psfShortcutItem.Existing != null && psfShortcutItem.Modified == null)
                                    {
                                        psfShortcutItem.Modified = new PsfShortcut();
                                        psfShortcutItem.Modified.FullName = psfShortcutItem.Existing.FullName;
                                        psfShortcutItem.Modified.Arguments = psfShortcutItem.Existing.Arguments;
                                        psfShortcutItem.Modified.LauncherWaitForDebug = psfShortcutItem.LauncherWaitForDebug; //v4.2.2

                                        if (psfShortcutItem.Modified.FullName.ToLower().EndsWith(".lnk"))
                                        {
                                            if (psfShortcutItem.Modified.Arguments != null && psfShortcutItem.Modified.Arguments.Length > 0)
                                            {
                                                psfShortcutItem.Modified.ArgumentsWillBeMigrated = true;
                                            }
                                            psfShortcutItem.Modified.Description = psfShortcutItem.Existing.Description;
                                        }
                                        else if (psfShortcutItem.Modified.FullName.ToLower().EndsWith(".url"))
                                        {
                                            // A .url file gets a new link beside it: "Site.url"
                                            // becomes "Site.url.lnk", with no arguments and the
                                            // migration flag set.
                                            psfShortcutItem.Modified.FullName += ".lnk";
                                            psfShortcutItem.Modified.Description = "Link to url file for shell launch using local FTA.";  //v4.2.2
                                            psfShortcutItem.Modified.Arguments = "";
                                            psfShortcutItem.Modified.ArgumentsWillBeMigrated = true; //Changed nature of url to not automatically users browser
                                        }
                                        else
                                        {
                                            // Any other file also gets a ".lnk" beside it. Its
                                            // arguments are the file path in double quotes, a
                                            // space, then the old arguments, so they end in a
                                            // space when there were none.
                                            psfShortcutItem.Modified.FullName += ".lnk";
                                            psfShortcutItem.Modified.Description = "Link to file for shell launch using local FTA.";
                                            psfShortcutItem.Modified.Arguments = "\"" + psfShortcutItem.Existing.FullName + "\" " + psfShortcutItem.Existing.Arguments;
                                            psfShortcutItem.Modified.ArgumentsWillBeMigrated = true;
                                        }

                                        // Same icon rule as for the Added shortcut.
                                        if (psfShortcutItem.Existing.IconLocation != null)
                                        {
                                            if (psfShortcutItem.Existing.IconLocation.StartsWith(","))
                                            {
                                                if (!psfShortcutItem.Existing.IconLocation.Equals(",0")) psfShortcutItem.Modified.IconLocation = sTargetPath + psfShortcutItem.Existing.IconLocation;
                                                else psfShortcutItem.Modified.IconLocation = sTargetPath;
                                            }
                                            else
                                                psfShortcutItem.Modified.IconLocation = sIconLocation;
                                        }
                                        else
                                        {
                                            psfShortcutItem.Modified.IconLocation = sTargetPath;
                                        }

                                        //Synthetic shortcuts, like .url files which would otherwise be shell-launched, cause a problem here ... so I need to find the PowerShell.exe, and if so, dig in the arguments for Target Directory instead
                                        if (sTargetPath.ToLower().EndsWith(@"\powershell.exe") && psfShortcutItem.Existing.Arguments.Contains("-File"))
                                        {
                                            // For a PowerShell target run with -File, the script's
                                            // folder (the text before the last backslash of the
                                            // .ps1 path) becomes the launcher folder, the working
                                            // directory and PsfComponentTargetDir, replacing the
                                            // working directory chosen earlier.
                                            string sPs1Targetted = Statics.FindTargetPs1File(psfShortcutItem.Existing.Arguments);
                                            string sTargetDir = sPs1Targetted.Substring(0, sPs1Targetted.LastIndexOf('\\'));

                                            psfShortcutItem.Modified.TargetPath = sTargetDir + @"\PsfLauncher" + (PsfShortcutsList.Count + 1).ToString() + ".exe";
                                            psfShortcutItem.Modified.WorkingDirectory = sTargetDir;
                                            psfShortcutItem.PsfComponentTargetDir = sTargetDir;
                                        }
                                        else
                                        {
                                            // Otherwise the launcher sits in the target's folder
                                            // and is numbered the same way as for Added, from
                                            // PsfShortcutsList.Count + 1.
                                            psfShortcutItem.Modified.TargetPath = sTargetPath.Substring(0, sTargetPath.LastIndexOf('\\') + 1) + "PsfLauncher" + (PsfShortcutsList.Count + 1).ToString() + ".exe";
                                            psfShortcutItem.Modified.WorkingDirectory = sWorkingDir;
                                        }
                                        psfShortcutItem.Modified.WindowStyle = psfShortcutItem.Existing.WindowStyle;

                                        if (InjectScripts.IsChecked == true)
                                        {
                                            psfShortcutItem.Modified.InjectScripts = true;

                                            if (StopOnScriptError.IsChecked == true) psfShortcutItem.Modified.StopOnScriptError = true; else psfShortcutItem.Modified.StopOnScriptError = false;
                                            if (ExecuteScriptByPassMode.IsChecked == true) psfShortcutItem.Modified.ExecuteScriptByPassMode = true; else psfShortcutItem.Modified.ExecuteScriptByPassMode = false;

                                            if (Check_StartScript.IsChecked == true)
                                            {
                                                psfShortcutItem.Modified.Inject_StartScript = true;
                                                if (RunInVirtualEnvironment_StartScript.IsChecked == true) psfShortcutItem.Modified.StartScript_RunInVirtualEnvironment = true; else psfShortcutItem.Modified.StartScript_RunInVirtualEnvironment = false;
                                                if (RunOnce_StartScript.IsChecked == true) psfShortcutItem.Modified.StartScript_RunOnce = true; else psfShortcutItem.Modified.StartScript_RunOnce = false;
                                                psfShortcutItem.Modified.StartScript_scriptArguments = ScriptArguments_StartScript.Text;
                                                psfShortcutItem.Modified.StartScript_ScriptPath = psfShortcutItem.PsfConfigs.StartScript_ScriptPath;
                                                if (ShowWindow_StartScript.IsChecked == true) psfShortcutItem.Modified.StartScript_ShowWindow = true; else psfShortcutItem.Modified.StartScript_ShowWindow = false;

                                                if (Wait_StartScript.IsChecked == true)
                                                {
                                                    psfShortcutItem.Modified.StartScript_Wait = true;

                                                    try
                                                    {
                                                        psfShortcutItem.Modified.StartScript_Timeout = Convert.ToUInt32(Timeout_StartScript.Text);
                                                    }
                                                    catch
                                                    {
                                                        psfShortcutItem.Modified.StartScript_Timeout = 0;
                                                        Timeout_StartScript.Text = "0";
                                                    }
                                                }
                                                else psfShortcutItem.Modified.StartScript_Wait = false;
                                            }
                                            else psfShortcutItem.Modified.Inject_StartScript = false;

                                            if (Check_EndScript.IsChecked == true)
                                            {
                                                psfShortcutItem.Modified.Inject_EndScript = true;
                                                if (RunInVirtualEnvironment_EndScript.IsChecked == true) psfShortcutItem.Modified.EndScript_RunInVirtualEnvironment = true; else psfShortcutItem.Modified.EndScript_RunInVirtualEnvironment = false;
                                                if (RunOnce_EndScript.IsChecked == true) psfShortcutItem.Modified.EndScript_RunOnce = true; else psfShortcutItem.Modified.EndScript_RunOnce = false;
                                                psfShortcutItem.Modified.EndScript_scriptArguments = ScriptArguments_EndScript.Text;
                                                psfShortcutItem.Modified.EndScript_ScriptPath = psfShortcutItem.PsfConfigs.EndScript_ScriptPath;
                                                if (ShowWindow_EndScript.IsChecked == true) psfShortcutItem.Modified.EndScript_ShowWindow = true; else psfShortcutItem.Modified.EndScript_ShowWindow = false;
                                            }
                                            else psfShortcutItem.Modified.Inject_EndScript = false;
                                        }
                                        else psfShortcutItem.Modified.InjectScripts = false;
                                    }
                                }


                                // The ultimate target comes from the entry's
                                // GetUltimateTargetFullPath property, and its extension decides
                                // ApplyAllBitness below.
                                psfShortcutItem.PsfUltimateTarget = psfShortcutItem.GetUltimateTargetFullPath;
                                psfShortcutItem.PsfUltimateArguments = psfShortcutItem.Existing.Arguments;

                                //Known command processsors - set ApplyAllBitness
                                if ((psfShortcutItem.PsfUltimateTarget.ToLower().EndsWith(".cmd")) || (psfShortcutItem.PsfUltimateTarget.ToLower().EndsWith(".bat")))
                                {
                                    // Both branches set ApplyAllBitness, so every target that does
                                    // not end in .exe gets it, including .cmd and .bat. An .exe
                                    // target keeps the value from the snapshot.
                                    psfShortcutItem.PsfConfigs.ApplyAllBitness = true;

                                }
                                else if (!psfShortcutItem.PsfUltimateTarget.ToLower().EndsWith(".exe"))
                                {
                                    psfShortcutItem.PsfConfigs.ApplyAllBitness = true;
                                }

                            }
                            // Removal entries and normal entries are both added here, but only for
                            // files that exist.
                            PsfShortcutsList.Add(psfShortcutItem);
                        }
                    }
                    catch (Exception Ex)
                    {
                        // Any failure while building the entry skips it, and its name stays in
                        // ShortcutNames.
                        Debug.WriteLine("PsfTooling: AddShortcutToList exception: " + Ex.Message);
                        string ExMessage = Ex.Message;
                    }
                }
            }
        }

        #endregion

        #region exe search routines

        void FindInFolderIfNew(string path)
        {
            // Recursively adds .exe files whose last access time falls within the window. One try
            // covers both loops, so a failure while listing a folder's files skips that folder's
            // remaining files and all its subfolders. A failure on a single file skips only that
            // file.
            try
            {
                //Find all the executables NOT in windows or system dir
                //This was my BIG Mistake - finding a zillion exes in system32 and yada yada.  See next function for why.
                foreach (var exe in Directory.EnumerateFiles(path, "*.exe"))
                {
                    try
                    {
                        DateTime dtLastAccess = System.IO.File.GetLastAccessTime(exe);
                        // The window is rebuilt for each file from ConfigSearchMiniutes. Last
                        // access time is used, not creation or write time.
                        TimeSpan ts = new TimeSpan((ConfigSearchMiniutes * TimeSpan.TicksPerMinute));
                        if (DateTime.Now - dtLastAccess < ts)
                        {
                            // The entry, including its settings snapshot, is built before the
                            // duplicate checks and is discarded if either check rejects it.
                            PsfExe tempPsfExe = CreatePsfPfe(exe);
                            bool bAddIt = true;
                            foreach (var thisTempExe in PsfExesList)
                            {
                                // First check: the same full path as a listed executable, ignoring
                                // case.
                                if (thisTempExe.ExeFilePathName.ToUpper().Equals(tempPsfExe.ExeFilePathName.ToUpper()))
                                {
                                    bAddIt = false;
                                    break;
                                }
                            }
                            if (bAddIt)
                            {
                                foreach (var thisShortcutItem in PsfShortcutsList)
                                {
                                    // Second check: the file name alone matches the executable a
                                    // shortcut ultimately targets, so a same-named executable in
                                    // another folder is left out too.
                                    if (tempPsfExe.GetExeJustFilename.ToUpper().Equals(thisShortcutItem.GetUltimateTargetExe.ToUpper()))
                                    {
                                        bAddIt = false;
                                        break;
                                    }
                                }
                            }

                            if (bAddIt) PsfExesList.Add(tempPsfExe);
                        }
                    }
                    catch { }
                }
                //Do Full recursion of subfolders
                foreach (var thisFolder in Directory.EnumerateDirectories(path))
                {
                    FindInFolderIfNew(thisFolder);
                }
            }
            catch
            {
            }
        }

        PsfExe CreatePsfPfe(string filename)
        {
            // Builds an executable entry from the settings snapshot, then turns PsfLaunch and
            // script injection off, so these entries use neither the launcher nor scripts. The
            // older flat fields are filled again straight from the controls.
            PsfExe psfExe = new PsfExe(filename);

            psfExe.Added = true;
            psfExe.Deleted = false;
            psfExe.PsfConfigs = SetPsfConfigsFromUI();

            //ExeProcessing - we don't allow movement via PsfLauncher - users can edit after/if necessary

            //THIS IS AN ISSUE - IF USEVFSREF IS SET, THE FOLLOWING CAUSES PROBLEMS LIKE POSHDOCKER NOT USING THE PVAD FOLDER
            //I added a check below based on that, and it's better, but perhaps this won't be necessary for the EXEs that are getting hit
            //with the fine net of this routine.

            psfExe.PsfConfigs.PsfLaunch = false;
            psfExe.PsfConfigs.InjectScripts = false;

            psfExe.UsePsfLaunch = psfExe.PsfConfigs.PsfLaunch;
            // The "== true ? true : false" form turns a null check state into false.
            psfExe.InjectTrace = InjectTrace.IsChecked == true ? true : false;
            // ETW is copied even when tracing is off, while monitoring is copied only when tracing
            // is on.
            psfExe.TraceUsesETW = UseEventLog.IsChecked == true ? true : false;
            if (psfExe.InjectTrace == true)
                psfExe.InjectMonitor = InjectMonitor.IsChecked == true ? true : false;

            psfExe.InjectFileRedirection = InjectFileRedirection.IsChecked == true ? true : false;
            if (psfExe.InjectFileRedirection == true)
            {
                psfExe.FRF_IsExclusion = FRF_IsExclusion.IsChecked == true ? true : false;
                psfExe.FRF_IsAppDataRoaming = FRF_IsAppDataRoaming.IsChecked == true ? true : false;
                psfExe.FRF_IsAppDataLocal = FRF_IsAppDataLocal.IsChecked == true ? true : false;
                psfExe.FRF_IsGeneral = FRF_IsGeneral.IsChecked == true ? true : false;
                psfExe.FRF_IsReadOnly = FRF_IsReadOnly.IsChecked == true ? true : false;
                psfExe.FRF_base = FRF_base.Text;
                psfExe.FRF_pattern = FRF_pattern.Text;
                psfExe.FRF_redirectTargetBase = FRF_redirectTargetBase.Text;
            }
            psfExe.InjectDynamicLibrary = InjectDynamicLibrary.IsChecked == true ? true : false;

            psfExe.InjectRegLegacy = InjectRegLegacy.IsChecked == true ? true : false;
            if (psfExe.InjectRegLegacy == true)
            {
                foreach (var thisItem in UC_RegLegacyConfigInstance.ConfigItems)
                {
                    psfExe.RegLegacyItems.Add(thisItem);
                }
            }

            psfExe.InjectEnvVar = InjectEnvVar.IsChecked == true ? true : false;
            psfExe.EnvVarIsReadOnly = EnvVar_IsReadOnly.IsChecked == true ? true : false;

            psfExe.InjectWaitForDebugger = InjectWaitForDebugger.IsChecked == true ? true : false;

            return psfExe;
        }
        #endregion

        #region song and dance to find classes keys HKLM and (CU if a user found)
        //Rewritten for v2.3
        void ProcessClassesKey4NewUpdated(bool isHklm, RegistryKey key, TimeSpan interval)
        {
            // Walks every subkey of a Classes key and sorts it three ways. Extension-like keys (a
            // leading dot, *, Directory, Folder, Drive) become FTAs, and the Applications key
            // yields per-application entries. Any other key outside the skip list is treated as a
            // possible ProgID. Each subkey has its own catch, so one failure skips only that
            // subkey.
            foreach (var subkeyName in key.GetSubKeyNames())
            {
                try
                {
                    if (subkeyName.StartsWith(".") || subkeyName.Equals("*") || subkeyName.Equals("Directory")
                        || subkeyName.Equals("Folder") || subkeyName.Equals("Drive"))
                    {
                        //Non-open with ext (fta) handling 
                        //These will contain "shell" keys we mistakenly identify as apps that are "Open with..."
                        string sKeyName = key.Name.Substring(key.Name.IndexOf(@"\") + 1) + @"\" + subkeyName;

                        // Paths passed to WasKeyUpdatedWithin are relative to the hive, so the
                        // hive name is cut from key.Name: "HKEY_LOCAL_MACHINE\SOFTWARE\Classes"
                        // with ".txt" gives "SOFTWARE\Classes\.txt".
                        if (WasKeyUpdatedWithin(isHklm, sKeyName, interval))
                        {
                            Debug.WriteLine("PsfTooling: ProcessClassesKey4NewUpdated: FTA UPD: " + subkeyName);

                            bool haveIt = false;
                            // A changed extension key is kept only if its shell key has at least
                            // one verb whose command mentions a potential install folder.
                            Psf_FTA psfFta = new Psf_FTA(isHklm, subkeyName);
                            psfFta.PsfConfigs = SetPsfConfigsFromUI();

                            //Detect shell-launchy
                            RegistryKey ext = key.OpenSubKey(subkeyName);
                            RegistryKey shellKey = ext.OpenSubKey("shell");
                            if (shellKey != null)
                            {
                                psfFta.Shell = ProcessShell(shellKey);
                                if (psfFta.Shell != null)
                                    haveIt = true;

                            }

                            //Detect ProgId launchy
                            var progIdVal = ext.GetValue("");
                            if (progIdVal != null && !progIdVal.Equals(subkeyName))
                            {
                                try
                                {
                                    string progIdName = ext.GetValue("").ToString();
                                    if (progIdName.Length > 0)
                                    {
                                        RegistryKey ProgId = key.OpenSubKey(progIdName);
                                        if (ProgId != null)
                                        {
                                        }
                                    }
                                }
                                catch { }
                            }

                            if (haveIt)
                            {
                                PsfFtasList.Add(psfFta);
                            }
                        }
                        else
                        {
                            // When the extension key itself is older, a recent change to its
                            // OpenWithProgids or OpenWithList subkey still qualifies it.
                            if (WasKeyUpdatedWithin(isHklm, sKeyName + @"\OpenWithProgids",interval) || WasKeyUpdatedWithin(isHklm, sKeyName + @"\OpenWithList", interval))
                            {
                                Debug.WriteLine("PsfTooling: ProcessClassesKey4NewUpdated: FTAOpenWith UPD: " + subkeyName);
                                // This branch fills PsfConfigs field by field instead of calling
                                // SetPsfConfigsFromUI, and it copies the redirection options even
                                // when redirection is off.
                                Psf_FTA psfFtaOw = new Psf_FTA(isHklm, subkeyName);
                                psfFtaOw.PsfConfigs.PsfLaunch = this.PsfLaunch.IsChecked;
                                psfFtaOw.PsfConfigs.ForceCWD = this.ForceCWD.IsChecked;
                                psfFtaOw.PsfConfigs.InjectTrace = this.InjectTrace.IsChecked;
                                psfFtaOw.PsfConfigs.InjectMonitor = this.InjectMonitor.IsChecked;
                                psfFtaOw.PsfConfigs.InjectFileRedirection = this.InjectFileRedirection.IsChecked;
                                psfFtaOw.PsfConfigs.FRF_IsExclusion = this.FRF_IsExclusion.IsChecked;
                                psfFtaOw.PsfConfigs.FRF_IsAllKnownFolders = this.FRF_IsAllKnownFolders.IsChecked;
                                psfFtaOw.PsfConfigs.FRF_IsAppDataRoaming = this.FRF_IsAppDataRoaming.IsChecked;
                                psfFtaOw.PsfConfigs.FRF_IsAppDataLocal = this.FRF_IsAppDataLocal.IsChecked;
                                psfFtaOw.PsfConfigs.FRF_IsGeneral = this.FRF_IsGeneral.IsChecked;
                                psfFtaOw.PsfConfigs.FRF_IsReadOnly = this.FRF_IsReadOnly.IsChecked;
                                psfFtaOw.PsfConfigs.FRF_base = this.FRF_base.Text;
                                psfFtaOw.PsfConfigs.FRF_pattern = this.FRF_pattern.Text;
                                psfFtaOw.PsfConfigs.FRF_redirectTargetBase = this.FRF_redirectTargetBase.Text;
                                psfFtaOw.PsfConfigs.InjectDynamicLibrary = this.InjectDynamicLibrary.IsChecked;
                                psfFtaOw.PsfConfigs.InjectRegLegacy = this.InjectRegLegacy.IsChecked;
                                if (psfFtaOw.PsfConfigs.InjectRegLegacy == true)
                                {
                                    foreach (var thisItem in UC_RegLegacyConfigInstance.ConfigItems)
                                    {
                                        psfFtaOw.PsfConfigs.RegLegacyItems.Add(thisItem);
                                    }
                                }

                                psfFtaOw.PsfConfigs.InjectEnvVar = this.InjectEnvVar.IsChecked;
                                psfFtaOw.PsfConfigs.EnvVarIsReadOnly = this.EnvVar_IsReadOnly.IsChecked;
                                psfFtaOw.PsfConfigs.InjectWaitForDebugger = this.InjectWaitForDebugger.IsChecked;

                                // Shell is read from the extension's shell key, as above.
                                psfFtaOw.Shell = ProcessShell(key.OpenSubKey(subkeyName).OpenSubKey("shell"));
                                // The verbs still come from the extension's own shell key. If that
                                // key is missing, ProcessShell returns null and the entry is
                                // dropped.
                                if (psfFtaOw.Shell != null && psfFtaOw.Shell.Verbs.Count > 0)
                                {
                                    PsfFtasList.Add(psfFtaOw);
                                }
                            }
                        }
                    }
                    else if (subkeyName.Equals("Applications"))
                    {
                        // Applications entries are checked one level deeper, per application, and
                        // each is gated on its own last write time.
                        RegistryKey applications = key.OpenSubKey(subkeyName,false);
                        if( applications != null)
                        {
                            foreach (var applicationName in applications.GetSubKeyNames())
                            {
                                string sKeyName = applications.Name.Substring(applications.Name.IndexOf(@"\") + 1) + @"\" + applicationName;

                                if (WasKeyUpdatedWithin(isHklm, sKeyName, interval))
                                {
                                    RegistryKey application = applications.OpenSubKey(applicationName,false);
                                    if (application != null)
                                    {
                                        RegistryKey shellKey = application.OpenSubKey("Shell");
                                        if (shellKey != null)
                                        {
                                            // The entry keeps the application key name and a
                                            // settings snapshot, and it is added only if
                                            // ProcessShell finds a relevant verb.
                                            Psf_ClassesApplication applicationNode = new Psf_ClassesApplication(isHklm, applicationName);
                                            applicationNode.PsfConfigs = SetPsfConfigsFromUI();

                                            applicationNode.Shell = ProcessShell(shellKey);
                                            if (applicationNode.Shell != null)  Psf_ClassesApplicationList.Add(applicationNode);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if (!(subkeyName.Equals("AppID")
                        || subkeyName.Equals("APPLICATION")
                        || subkeyName.Equals("AppUserModeId")
                        || subkeyName.StartsWith("AppX")
                        || subkeyName.Equals("CLSID")
                        || subkeyName.Equals("Interface")
                        || subkeyName.StartsWith("AppX")))
                    {
                        //All other keys, but if shell stuff
                        string sKeyName = key.Name.Substring(key.Name.IndexOf(@"\") + 1) + @"\" + subkeyName;

                        // Other keys qualify only if they were written within the window and have
                        // a Shell subkey. The key name itself is used as the ProgID name.
                        if (WasKeyUpdatedWithin(isHklm, sKeyName, interval))
                        {
                            RegistryKey subkey = key.OpenSubKey(subkeyName);
                            if (subkey != null)
                            {
                                RegistryKey shellKey = subkey.OpenSubKey("Shell");
                                if (shellKey != null)
                                {
                                    //Here's the whole reason for these rewrites.  KeyName can be independent of "subkeyName"
                                    Debug.WriteLine("PsfTooling: ProcessClassesKey4NewUpdated: ProgID UPD: " + subkeyName);
                                    // Skips a name already added. This matters because both hives
                                    // feed the same list, with HKLM scanned first.
                                    if (!IsInPsfProgIdList(subkeyName))
                                    {
                                        // ProcessProgID re-reads the shell verbs and returns null
                                        // if none is relevant. In that case nothing is added, and
                                        // the same name can still be tried from the other hive.
                                        PsfProgID ProgId = ProcessProgID(subkey, subkeyName);
                                        if (ProgId != null)
                                        {
                                            PsfProgIdsList.Add(ProgId);
                                            Debug.WriteLine("PsfTooling: ProcessClassesKey4NewUpdated: Add to PsfProgIdList: " + subkeyName);
                                        }
                                    }

                                }
                            }
                        }
                    }
                }
                catch (Exception Ex)
                {
                    Debug.WriteLine("PsfTooling: ProcessClassesKey4New Exception: " + Ex.Message);
                    string ExMessage = Ex.Message;
                }
            }
        }

        //This routine requires interpretation for cleaner results
        PsfProgID ProcessProgID(RegistryKey ProgId, string sProgId)
        {
            // Builds a ProgID entry from a key's shell verbs, keeping only verbs whose executable
            // part mentions a potential install folder. Returns null when there is no shell key or
            // no verb qualifies. The hive is read from the key's full name.
            bool bIsHklm = false;
            if (ProgId.Name.StartsWith("HKEY_LOCAL_MACHINE")) bIsHklm = true;

            Psf_Configs config = SetPsfConfigsFromUI();
            PsfProgID ret = new PsfProgID(bIsHklm, sProgId,config);

            bool bHasShell = false;
            RegistryKey shell = ProgId.OpenSubKey("shell");
            if (shell != null)
            {
                foreach (var sSubKeyName in shell.GetSubKeyNames()) 
                {
                    RegistryKey subverb = shell.OpenSubKey(sSubKeyName);
                    if (subverb != null)
                    {
                        RegistryKey command = subverb.OpenSubKey("command");
                        if (command != null)
                        {
                            var justacommand = command.GetValue("");
                            if (justacommand != null)
                            {
                                // Each command line is split into process and arguments by its
                                // first character. After a double or single quote, the process
                                // runs to the matching closing quote; otherwise it runs to the
                                // first space.
                                string justthecommandLine = command.GetValue("").ToString();
                                if (justthecommandLine != null && justthecommandLine.Length > 0)
                                {
                                    if (justthecommandLine[0] == '\"')
                                    {
                                        // For "C:\App\a.exe" "%1", the closing quote sits at index
                                        // 12 of the tail after the opening quote. Adding 2 gives
                                        // length 14, so sProcess is the quoted path including both
                                        // quotes. Args start one past it, skipping the separating
                                        // space: "%1"; with nothing after the executable they are empty.
                                        string sProcess = justthecommandLine.Substring(0, justthecommandLine.Substring(1).IndexOf("\"") + 2);
                                        if (IsCommandRelevant(sProcess))
                                        {
                                            string args = justthecommandLine.Length > sProcess.Length ? justthecommandLine.Substring(sProcess.Length + 1) : "";
                                            ret.Shell.Verbs.Add(new PsfShellVerb(sSubKeyName,sProcess, args,command.Name));
                                            bHasShell = true;
                                        }
                                    }
                                    else if (justthecommandLine[0] == '\'')
                                    {
                                        // Single-quoted commands are split the same way as
                                        // double-quoted ones.
                                        string sProcess = justthecommandLine.Substring(0, justthecommandLine.Substring(1).IndexOf("'") + 2);
                                        if (IsCommandRelevant(sProcess))
                                        {
                                            string args = justthecommandLine.Length > sProcess.Length ? justthecommandLine.Substring(sProcess.Length + 1) : "";
                                            ret.Shell.Verbs.Add(new PsfShellVerb(sSubKeyName, sProcess, args, command.Name));
                                            bHasShell = true;
                                        }
                                    }
                                    else
                                    {
                                        // Unquoted with a space: for "C:\App\a.exe %1" the space
                                        // is at index 11 of the text after the first character, so
                                        // the process is the first 12 characters, "C:\App\a.exe",
                                        // and the arguments are "%1".
                                        if (justthecommandLine.Contains(" "))
                                        {
                                            string sProcess = justthecommandLine.Substring(0, justthecommandLine.Substring(1).IndexOf(" ") + 1); //Wonders ... but if path has spaces?
                                            if (IsCommandRelevant(sProcess))
                                            {
                                                string args = justthecommandLine.Substring(sProcess.Length + 1);
                                                ret.Shell.Verbs.Add(new PsfShellVerb(sSubKeyName, sProcess, args, command.Name));
                                                bHasShell = true;
                                            }
                                        }
                                        else
                                        {
                                            // A command without spaces is taken whole as the
                                            // process, with no arguments.
                                            if (IsCommandRelevant(justthecommandLine))
                                            {
                                                ret.Shell.Verbs.Add(new PsfShellVerb(sSubKeyName, justthecommandLine, "", command.Name));
                                                bHasShell = true;
                                            }
                                        }
                                    }
                                }
                            }

                        }

                    }
                }
                if (bHasShell)
                {
                    return ret;
                }
            }
            return null;
        }
        //Processes shell launch stuff
        PsfShell ProcessShell(RegistryKey kShell)
        {
            // Same verb parsing as ProcessProgID, but returns a bare PsfShell. Returns null when
            // kShell is null or no verb's process mentions a potential install folder, so callers
            // can treat null as nothing relevant.
            bool daresult = false;
            PsfShell shell = new PsfShell();

            if (kShell != null)
            {
                foreach (var sSubKeyName in kShell.GetSubKeyNames())
                {
                    RegistryKey kverb = kShell.OpenSubKey(sSubKeyName);
                    if (kverb != null)
                    {
                        RegistryKey command = kverb.OpenSubKey("command");
                        if (command != null)
                        {
                            object justacommand = command.GetValue("");
                            if (justacommand != null)
                            {
                                string justthecommandLine = command.GetValue("").ToString();
                                if (justthecommandLine != null && justthecommandLine.Length > 0)
                                {
                                    if (justthecommandLine[0] == '\"')
                                    {
                                        string sProcess = justthecommandLine.Substring(0, justthecommandLine.Substring(1).IndexOf("\"") + 2);
                                        if (IsCommandRelevant(sProcess))
                                        {
                                            string args = justthecommandLine.Length > sProcess.Length ? justthecommandLine.Substring(sProcess.Length + 1) : "";
                                            shell.Verbs.Add(new PsfShellVerb(sSubKeyName, sProcess, args, command.Name));
                                            daresult = true;
                                        }
                                    }
                                    else if (justthecommandLine[0] == '\'')
                                    {
                                        string sProcess = justthecommandLine.Substring(0, justthecommandLine.Substring(1).IndexOf("'") + 2);
                                        if (IsCommandRelevant(sProcess))
                                        {
                                            string args = justthecommandLine.Length > sProcess.Length ? justthecommandLine.Substring(sProcess.Length + 1) : "";
                                            shell.Verbs.Add(new PsfShellVerb(sSubKeyName, sProcess, args, command.Name));
                                            daresult = true;
                                        }
                                    }
                                    else
                                    {
                                        if (justthecommandLine.Contains(" "))
                                        {
                                            // Here the unquoted case cuts at IndexOf(" ") on the
                                            // whole line. That gives the same split as
                                            // ProcessProgID for any line that does not start with
                                            // a space.
                                            string sProcess = justthecommandLine.Substring(0, justthecommandLine.IndexOf(" ")); //dumber methodology which doesn't allow for spaces in path
                                            if (IsCommandRelevant(sProcess))
                                            {
                                                string args = justthecommandLine.Substring(sProcess.Length + 1);
                                                shell.Verbs.Add(new PsfShellVerb(sSubKeyName,sProcess, args, command.Name));
                                                daresult = true;
                                            }
                                        }
                                        else
                                        {
                                            if (IsCommandRelevant(justthecommandLine))
                                            {
                                                shell.Verbs.Add(new PsfShellVerb(sSubKeyName, justthecommandLine, "", command.Name));
                                                daresult = true;
                                            }
                                        }
                                    }
                                }
                            }

                        }

                    }
                }
            }
            if (daresult) return shell; else return null;
        }

        #endregion

        #region Process RegisteredApplications by checking extensions from FileAssociation and URLAssociation subkeys
        void ProcessRegisteredApplicationsKey4New(bool isHklm, RegistryKey key, TimeSpan interval)
        {
            //Find all registered apps
            Debug.WriteLine("PsfTooling: Start UCforFTAs ProcessRegisteredApplicationsKey4New isHklm=" + isHklm.ToString());
            // Reads one hive's RegisteredApplications list. For each application whose
            // capabilities key changed within the window, it adds FileAssociations entries to
            // Psf_RegisteredApplicationFTAList and URLAssociations entries to
            // Psf_RegisteredApplicationURLsList. Each entry is added only when its ProgID under
            // Software\Classes has a relevant shell verb.
            RegistryKey regapps = key.OpenSubKey("Software\\RegisteredApplications");
            // Each value under RegisteredApplications names an application. Its data is a
            // capabilities path relative to the same hive, which is why it is opened from the
            // hive's base key.
            // A missing RegisteredApplications key gives an empty loop instead of an exception.
            foreach (var regapp in regapps?.GetValueNames() ?? new string[0])
            {
                Debug.WriteLine("PsfTooling: ProcessRegisteredApplicationsKey4New: Process " + regapp);

                try
                {
                    // A value that is not a string gives null here. OpenSubKey then throws, and
                    // the per-application catch skips that application.
                    var capString = regapps.GetValue(regapp) as string;
                    var cap = key.OpenSubKey(capString);
                    if (cap != null)
                    {
                        RegistryKey FtaKeySv = cap.OpenSubKey("FileAssociations");
                        if (FtaKeySv != null)
                        {
                            // The hive-relative path of the FileAssociations key decides whether
                            // its associations count as new. Older ones are only logged.
                            string sKeyName = FtaKeySv.Name.Substring(FtaKeySv.Name.IndexOf(@"\") + 1);
                            if (WasKeyUpdatedWithin(isHklm, sKeyName, interval))
                            {
                                Debug.WriteLine("  Is new RegisteredApplication FileAssociation:" + capString + " / " + sKeyName);
                                // Each value name is an extension, and its data is the ProgID
                                // name, looked up in the same hive's Software\Classes.
                                foreach (var fileExtension in FtaKeySv.GetValueNames())
                                {
                                    try
                                    {
                                        //Detect ProgId launchy <- since this is an FTA, should be. no check required
                                        string ProgIdName = (string)FtaKeySv.GetValue(fileExtension);
                                        RegistryKey ProgId = key.OpenSubKey("Software\\Classes\\" + ProgIdName);
                                        if (ProgId != null)
                                        {
                                            PsfProgID psfProg = ProcessProgID(ProgId, ProgIdName);
                                            if (psfProg != null)
                                            {
                                                // Records whether the extension's own key names this
                                                // ProgID, either as its default value or in
                                                // OpenWithProgIds.
                                                bool isListed = IsProgIdListedInFta(isHklm, fileExtension, ProgIdName);

                                                Psf_RegisteredApplicationFTA psfRegisteredApplicationFTA = new Psf_RegisteredApplicationFTA(fileExtension, psfProg, isHklm, isListed);
                                                // A failure while reading the settings is logged,
                                                // and the entry is still added.
                                                try { psfRegisteredApplicationFTA.PsfConfigs = SetPsfConfigsFromUI(); }
                                                catch (Exception Ex)
                                                {
                                                    Debug.WriteLine("ProcessRegisterdApplication4New PsfConfig Exception=" + Ex.Message);
                                                }

                                                Psf_RegisteredApplicationFTAList.Add(psfRegisteredApplicationFTA);
                                                Debug.WriteLine("    Adding " + psfRegisteredApplicationFTA.FileExt + " with " + psfRegisteredApplicationFTA.ProgId?.ToString() + " to RaFta list.");
                                            }
                                        }
                                    }
                                    catch (Exception Ex)
                                    {
                                        Debug.WriteLine("ProcessRegisterdApplicationKey4New Exception=" + Ex.Message);
                                        string ExMessage = Ex.Message;
                                    }
                                }
                            }
                            else
                                Debug.WriteLine("  Was old RegisteredApplication FileAssociation:" + capString + " / " + sKeyName);
                        }

                        // URL associations follow the same steps, but without the
                        // IsProgIdListedInFta check or a settings snapshot.
                        RegistryKey UrlKey = cap.OpenSubKey("URLAssociations");
                        if (UrlKey != null)
                        {
                            string sKeyName = UrlKey.Name.Substring(UrlKey.Name.IndexOf(@"\") + 1);
                            if (WasKeyUpdatedWithin(isHklm, sKeyName, interval))
                            {
                                Debug.WriteLine("  Is new RegisteredApplication UrlAssociation:" + capString + " / " + sKeyName);
                                foreach (var urlType in UrlKey.GetValueNames())
                                {
                                    try
                                    {
                                        string ProgIdName = (string)UrlKey.GetValue(urlType);
                                        RegistryKey ProgId = key.OpenSubKey("Software\\Classes\\" + ProgIdName);
                                        if (ProgId != null)
                                        {
                                            PsfProgID psfProg = ProcessProgID(ProgId, ProgIdName);
                                            if (psfProg != null)
                                            {
                                                UrlAssociation urlAssociation = new UrlAssociation(urlType, ProgIdName);
                                                Psf_RegisteredApplicationURL psfRegisteredApplicationURL = new Psf_RegisteredApplicationURL(urlAssociation, psfProg, isHklm);
                                                Psf_RegisteredApplicationURLsList.Add(psfRegisteredApplicationURL);
                                                Debug.WriteLine("    Adding " + urlType + " with " + ProgIdName + " to RaUrl list.");
                                            }
                                        }
                                    }
                                    catch (Exception Ex)
                                    {
                                        Debug.WriteLine("ProcessRegisteredApplicationKey4New URL exception: " + Ex.Message);
                                        string ExMessage = Ex.Message;
                                    }
                                }
                            }
                            else
                                Debug.WriteLine("  Was old RegisteredApplication UrlAssociation:" + capString + " / " + sKeyName);
                        }
                    }
                    else
                    {
                        Debug.WriteLine("PsfTooling: ProcessRegisteredApplicationsKey4New: Capabilities==null");
                    }

                }
                catch(Exception Ex)
                {
                    Debug.WriteLine("ProcessRegisteredApplicationKey4New main exception: " + Ex.Message);
                    string ExMessage = Ex.Message;
                }
            }
            Debug.WriteLine("PsfTooling: End UCforFTAs ProcessRegisteredApplicationsKey4New isHklm=" + isHklm.ToString());
        }
        #endregion

        #region functions to use to decide to grab

        
        /// <summary>
        /// Tells whether the key at a hive-relative path was last written no longer ago than
        /// interval. It opens the key with query access, reads the last write time through
        /// RegQueryInfoKey, and compares Now minus that time with interval. With 60 minutes, a key
        /// written 45 minutes ago gives true, one written two hours ago gives false, and exactly 60
        /// minutes gives true.
        /// </summary>
        bool WasKeyUpdatedWithin(bool isHklm, string path, TimeSpan interval)
        {
            int KEY_QUERY_VALUE = 0x0001;
            // Handles of the predefined HKLM and HKCU roots, chosen by isHklm.
            UIntPtr HKEY_LOCAL_MACHINE = (UIntPtr)0x80000002u;
            UIntPtr HKEY_CURRENT_USER = (UIntPtr)0x80000001u;

            UIntPtr hkey = HKEY_LOCAL_MACHINE;
            if (!isHklm) hkey = HKEY_CURRENT_USER;

            UIntPtr phkResult;
            int openStatus = RegOpenKeyEx_DllImport(hkey, path, 0, KEY_QUERY_VALUE, out phkResult);
            bool result = true;

            // The class name buffer is there only to satisfy the call; its length is passed in and
            // out by reference.
            StringBuilder classNameBuilder = new StringBuilder(1024);
            uint classNameLen = (uint)(classNameBuilder.Capacity + 1);
            uint numberOfSubKeys, maxSubKeyNameLength, maxClassLength, numberOfValues, maxValueNameLength, maxValueValueLength, securityDescriptorSize;
            long lastWriteTime;
            int RegStatus = RegQueryInfoKey(
                 phkResult,
                 classNameBuilder,
                ref classNameLen,
                 IntPtr.Zero,
                 out numberOfSubKeys,
                 out maxSubKeyNameLength,
                 out maxClassLength,
                 out numberOfValues,
                 out maxValueNameLength,
                 out maxValueValueLength,
                 out securityDescriptorSize,
                 out lastWriteTime);
            if (openStatus == 0) RegCloseKey(phkResult);

            // FromFileTime converts the UTC FILETIME to local time, matching DateTime.Now in the
            // comparison below.
            DateTime regtime = DateTime.FromFileTime(lastWriteTime);
            if (DateTime.Now.Subtract(regtime).CompareTo(interval) > 0)
            {
                return false;
            }
            else
            {
                return true;
            }

        }

        bool WereValueUpdatedWithin(bool isHklm, string path, string value, TimeSpan interval)
        {
            int KEY_QUERY_VALUE = 0x0001;
            UIntPtr HKEY_LOCAL_MACHINE = (UIntPtr)0x80000002u;
            UIntPtr HKEY_CURRENT_USER = (UIntPtr)0x80000001u;

            UIntPtr hkey = HKEY_LOCAL_MACHINE;
            if (!isHklm) hkey = HKEY_CURRENT_USER;

            UIntPtr phkResult;
            int openStatus = RegOpenKeyEx_DllImport(hkey, path, 0, KEY_QUERY_VALUE, out phkResult);
            bool result = true;
            if (openStatus == 0) RegCloseKey(phkResult);

            return false;
        }
        #endregion

        #region extra checks on things to add to list
        List<string> ProgIDisReferencedWithOpenWithProgID(bool isHklm, RegistryKey classesKey, string progIdName)
        {
            // Lists the extension-like subkeys of a Classes key whose OpenWithProgIds key has a
            // value named exactly progIdName.
            List<string> ret = new List<string>();

            foreach (var subkey in classesKey.GetSubKeyNames())
            {
                if (subkey.StartsWith(".") || subkey.Equals("*") || subkey.Equals("Directory")
                    || subkey.Equals("Folder") || subkey.Equals("Drive"))
                {
                    //Non-open with ext (fta) handling 
                    //These will contain "shell" keys we mistakenly identify as apps that are "Open with..."

                    RegistryKey ext = classesKey.OpenSubKey(subkey);
                    if (ext != null)
                    {

                        //Detect OpenWithProgids
                        RegistryKey Launchy = ext.OpenSubKey("OpenWithProgIds");
                        if (Launchy != null)
                        {
                            foreach (var ProgIdItem in Launchy.GetValueNames())
                            {
                                if (ProgIdItem.Equals(progIdName))
                                {
                                    ret.Add(subkey);
                                }
                            }
                        }
                    }
                }
            }

            return ret;
        }
        bool IsCommandRelevant(string command)
        {
            // True when the command contains, ignoring case, the path of any potential install
            // folder, and false for an empty list. With a potential folder "C:\Program Files\App",
            // the command "C:\PROGRAM FILES\APP\a.exe" is relevant.
            foreach (var thispvad in Pvad_PotentialItems)
            {
                if (command.ToUpper().Contains(thispvad.Path.ToUpper())) return true;
            }

            return false;
        }

        bool IsProgIdListedInFta(bool isHklm, string ftaname, string ftaprogid)
        {
            // Checks the extension's key under Software\Classes in the chosen hive, using the
            // 64-bit view. Returns true if its default value equals the ProgID or if
            // OpenWithProgIds has a value with that exact name. Comparisons are case-sensitive,
            // and a missing key or any exception gives false.
            bool ret = false;

            RegistryKey kBase;
            if (isHklm) kBase = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            else kBase = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);

            try
            {
                // Opened for reading with ExecuteKey rights. A null key leaves the result false.
                RegistryKey FtaKey = kBase.OpenSubKey(@"Software\Classes\" + ftaname, RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.ExecuteKey);
                if (FtaKey != null)
                {
                    // The empty-string default makes a missing default value compare as "" instead
                    // of null.
                    string defaultval = (string)FtaKey.GetValue("", "");
                    if (defaultval.Equals(ftaprogid)) return true;

                    RegistryKey OpenWith = FtaKey.OpenSubKey(@"OpenWithProgIds", RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.ExecuteKey);
                    if (OpenWith != null)
                    {
                        foreach (var thisOpenProgId in OpenWith.GetValueNames())
                        {
                            if (thisOpenProgId.Equals(ftaprogid)) return true;
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                Debug.WriteLine("PsfTooling: IsProgIdListedInFta "+ftaname+" Exception: " + Ex.Message);
                string ExMessage = Ex.Message;
            }

            return ret;
        }

        //Since we don't change a reg application if a PsfProgId exists, need to search for already existing detection of a flavor
        bool IsInPsfProgIdList(string name)
        {
            // Exact, case-sensitive name match, skipping entries whose name is null.
            foreach (var PsfProgId in PsfProgIdsList)
            {
                if (PsfProgId.Name != null && PsfProgId.Name.Equals(name))
                    return true;
            }

            return false;
        }
        #endregion

        #region EnvVar Processing
        bool Look4EnvVarRegistration()
        {
            // Rescans environment variables into Psf_EnvVarsList, overwriting it, and reports
            // whether any were found. The suggestion box later lists and clears that list.
            bool ret = false;
            TimeSpan tsInterval;
            tsInterval = new TimeSpan((ConfigSearchMiniutes * TimeSpan.TicksPerMinute));

            Psf_EnvVarsList = ProcessEnvVars4NewUpdated(tsInterval);
            if (Psf_EnvVarsList.Count > 0) ret = true;

            return ret;
        }


        public List<Psf_EnvVar> ProcessEnvVars4NewUpdated(TimeSpan interval)
        {
            // Returns user variables, then system ones, from keys written within interval. Empty
            // values are skipped, and so is any variable whose name and value both match the
            // baseline. WasSystem tells which key each came from, and UseJsonReadOnly holds the
            // read-only box as "True" or "False".
            List<Psf_EnvVar> ret = new List<Psf_EnvVar>();

            // Each key is gated as a whole on its last write time. When anything in it changed,
            // every variable in it is considered, and the baseline then removes the unchanged
            // ones.
            if (WasKeyUpdatedWithin(false, @"Environment", interval))
            {
                var CUkey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default);
                var subkey = CUkey.OpenSubKey(@"Environment");

                if (subkey != null)
                {
                    foreach (var valueName in subkey.GetValueNames())
                    {
                        // GetValue expands REG_EXPAND_SZ data by default, so values are compared
                        // in expanded form. A value that is not a string makes this cast throw,
                        // and nothing in this method catches it.
                        string thisValue = (string)subkey.GetValue(valueName);
                        if (thisValue != null && thisValue.Length > 0)
                        {
                            if (EnvVarIsNotInPrescan(valueName, thisValue))
                            {
                                ret.Add(new Psf_EnvVar() { VariableName = valueName, UseJsonReadOnly = (EnvVar_IsReadOnly.IsChecked == true).ToString(), VariableValue = thisValue, WasSystem = false });
                            }
                        }
                    }
                }
            }

            if (WasKeyUpdatedWithin(true, @"SYSTEM\CurrentControlSet\Control\Session Manager\Environment", interval))
            {
                var LMkey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                var subkey = LMkey.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Session Manager\Environment");
                if (subkey != null)
                {
                    foreach (var valueName in subkey.GetValueNames())
                    {
                        string thisValue = (string)subkey.GetValue(valueName);
                        if (thisValue != null && thisValue.Length > 0)
                        {
                            if (EnvVarIsNotInPrescan(valueName, thisValue))
                            {
                                ret.Add(new Psf_EnvVar() { VariableName = valueName, UseJsonReadOnly = (EnvVar_IsReadOnly.IsChecked == true).ToString(), VariableValue = thisValue, WasSystem = true });
                            }
                        }
                    }
                }
            }

            return ret;
        }

        bool EnvVarIsNotInPrescan(string name, string value)
        {
            // A variable counts as new unless the baseline holds the same name, ignoring case,
            // with exactly the same value. So a Path changed from "C:\A" to "C:\A;C:\B" is
            // reported.
            foreach (Psf_EnvVar thisEnvVar in PreScan_ExistingEnvVars)
            {
                if (thisEnvVar.VariableName.ToUpper().Equals(name.ToUpper()))
                {
                    if (thisEnvVar.VariableValue.Equals(value)) return false;
                }
            }
            return true;
        }

        #endregion

        #region Fonts Processing

        private void ProcessFonts4NewUpdated(TimeSpan interval)
        {
            // Replaces FontsDetected with a fresh DetectFonts result for the given window.
            FontsDetected = DetectFonts(interval);
        }

        #endregion
        #region helper functions

        //Returns true if there are pseudo variables and any of them aren't proper
        bool MightBeBadPseudo(string args)
        {
            // True only when the text contains "%MSIX" in any case but neither accepted token in
            // its exact casing. "%MsixPackageRoot%\x" passes, "%MSIXPACKAGEROOT%" is flagged and
            // "%TEMP%" passes. Text holding one correct token passes even if another token is
            // wrong.
            if (args.Contains("%"))
            {
                if (args.ToUpper().Contains("%MSIX"))
                {
                    if (!args.Contains("%MsixPackageRoot%") && !args.Contains("%MsixWritablePackageRoot%"))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        string DropExternalQuotes(string inputstring)
        {
            // Removes one matching pair of outer quotes, double or single, so "'a b'" becomes "a
            // b"; mixed quotes are kept. An empty string throws at index 0, and a lone quote
            // character throws in Substring.
            if (inputstring[0] == '\"' && inputstring[inputstring.Length-1] == '\"'
                || inputstring[0] == '\'' && inputstring[inputstring.Length-1] == '\'')
            {
                return inputstring.Substring(1, inputstring.Length - 2);
            }
            else
            {
                return inputstring;
            }
        }
        #endregion

        #region Manage the actual listview

        void PostResult( EverythingTypes type, String category, int num, bool isError, bool alwaysView, string notes)
        {
            // Appends a row. A category posted twice appears twice, and UpdateResult changes only
            // the first of them.
            EverythingResults item = new EverythingResults(type,category, num, isError, alwaysView, notes);
            EverythingResults.Add(item);
        }

        void UpdateResult(EverythingTypes type, int numUpdated)
        {
            // Sets the displayed count of the first row of that type, as text. The caller
            // refreshes the view.
            foreach (EverythingResults item in EverythingResults)
            {
                if (item.Type == type)
                {
                    item.NumberItemsCurrent = numUpdated.ToString();
                    break;
                }
            }
        }

        private void Button_Click_ViewRow(object sender, RoutedEventArgs e)
        {
            // Finds the row from the clicked element and opens that category's window modally over
            // its list. It then rewrites the row's count from the list's current Count. Categories
            // with no items open nothing, except Fonts.
            Button bt = sender as Button;
            // The click's original source can be nested inside the row's template, so the visual
            // tree is climbed to the ListViewItem, whose DataContext is the row.
            ListViewItem lvi = GetAncestorByType(e.OriginalSource as DependencyObject, typeof(ListViewItem)) as ListViewItem;
            EverythingResults res = lvi.DataContext as EverythingResults;
            switch (res.Type)
            {
                case EverythingTypes.Shortcuts:
                    if (PsfShortcutsList.Count > 0)
                    {
                        ShortcutsWindow ShortCutWindow = new ShortcutsWindow(ShortcutNames, PsfShortcutsList);
                        ShortCutWindow.ShowDialog();
                        UpdateResult(EverythingTypes.Shortcuts, PsfShortcutsList.Count);
                    }
                    break;
                case EverythingTypes.Executables:
                    if (PsfExesList.Count > 0)
                    {
                        ExecutablesWindow ExecutablesWindow = new ExecutablesWindow(PsfExesList);
                        ExecutablesWindow.ShowDialog();
                        UpdateResult(EverythingTypes.Executables, PsfExesList.Count);
                    }
                    break;
                case EverythingTypes.FTAs:
                    if (PsfFtasList.Count > 0)
                    {
                        FTAsWindow FtaWindow = new FTAsWindow(PsfFtasList);
                        FtaWindow.ShowDialog();
                        UpdateResult(EverythingTypes.FTAs, PsfFtasList.Count);
                    }
                    break;
                case EverythingTypes.ProgIDs:
                    if (PsfProgIdsList.Count > 0)
                    {
                        ProgIDsWindow ProgIdWindow = new ProgIDsWindow(PsfProgIdsList);
                        ProgIdWindow.ShowDialog();
                        UpdateResult(EverythingTypes.ProgIDs, PsfProgIdsList.Count);
                    }
                    break;
                case EverythingTypes.RaFTAs:
                    if (Psf_RegisteredApplicationFTAList.Count > 0)
                    {
                        RaFTAsWindow RaFtasWindow = new RaFTAsWindow(Psf_RegisteredApplicationFTAList);
                        RaFtasWindow.ShowDialog();
                        UpdateResult(EverythingTypes.RaFTAs, Psf_RegisteredApplicationFTAList.Count);
                    }
                    break;
                case EverythingTypes.RaURLs:
                    if (Psf_RegisteredApplicationURLsList.Count > 0)
                    {
                        RaURLsWindow RaUrlsWindow = new RaURLsWindow(Psf_RegisteredApplicationURLsList);
                        RaUrlsWindow.ShowDialog();
                        UpdateResult(EverythingTypes.RaURLs, Psf_RegisteredApplicationURLsList.Count);
                    }
                    break;
                case EverythingTypes.Classes:
                    if (Psf_ClassesApplicationList.Count > 0)
                    {
                        ClassesWindow ClassesWindow = new ClassesWindow(Psf_ClassesApplicationList);
                        ClassesWindow.ShowDialog();
                        UpdateResult(EverythingTypes.Classes, Psf_ClassesApplicationList.Count);
                    }
                    break;
                case EverythingTypes.Envs:
                    if (Psf_EnvVarsList.Count > 0)
                    {
                        EnvVarsWindow EnvVarsWindow = new EnvVarsWindow(Psf_EnvVarsList);
                        EnvVarsWindow.ShowDialog();
                        UpdateResult(EverythingTypes.Envs, Psf_EnvVarsList.Count);
                    }
                    break;
                case EverythingTypes.Fonts:
                    // Fonts open even with no fonts, matching the alwaysView flag given to that
                    // row.
                    FontsWindow FontsWindow = new FontsWindow(FontsDetected);
                    FontsWindow.ShowDialog();
                    UpdateResult(EverythingTypes.Fonts, FontsDetected.Count);
                    break;
            }
            ViewRefresh();
        }

        /// <summary>
        /// Climbs visual parents until it finds an element whose runtime type is exactly type, so a
        /// subclass does not match. Returns null at the top of the tree.
        /// </summary>
        public static DependencyObject GetAncestorByType(DependencyObject element, Type type)
        {
            // has reached the top of the visual tree so return null
            if (element == null)
                return null;
            // we found the element so return it 
            else if (element.GetType() == type)
                return element;
            // iterate visual tree using recursion on parent
            else
                return GetAncestorByType(VisualTreeHelper.GetParent(element), type);
        }
        #endregion

        #region launch suggestion box
        private void SuggestionBox_Click(object sender, RoutedEventArgs e)
        {
            // Runs its own scan and shows a non-modal report. Recent shortcuts are checked for
            // arguments, shared targets and non-.exe targets. Changed folders under the
            // AppData-style folders, and data files in Program Files and top-level C:\ folders,
            // suggest file redirection. Recent environment variables suggest the EnvVar fixup, and
            // recent fonts add a note. The matching fixup boxes on this control are ticked.
            bool bPsfLaunchIndicated = false;
            bool bFRIndicated = false;
            bool bDLFIndicated = false;
            bool bEVFIndicated = false;

            bool bServiceFound = false;
            bool bShellLaunchItem = false;
            bool bDupTarg = false;
            bool bCmdlineItem = false;
            bool bBadTarg = false;
            bool bExtTargs = false;
            bool bFontsFound = false;

            TimeSpan tsInterval;
            // Same window length as the Find search.
            tsInterval = new TimeSpan((ConfigSearchMiniutes * TimeSpan.TicksPerMinute));

            #region run and parse the search
            Mouse.OverrideCursor = Cursors.Wait;
            Debug.WriteLine("PsfTooling: Suggestions check start.");
            List<string> scList = FindAllNewShortcuts();
            List<PsfShortcut> psList = new List<PsfShortcut>();

            //Detect bad shortcuts
            foreach (var SCitem in scList)
            {
                // Directories are skipped, and only existing files become PsfShortcut objects.
                DirectoryInfo dir = new DirectoryInfo(SCitem);
                if (!dir.Exists)
                {
                    //Only check shortucts, but URLs still launch a .exe
                    if (System.IO.File.Exists(SCitem))
                    {
                        // A path already seen is added again only if its arguments differ from
                        // those of the first copy; an identical repeat is skipped.
                        bool bEncountered = false;
                        string Existing_arguments = "";
                        foreach (var ps in psList)
                        {
                            if (SCitem.Equals(ps.FullName))
                            {
                                bEncountered = true;
                                Existing_arguments = ps.Arguments;
                                break;
                            }
                        }

                        if (!bEncountered)
                        {
                            PsfShortcut psItem = new PsfShortcut(SCitem);
                            psList.Add(psItem);
                        }
                        //Kludge, but if the paths are the same bu the arguments are different, it'll add some duplicate error messages
                        //fix problem of having same target but different arg showing duplicate - v3.3
                        else
                        {
                            PsfShortcut psItem = new PsfShortcut(SCitem);
                            if (!psItem.Arguments.Equals(Existing_arguments)) psList.Add(psItem);
                        }
                    }
                }
            }

            //Filter list
            foreach (PsfShortcut ps in psList)
            {
                // Any arguments raise the command-line cause.
                if (ps.Arguments != null && ps.Arguments.Length > 0)
                {
                    bServiceFound = true;
                    bCmdlineItem = true;
                }
                // The count includes the shortcut itself, so a count above one means another
                // shortcut has exactly the same target, compared case-sensitively.
                int isTheSameCount = 0;
                foreach (PsfShortcut ps2 in psList)
                {
                    if (ps.TargetPath != null && ps2.TargetPath != null
                        && ps.TargetPath.Equals(ps2.TargetPath))
                    {
                        isTheSameCount++;
                    }
                }
                if (isTheSameCount > 1)
                {
                    bServiceFound = true;
                    bDupTarg = true;
                }

                if (ps.TargetPath != null)
                {
                    // A target that does not end in .EXE, or in .EXE followed by a quote, counts
                    // as a shell-launch target. Null targets are not judged.
                    if (!ps.TargetPath.ToUpper().EndsWith(".EXE") && !ps.TargetPath.ToUpper().EndsWith(".EXE\""))
                    {
                        bServiceFound = true;
                        bBadTarg = true;
                        Debug.WriteLine("PsfTooling: Shell Launch target=" + ps.TargetPath);
                    }
                }
            }

            //Detect file redirection issues
            List<string> mbMSFT_MSIXPackagingToolFilter = GetMMPTFilterList();

            // Paths starting with an exclusion from the packaging tool settings are removed from
            // each list. The three AppData-style folders report changed directories at any depth.
            // Both Program Files folders report .ini, .xml, .cfg and .dat files in changed folders
            // at any depth, and C:\ is searched only in its immediate subfolders.
            List<string> drCU_AppLocalDataAll = ApplyFilterList(mbMSFT_MSIXPackagingToolFilter, Look4ChangesList(Environment.GetEnvironmentVariable("LocalAppData"), true, false));
            List<string> drCU_AppDataAll = ApplyFilterList(mbMSFT_MSIXPackagingToolFilter, Look4ChangesList(Environment.GetEnvironmentVariable("AppData"), true, false));
            List<string> drCU_CommApplicationDataAll = ApplyFilterList(mbMSFT_MSIXPackagingToolFilter, Look4ChangesList(Environment.GetEnvironmentVariable("ProgramData"), true, false));
            List<string> drLM_ProgramFiles = ApplyFilterList(mbMSFT_MSIXPackagingToolFilter, Look4ChangedDataList(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), false));
            List<string> drLM_ProgramFilesX86 = ApplyFilterList(mbMSFT_MSIXPackagingToolFilter, Look4ChangedDataList(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), false));
            List<string> drLM_AppVPackageRoot = ApplyFilterList(mbMSFT_MSIXPackagingToolFilter, Look4ChangedDataList("C:\\", true));

            if (drCU_AppLocalDataAll.Count > 0) bFRIndicated = true;
            if (drCU_AppDataAll.Count > 0) bFRIndicated = true;
            if (drCU_CommApplicationDataAll.Count > 0) bFRIndicated = true;
            if (drLM_ProgramFiles.Count > 0) bFRIndicated = true;
            if (drLM_ProgramFilesX86.Count > 0) bFRIndicated = true;
            if (drLM_AppVPackageRoot.Count > 0) bFRIndicated = true;

            // This also fills Psf_EnvVarsList, which supplies the EnvVar rows below.
            if (Look4EnvVarRegistration())
            {
                bEVFIndicated = true;
                //Handled later
            }

            // Fonts add only a note and one detail row; they tick no box.
            List<FontDefinition> FontList = DetectFonts(tsInterval);
            if (FontList.Count > 0)
            {
                bFontsFound = true;
            }

           Debug.WriteLine("PsfTooling: Suggestions check end.");
            #endregion
            #region show the report

            //Global stuff
            string helpMessage = "";
            string causeMessage = "";
            int totalCount = 0;
            // Any finding counts the launcher once. Each fixup adds one more to the count and
            // ticks its box.
            if (bServiceFound || bFRIndicated || bDLFIndicated || bEVFIndicated)
            {
                helpMessage = "PsfLauncher ";
                totalCount++;
            }

            if (bFRIndicated)
            {
                helpMessage += ", FileRedirectionFixup";
                this.InjectFileRedirection.IsChecked = true;
                totalCount++;
            }

            if (bDLFIndicated)
            {
                helpMessage += ", DynamicLibraryFixup";
                this.InjectDynamicLibrary.IsChecked = true;
                totalCount++;
            }

            if (bEVFIndicated)
            {
                helpMessage += ", EnvVarFixup";
                this.InjectEnvVar.IsChecked = true;
                totalCount++;
            }

            string helpMessage1;
            string helpMessage2;
            string helpMessage3;

            //Build report
            if (totalCount == 0)
            {
                // Msg2 reads "None" here, because helpMessage is still empty.
                helpMessage1 = "Psf not required by PsfTooling detection.";
                helpMessage += "None";
                helpMessage2 = "But be aware that PsfTooling is not designed to detect all conditions requiring fixups.";
            }
            else if (totalCount == 1)
            {
                // A count of 1 can only come from shortcut causes, because each fixup also brings
                // in the launcher count.
                helpMessage1 = "Psf Recommended for shortcuts, but no additional fixup needs by PsfTooling detected.";
                helpMessage += " is recommended.";
                helpMessage2 = "But be aware that PsfTooling is not designed to detect all conditio]ns requiring fixups.";
            }
            else
            {
                // With file redirection and EnvVar together, helpMessage reads "PsfLauncher ,
                // FileRedirectionFixup, EnvVarFixup are all suggested."; with a single fixup it
                // ends "are both suggested."
                helpMessage1 = "Fixups Recommended";
                if (totalCount == 2)
                {
                    helpMessage += " are both suggested.";
                }
                else
                {
                    helpMessage += " are all suggested.";
                }
                helpMessage2 = "PsfTooling is not able to detect all conditions requiring fixups, but can scan for many.  Scanning does not consider any filters in use by the Packaging Tool, so consult the causes below to ensure that detections apply for you.";


            }
            if (bFontsFound)
            {
                helpMessage += "\n\nFonts were detected, which will necessitate manual modification of AppXManifest in the packaging tool.";
            }

            // Build causes
            List<SuggestionDetailListItem> results = new List<SuggestionDetailListItem>();
            // Each shortcut cause gives one row, and each redirection path gives its own row
            // labelled by folder.
            if (bServiceFound)
            {
                if (bDupTarg)
                {
                    results.Add(new SuggestionDetailListItem() { FixType = "PsfLauncher", FixCause = "Duplicate targets found.", FixDetail = "MSIX does not support two shortcuts pointing to the same target." });
                }
                if (bCmdlineItem)
                {
                    results.Add(new SuggestionDetailListItem() { FixType = "PsfLauncher", FixCause = "Command line arguments found.", FixDetail = "MSIX does not support command line arguments in shortcuts." });
                }
                if (bBadTarg)
                {
                    results.Add(new SuggestionDetailListItem() { FixType = "PsfLauncher", FixCause = "Non EXE Shell launch found.", FixDetail = "MSIX does not support shortcuts to non EXE targets." });
                }
            }
            if (bFRIndicated)
            {
                foreach (string item in drCU_AppLocalDataAll)
                {
                    results.Add(new SuggestionDetailListItem() { FixType = "FileRedirection - visibility", FixCause = "LocalAppData", FixDetail = item });
                }
                foreach (string item in drCU_AppDataAll)
                {
                    results.Add(new SuggestionDetailListItem() { FixType = "FileRedirection - visibility", FixCause = "AppData", FixDetail = item });
                }
                foreach (string item in drCU_CommApplicationDataAll)
                {
                    results.Add(new SuggestionDetailListItem() { FixType = "FileRedirection - visibility", FixCause = "CommonLocalAppData", FixDetail = item });
                }
                foreach (string item in drLM_ProgramFiles)
                {
                    results.Add(new SuggestionDetailListItem() { FixType = "FileRedirection - write access", FixCause = "Program Files", FixDetail = item });
                }
                foreach (string item in drLM_ProgramFilesX86)
                {
                    results.Add(new SuggestionDetailListItem() { FixType = "FileRedirection - write access", FixCause = "Program Files (x86)", FixDetail = item });
                }
                foreach (string item in drLM_AppVPackageRoot)
                {
                    results.Add(new SuggestionDetailListItem() { FixType = "FileRedirection - write access", FixCause = "AppVPackageRoot", FixDetail = item });
                }
            }
            // Environment variables are listed and then cleared, so the Find search starts without
            // them and rescans only if the EnvVar box is ticked.
            if (Psf_EnvVarsList.Count > 0)
            {
                foreach (Psf_EnvVar item in Psf_EnvVarsList)
                {
                    results.Add(new SuggestionDetailListItem() { FixType = "EnvVar", FixCause = item.VariableName, FixDetail = item.VariableValue });
                }
                Psf_EnvVarsList.Clear();
            }
            if (bFontsFound)
            {
                results.Add(new SuggestionDetailListItem() { FixType = "Fonts", FixCause = "", FixDetail = FontList.Count.ToString()+" fonts found." });
            }
            #endregion

            #region prepare and launch the report window
            // Msg1 holds the headline, Msg2 the fixup list and Msg3 the caveat. The detail list is
            // shown only when there is at least one cause row.
            SuggestionBoxWindow sbw = new SuggestionBoxWindow();
            sbw.Title = "Suggested Fixups:";
            sbw.Msg1.Text = helpMessage1;
            sbw.Msg2.Text = helpMessage;
            sbw.Msg3.Text = helpMessage2;

            if (results.Count > 0)
            {
                sbw.TheDetails.ItemsSource = results;
                sbw.TheDetails.Visibility = Visibility.Visible;
            }
            // Shown non-modally, so this handler goes on at once and restores the cursor.
            sbw.Show();
            Mouse.OverrideCursor = null;
            #endregion
        }

        List<string> GetMMPTFilterList()
        {
            // Reads file exclusion paths from Settings.xml in the LocalState folder of the first
            // folder under %LocalAppData%\Packages that matches the pattern below. Each [{...}]
            // token is translated to a real folder. If the folder or file is missing, or any error
            // occurs, it returns whatever was read, possibly nothing.
            List<string> ret = new List<string>();

            try
            {
                DirectoryInfo diAPP = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Packages");

                if (diAPP.Exists)
                {
                    var dirFilter = diAPP.EnumerateDirectories("Microsoft.MsixPackagingTool*");
                    if (dirFilter.Count() > 0)
                    {
                        DirectoryInfo diPKG = dirFilter.First();
                        FileInfo fiSettings = new FileInfo(diPKG.FullName + @"\LocalState\Settings.xml");
                        if (fiSettings.Exists)
                        {
                            //Note - this is NOT clean...not checking, etc.
                            using (XmlReader reader = XmlReader.Create(fiSettings.FullName))
                            {
                                while (reader.Read())
                                {
                                    switch (reader.NodeType)
                                    {
                                        case XmlNodeType.Element:
                                            // Element names are compared upper-cased, so the case
                                            // of tags in the settings file does not matter.
                                            switch (reader.Name.ToUpper())
                                            {
                                                case "FILEEXCLUSIONS":
                                                    XmlReader inner = reader.ReadSubtree();
                                                    while (inner.Read())
                                                    {
                                                        switch (inner.NodeType)
                                                        {
                                                            case XmlNodeType.Element:
                                                                switch (inner.Name.ToUpper())
                                                                {
                                                                    case "FILEEXCLUSION":
                                                                    case "STRING":
                                                                        {
                                                                            // Both FileExclusion and String elements inside the
                                                                            // exclusions subtree are taken as paths.
                                                                            string resulting = inner.ReadElementContentAsString();
                                                                            ret.Add(TranslateVarPath2Path(resulting));
                                                                        }
                                                                        break;
                                                                }
                                                                break;
                                                        }

                                                    }
                                                    break;
                                            }

                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                string ExMessage = Ex.Message;
            }

            return ret;
        }

        string TranslateVarPath2Path(string input)
        {
            // Replaces a [{Name}] token with its known folder. In "[{Local AppData}]\Temp", istart
            // is 0 and iend is 15, so the name is the 13 characters from index 2. The 17-character
            // token "[{Local AppData}]" then becomes the LocalAppData path. Unknown names, Cache,
            // CryptoKeys and text without a token come back unchanged.
            string ret = input;
            int istart = input.IndexOf("[{");
            int iend = input.IndexOf("}]");

            //Only change if pseudo variable found
            if (istart >= 0 && iend > istart)
            {
                switch (input.Substring(istart + 2, iend - istart - 2))
                {
                    case "AppData":
                        {
                            ret = input.Replace(input.Substring(istart, (iend - istart + 2)), Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
                        }
                        break;
                    case "AppVPackageDrive":
                        {
                            // AppVPackageDrive becomes the first two characters of the Windows
                            // folder, such as "C:".
                            ret = input.Replace(input.Substring(istart, (iend - istart + 2)), Environment.GetFolderPath(Environment.SpecialFolder.Windows).Substring(0, 2));
                        }
                        break;
                    case "Cache":
                        {
                            //Can't find any info on this, so skip
                        }
                        break;
                    case "Common AppData":
                        {
                            ret = input.Replace(input.Substring(istart, (iend - istart + 2)), Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
                        }
                        break;
                    case "Common Documents":
                        {
                            ret = input.Replace(input.Substring(istart, (iend - istart + 2)), Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments));
                        }
                        break;
                    case "Common ProgramFiles":
                        {
                            ret = input.Replace(input.Substring(istart, (iend - istart + 2)), Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles));
                        }
                        break;
                    case "Common ProgramFilesX86":
                        {
                            ret = input.Replace(input.Substring(istart, (iend - istart + 2)), Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86));
                        }
                        break;
                    case "Cookies":
                        {
                            ret = input.Replace(input.Substring(istart, (iend - istart + 2)), Environment.GetFolderPath(Environment.SpecialFolder.Cookies));
                        }
                        break;
                    case "CryptoKeys":
                        {
                            //Default is UAC overwrite, so skip
                        }
                        break;
                    case "Desktop":
                    case "ThisPCDesktopFolder":
                        {
                            ret = input.Replace(input.Substring(istart, (iend - istart + 2)), Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
                        }
                        break;
                    case "Fonts":
                        {
                            ret = input.Replace(input.Substring(istart, (iend - istart + 2)), Environment.GetFolderPath(Environment.SpecialFolder.Fonts));
                        }
                        break;
                    case "History":
                        {
                            ret = input.Replace(input.Substring(istart, (iend - istart + 2)), Environment.GetFolderPath(Environment.SpecialFolder.History));
                        }
                        break;
                    case "Local AppData":
                        {
                            ret = input.Replace(input.Substring(istart, (iend - istart + 2)), Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
                        }
                        break;
                    case "LocalAppDataLow":
                        {
                            //There's no /MSIX native way to querify this, so we're faking a good one...this might cause problems in the future
                            ret = input.Replace(input.Substring(istart, (iend - istart + 2)), Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "Low");
                        }
                        break;
                    // MyDocuments and Personal both map to the Personal folder, and
                    // ProgramFilesX64 maps to ProgramFiles.
                    case "MyDocuments":
                        {
                            ret = input.Replace(input.Substring(istart, (iend - istart + 2)), Environment.GetFolderPath(Environment.SpecialFolder.Personal));
                        }
                        break;
                    case "Personal":
                        {
                            ret = input.Replace(input.Substring(istart, (iend - istart + 2)), Environment.GetFolderPath(Environment.SpecialFolder.Personal));
                        }
                        break;
                    case "Profile":
                        {
                            ret = input.Replace(input.Substring(istart, (iend - istart + 2)), Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
                        }
                        break;
                    case "ProgramFiles":
                        {
                            ret = input.Replace(input.Substring(istart, (iend - istart + 2)), Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles));
                        }
                        break;
                    case "ProgramFilesX64":
                        {
                            ret = input.Replace(input.Substring(istart, (iend - istart + 2)), Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles));
                        }
                        break;
                    case "ProgramFilesX86":
                        {
                            ret = input.Replace(input.Substring(istart, (iend - istart + 2)), Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86));
                        }
                        break;
                    case "Recent":
                        {
                            ret = input.Replace(input.Substring(istart, (iend - istart + 2)), Environment.GetFolderPath(Environment.SpecialFolder.Recent));
                        }
                        break;
                    case "System":
                        {
                            ret = input.Replace(input.Substring(istart, (iend - istart + 2)), Environment.GetFolderPath(Environment.SpecialFolder.System));
                        }
                        break;
                    case "Systemx86":
                        {
                            ret = input.Replace(input.Substring(istart, (iend - istart + 2)), Environment.GetFolderPath(Environment.SpecialFolder.SystemX86));
                        }
                        break;
                    case "Windows":
                        {
                            ret = input.Replace(input.Substring(istart, (iend - istart + 2)), Environment.GetFolderPath(Environment.SpecialFolder.Windows));
                        }
                        break;
                }
            }

            return ret;
        }

        List<string> ApplyFilterList(List<string> filterlist, List<string> inputs)
        {
            // Keeps each input that does not start with any filter, ignoring case. The test is a
            // text prefix, so the filter "C:\A\Temp" removes both "C:\A\Temp\x" and
            // "C:\A\TempFiles". A failure ends the loop and returns the inputs kept so far.
            List<string> ret = new List<string>();
            try
            {
                foreach (string input in inputs)
                {
                    bool isFiltered = false;
                    foreach (string filter in filterlist)
                    {
                        if (input.ToUpper().StartsWith(filter.ToUpper()))
                        {
                            isFiltered = true;
                            break;
                        }
                    }
                    if (!isFiltered) ret.Add(input);
                }
            }
            catch (Exception Ex)
            {
                string ExMessage = Ex.Message;
            }

            return ret;
        }

        bool Look4Changes(string folder, bool TopLevelOnly = false)
        {
            // True when any subfolder of folder was created or written within the window.
            List<string> list = Look4ChangesList(folder, true, TopLevelOnly);

            if (list == null || list.Count == 0) return false; else return true;
        }

        List<string> Look4ChangesList(string folder, bool DirectoriesOnly = false, bool TopLevelOnly = false)
        {
            // Lists subfolders of folder, at all depths unless TopLevelOnly, whose creation or
            // last write falls within the window. Unless DirectoriesOnly is set, it also lists the
            // recent files inside every subfolder it visits. Files directly in folder are not
            // examined, and a missing folder gives an empty list.
            List<string> ret = new List<string>();

            try
            {
                TimeSpan ts = new TimeSpan(ConfigSearchMiniutes * TimeSpan.TicksPerMinute);
                if (Directory.Exists(folder))
                {
                    SearchOption option;
                    if (TopLevelOnly) option = SearchOption.TopDirectoryOnly; else option = SearchOption.AllDirectories;

                    //Changed from TopLevel to All 10/19/2022 so we can exclude the UWP lib folder - no effect on non UWP folders
                    foreach (var Item in Directory.EnumerateDirectories(folder, "*", option))
                    {
                        // Each folder's dates are read in their own try. With AllDirectories, an
                        // access error partway through the tree ends the enumeration, and the
                        // outer catch returns the list gathered so far.
                        try
                        {
                            DateTime dtCreation = System.IO.Directory.GetCreationTime(Item);
                            DateTime dtLastWrite = System.IO.Directory.GetLastWriteTime(Item);
                            if (DateTime.Now - dtCreation < ts || DateTime.Now - dtLastWrite < ts)
                            {
                                ret.Add(Item);
                            }
                            if (!DirectoriesOnly)
                            {
                                foreach (var ItemPart2 in Directory.EnumerateFiles(Item))
                                {
                                    try
                                    {
                                        DateTime dtCreationP2 = System.IO.Directory.GetCreationTime(ItemPart2);
                                        DateTime dtLastWriteP2 = System.IO.Directory.GetLastWriteTime(ItemPart2);
                                        if (DateTime.Now - dtCreationP2 < ts || DateTime.Now - dtLastWriteP2 < ts)
                                        {
                                            ret.Add(ItemPart2);
                                        }
                                    }
                                    catch (Exception Ex)
                                    {
                                        string ExMessage = Ex.Message;
                                    }
                                }
                            }
                        }
                        catch { }
                    }
                }
            }
            catch (Exception Ex)
            {
                string ExMessage = Ex.Message;
            }

            return ret;
        }

        bool Look4ChangedData(string folder,bool TopLevelOnly=false)
        {
            // True when Look4ChangedDataList finds at least one file.
            List<string> list = Look4ChangedDataList(folder, TopLevelOnly);

            if (list.Count > 0) return true; else return false;

        }

        List<string> Look4ChangedDataList(string folder, bool TopLevelOnly = false)
        {
            // Lists .ini, .xml, .cfg and .dat files inside subfolders whose creation or last write
            // falls within the window. Files of older subfolders, and files directly in folder,
            // are not listed.
            List<string> ret = new List<string>();

            try
            {
                TimeSpan ts = new TimeSpan(ConfigSearchMiniutes * TimeSpan.TicksPerMinute);
                if (Directory.Exists(folder))
                {
                    SearchOption option;
                    if (TopLevelOnly) option = SearchOption.TopDirectoryOnly; else option = SearchOption.AllDirectories;

                    //Changed from TopLevel to All 10/19/2022 so we can exclude the UWP lib folder - no effect on non UWP folders
                    foreach (var Item in Directory.EnumerateDirectories(folder, "*", option))
                    {
                        try
                        {
                            DateTime dtCreation = System.IO.Directory.GetCreationTime(Item);
                            DateTime dtLastWrite = System.IO.Directory.GetLastWriteTime(Item);
                            if (DateTime.Now - dtCreation < ts || DateTime.Now - dtLastWrite < ts)
                            {
                                foreach (var ItemPart2 in Directory.EnumerateFiles(Item))
                                {
                                    try
                                    {
                                        // Any name ending in desktop.ini is left out, so
                                        // "mydesktop.ini" is excluded along with "desktop.ini".
                                        if (ItemPart2.ToLower().EndsWith(".ini") && !ItemPart2.ToLower().EndsWith("desktop.ini")) ret.Add(ItemPart2);
                                        if (ItemPart2.ToLower().EndsWith(".xml")) ret.Add(ItemPart2);
                                        if (ItemPart2.ToLower().EndsWith(".cfg")) ret.Add(ItemPart2);
                                        if (ItemPart2.ToLower().EndsWith(".dat")) ret.Add(ItemPart2);
                                    }
                                    catch { }
                                }
                            }
                        }
                        catch { }
                    }
                }
            }
            catch (Exception Ex)
            {
                string ExMessage= Ex.Message;
            }

            return ret;
        }

        #endregion

        #region RegEx checking

        private void FRF_pattern_TextChanged(object sender, TextChangedEventArgs e)
        {
            // On every change, colours the pattern box and its label by whether
            // Statics.IsValidRegEx accepts the text.
            TextBox theTb = sender as TextBox;
            Label theLabel = FRF_Label_pattern;

            if (Statics.IsValidRegEx(theTb.Text))
            {
                Statics.SetUI_GoodRegEx(theTb);
                Statics.SetUI_GoodRegEx(theLabel);
            }
            else
            {
                Statics.SetUI_BadRegEx(theTb);
                Statics.SetUI_BadRegEx(theLabel);
            }
        }

        #endregion

        //This whole thing exists for one reason - so when using the Fit-to-Window zoom option to view the whole screen at once. the HorizontalScrollBar disappears.
        //Do this here and if necessary in Setup instead of tick changed tick in window
        private void Resize_UC(object sender, SizeChangedEventArgs e)
        {
            // When the content is wider than the viewport, the grid is pinned to the visible
            // width; otherwise it takes the control's new width.
            if (UC_SV.ViewportWidth != UC_SV.ExtentWidth)
                UC_MainGrid.Width = UC_SV.ViewportWidth;
            else
                UC_MainGrid.Width = e.NewSize.Width;
        }
        #endregion
    }
}

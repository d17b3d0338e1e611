/*
 * Sets up the main window at startup and supplies the helpers it relies on. The constructor reads
 * the tool options, wires the actions list, guesses the package folder (PVAD) from recently
 * created folders and creates an empty JSON config. Depending on advanced mode, it then either
 * runs everything at once or leaves the actions overlay showing. The configured search minutes are
 * shared state: both the folder scan and the recursive DLL collection use them to decide what the
 * installation created. PVAD.Text, filled by the guess, later decides how DLL mappings are
 * written, and the UsePVADStyle box it checks changes the height given to the overlays when the
 * grid resizes.
 */
using PsfJson;
using PsfTooling.PeInfo;
using PsfTooling.UserControlComponents;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using static System.Environment;

namespace PsfTooling
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        bool HaveUsedShortcutsWiz = false;
        bool HaveUsedExecutablesWiz = false;
        bool HaveUsedFTAsWiz = false;
        public string RememberedLocation_Trace = "";
        public string RememberedLocation_FileRedirection = "";
        public string RememberedLocation_DynamicLibrary = "";
        public string RememberedLocation_EnvVar = "";
        public string RememberedLocation_RegLegacy = "";
        public string RememberedLocation_WaitFor = "";

        /// <summary>
        /// Rebuilt from scratch by each GuessPVAD call; holds drive-root candidates first, then new
        /// folders under the program and data folders.
        /// </summary>
        List<PVAD_PotentialItem> PVAD_PotentialItems = new List<PVAD_PotentialItem>();
        bool SkipFtaWarning = true;
        List<string> VFS_Vars = new List<string>{
            "LocalAppData","RoamingAppData",
            "ProgramFilesX86","ProgramFilesCommonX86","ProgramFilesX64","ProgramFilesCommonX64",
            "SystemX86","System","Windows","ProgramData"
        };
        /// <summary>
        /// Replaced by a new, empty PsfJson in the constructor, whose OrigFile is shown in the JSON
        /// config view.
        /// </summary>
        PsfJson.PsfJson config = null;
        string EditedJsonConfigFilename = null;
        bool ChangesInProgress = false;
        /// <summary>
        /// The folder the running executable was loaded from, taken when the window is constructed.
        /// </summary>
        string ExecutingAssemblyFolder = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// ReadOptions must run before GuessPVAD, because SearchMinutes sets the window that counts
        /// as new.
        /// </summary>
        PsfConfiguration PsfToolingConfiguration = new PsfConfiguration();

        // Config
        public bool HaveRunEverything = false;

        public MainWindow()
        {
            InitializeComponent();
            this.Title = "PsfToolingD - The tool to inject the DEBUG version of the PSF";
            // Sends Debug output to the console, and AutoFlush writes each line immediately, so
            // startup messages appear even if a later step fails.
            Debug.Listeners.Add(new TextWriterTraceListener(Console.Out));
            Debug.AutoFlush = true;
            Debug.Indent();
            Debug.WriteLine(Title);
            Debug.WriteLine("PsfTooling: ExecutingAssemblyFolder=" + ExecutingAssemblyFolder);
            PsfToolingConfiguration.ReadOptions();
            Debug.WriteLine("PsfTooling: Configured Search minutes=" + PsfToolingConfiguration.SearchMinutes.ToString());
            // The list is created before it is bound as ItemsSource. A List raises no change
            // notifications, so the view shows later additions only when it is refreshed.
            UC_ActionsInstance.ActionList = new List<Action>();
            UC_ActionsInstance.ActionsView.ItemsSource = UC_ActionsInstance.ActionList;
            UC_ActionsInstance.ViewJsonEventHandler += ViewJsonButton;
            // Runs before AdjustMenusAndButtons, so the PVAD text and the UsePVADStyle check state
            // are already set when the menus are adjusted.
            GuessPVAD();
            config = new PsfJson.PsfJson();
            UC_JsonConfigInstance.jcfile.Text = config.OrigFile;
            AdjustMenusAndButtons();
            ImplementFixes(true);
            HideOverlays();
            Debug.WriteLine("PsfTooling: 2");
            // Without advanced mode, every step runs at startup; with it, the actions overlay is
            // shown and the user picks steps.
            if (PsfToolingConfiguration.UseAdvancedMode == false)
            {
                // Just do everything!
                StartupFixEverything(); // by default we just do it, the pre-scan just generates an informative dialog
                AdjustMenusAndButtons();
            }
            else
            {
                // Our menu item for Advanced Users has been selected
                UC_ActionOverlay.Visibility = Visibility.Visible; // We stay here
                AdjustMenusAndButtons();
            }
            // Make sure to PreScan
            if (!UC_EverythingInstance.Read_PreScan())
                MessageBox.Show("It is recommended that you run 'Pre-scan' from the menu once, prior to creating your packaging VM snapshot/checkpoint. This pre-scan helps with the detection of newly created registry items under existing keys. Registry items, unlike Registry Keys and file system folders and files, do not have timestamps.","PsfTooling",MessageBoxButton.OK,MessageBoxImage.Asterisk);
            Debug.WriteLine("PsfTooling: Initializatin complete.");

        }

        /// <summary>
        /// Fills PVAD_PotentialItems with the folders the installation created within the search
        /// minutes: new folders at the root of the system drive, which are outside the VFS known
        /// folders and so candidates for the package folder (PVAD), and new folders directly under
        /// the program and data folders, where a VFS-style install puts its files. The first
        /// drive-root candidate becomes the PVAD.
        /// </summary>
        private void GuessPVAD()
        {
            PVAD_PotentialItems.Clear();
            // For example, SearchMinutes = 60 gives a one-hour span, so only folders created
            // within the last hour count.
            TimeSpan ts = new TimeSpan(PsfToolingConfiguration.SearchMinutes * TimeSpan.TicksPerMinute);
            string pvad = "";
            // Scans the root of the drive that holds the Windows folder, for example C:\.
            foreach (string folder in NewFolders(Path.GetPathRoot(GetFolderPath(SpecialFolder.Windows)), ts))
            {
                PVAD_PotentialItems.Add(new PVAD_PotentialItem(folder));
                // Only the first drive-root folder returned becomes the PVAD; its order depends on
                // Directory.GetDirectories, so with several new root folders the others stay as
                // candidates only.
                if (pvad.Length == 0) pvad = folder;
            }
            // ProgramW6432 and CommonProgramW6432 come from environment variables and can be null;
            // NewFolders then returns an empty list.
            List<string> knownFolders = new List<string> {
                GetFolderPath(SpecialFolder.ProgramFilesX86), GetEnvironmentVariable("ProgramW6432"),
                GetFolderPath(SpecialFolder.CommonProgramFilesX86), GetEnvironmentVariable("CommonProgramW6432"),
                GetFolderPath(SpecialFolder.CommonApplicationData), GetFolderPath(SpecialFolder.LocalApplicationData),
                GetFolderPath(SpecialFolder.ApplicationData) };
            // Distinct keeps a folder that appears twice in the list from being scanned and added
            // twice.
            foreach (string known in knownFolders.Distinct())
            {
                foreach (string folder in NewFolders(known, ts))
                    PVAD_PotentialItems.Add(new PVAD_PotentialItem(folder));
            }
            PVAD.Text = pvad;
            // The box is checked only when a drive-root candidate was found; Grid_SizeChanged
            // reads this box to reserve room for the PVAD row.
            UsePVADStyle.IsChecked = pvad.Length > 0;
            Debug.WriteLine("PsfTooling: PVAD=" + pvad + " from " + PVAD_PotentialItems.Count.ToString() + " new folders.");
        }

        /// <summary>
        /// The visible subfolders of parent created within ts; none when parent is missing.
        /// </summary>
        private List<string> NewFolders(string parent, TimeSpan ts)
        {
            List<string> found = new List<string>();
            try
            {
                if (parent == null || !Directory.Exists(parent)) return found;
                foreach (string folder in Directory.GetDirectories(parent))
                {
                    DirectoryInfo di = new DirectoryInfo(folder);
                    // Hidden or system folders are skipped. A folder is kept when its age is below
                    // ts; for example, one created 10 minutes ago passes a 30-minute span, and one
                    // created 40 minutes ago does not.
                    if ((di.Attributes & (FileAttributes.Hidden | FileAttributes.System)) == 0 && (DateTime.Now - di.CreationTime) < ts)
                        found.Add(folder);
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as access denied, is logged, and the folders found before it
                // are still returned.
                Debug.WriteLine("PsfTooling: NewFolders " + parent + ": " + ex.Message);
            }
            return found;
        }

        /// <summary>
        /// True when the 64-bit PsfMonitor is wanted: for x64, and for AnyCPU unless it prefers
        /// 32-bit.
        /// </summary>
        private bool Need64Bit(BitWin bitwin)
        {
            return bitwin.exebittype == ExeBitType.x64 || (bitwin.exebittype == ExeBitType.AnyCPU && !bitwin.prefer32bit);
        }

        /// <summary>
        /// Attached to the actions control's ViewJsonEventHandler in the constructor, so the button
        /// there opens the JSON view.
        /// </summary>
        public void ViewJsonButton(object sender, EventArgs e)
        {
            ViewJson();
        }
        /// <summary>
        /// Recursively adds the DLLs in folder to dynlib.mappings and returns a text log of each
        /// decision. A DLL is taken when its folder was created, or the DLL was last written,
        /// within the search span. The mapping path is relative to the PVAD when the folder is
        /// inside it and AllwaysUseVFSREf is false; otherwise it is a VFS path. Each mapping
        /// carries the architecture read from the PE header.
        /// </summary>
        public string AddDllsToDynLib(JConfig_FixupConfig_DynamicLibraries dynlib, string folder, bool AllwaysUseVFSREf)
        {
            string ret = "AddDllsToDynLib: " + folder;
            try
            {
                // it's a bit much to capture legitimate dlls from other sources, for example, we had
                //  lib7z.dll from osdsk, which we needed (explicit link to it?!?), and which we
                //  don't want to edit (strongly signed) - and it won't for sure end up in the right bitness
                //  (which, *here* is getting to be a problem because we might have overwritten it with our one version of 7zip bitness.
                // a simple solution is to only add dll's where the top level folder is new?

                DateTime topcreationtime = Directory.GetCreationTime(folder);
                // The same span as SearchMinutes whole minutes: 10,000,000 ticks make one second,
                // so 30 minutes gives 30 × 60 × 10,000,000 = 18,000,000,000 ticks.
                TimeSpan ts = new TimeSpan(PsfToolingConfiguration.SearchMinutes * 10000000L * 60L);// ticks, 1/10 of microsecond (100), microsecond (1000), second (1000000), minute (60000000)
                bool topisnew = false;
                if ((DateTime.Now - topcreationtime) < ts)
                {
                    ret += "\n  FOLDER_IS_NEW";
                    topisnew = true;
                }
                else
                {
                    ret += "\n  FOLDER_IS_OLD";
                }
                // Only DLLs directly in this folder are examined here; subfolders are handled by
                // the recursive calls below.
                string[] allfiles = Directory.GetFiles(folder, "*.dll");
                if (allfiles != null)
                {
                    foreach (string f in allfiles)
                    {
                        try
                        {
                            // In a new folder, every DLL is taken regardless of its own
                            // timestamps.
                            bool includefile = topisnew;
                            if (includefile == false)
                            {
                                // folder is old, but we don't want to miss out on files in it.
                                DateTime dtwrite = File.GetLastWriteTime(f);
                                // In an old folder, a DLL is still taken when its last write falls
                                // inside the span, so an install that updates files in an existing
                                // folder is caught.
                                if ((DateTime.Now - dtwrite) < ts)
                                {
                                    includefile = true;
                                }
                            }
                            if (includefile)
                            {
                                string fname = f;
                                // Keeps the file name after the last backslash, for example a.dll
                                // from C:\App\bin\a.dll.
                                int i = f.LastIndexOf('\\');
                                if (i > 0)
                                    fname = f.Substring(i + 1);
                                string mapping;
                                // This is a substring test on the path text. For example, with
                                // PVAD C:\MyApp and f = C:\MyApp\bin\a.dll, skipping the PVAD
                                // length plus its separator leaves bin\a.dll.
                                if (AllwaysUseVFSREf==false && folder.Contains(this.PVAD.Text))
                                {
                                    mapping = f.Substring(this.PVAD.Text.Length+1);
                                }
                                else
                                {
                                    // Outside the PVAD, or when VFS references are forced, the
                                    // full path is converted by cFileName's VFS conversion, and
                                    // that full name is used as the mapping.
                                    cFileName cfnAsMapping = new cFileName(f);
                                    cfnAsMapping.ConvertToVFS();
                                    mapping = cfnAsMapping.GetFullName();
                                }
                                string arch = null;
                                {
                                    // check that this is even workable for the current target
                                    // Super-rare, but dotnet apps use mscoree.dll as a dynamic library, that we DO NOT replace
                                    // Just skip any dll's that are not appropriate to our target
                                    AnalyzedPeInfo api = new AnalyzedPeInfo(f);
                                    // A file without bitness information is treated as not being a
                                    // Windows PE image and is left out, with a note in the log.
                                    if ((api != null)&&(api.bitwin!=null))
                                    {
                                        switch (api.bitwin.exebittype)
                                        {
                                            case ExeBitType.x86: arch = "x86"; break;
                                            case ExeBitType.x64: arch = "x64"; break;
                                            case ExeBitType.AnyCPU: arch = "anyCPU"; break;
                                            // Any bitness other than x86, x64 or AnyCPU gives an
                                            // empty architecture string, and the DLL is still
                                            // added.
                                            default: arch = ""; break;
                                        }
                                        JConfig_FixupConfig_DllMapping newmap = new JConfig_FixupConfig_DllMapping(fname, mapping, arch);
                                        // FindSimilarMapping checks the name and architecture, so
                                        // the same DLL seen again, for example from another
                                        // folder, is logged as already present instead of being
                                        // added twice.
                                        if (dynlib.FindSimilarMapping(fname, arch) == false)
                                        {
                                            dynlib.mappings.Add(newmap);
                                            ret += "\n    MAPPING: " + (newmap).filepath + "\n";
                                        }
                                        else
                                        {
                                            ret += "\n    Already Present " + f;
                                        }
                                    }
                                    else
                                    {
                                        ret += "\n   Skipping "+mapping+" because not WinPE\n";
                                    }
                                }                              
                            }
                            else
                            {
                                ret += "\n    Skip  too old." + f;
                            }
                        }
                        catch (Exception ex)
                        {
                            // The catch is per file, so one unreadable DLL is logged and the loop
                            // goes on with the rest.
                            Debug.WriteLine("Exception in AddDllsToDynLib: " + ex.Message);
                        }

                    }
                }

                // Need to recurse folders NOT whitelisting the costly
                // stuff like microsoft,winsxs(both), microsoft.net, windows kits
                IEnumerable<string> allsub = Directory.EnumerateDirectories(folder);
                foreach (string sub in allsub)
                {
                    // Each subfolder is judged by its own creation time, not its parent's, so an
                    // old subfolder inside a new folder only contributes recently written DLLs.
                    // Its log is nested into this one.
                    ret += "\r\n  " + AddDllsToDynLib(dynlib,sub, AllwaysUseVFSREf);
                }
            }
            catch (Exception ex)
            {
                // Failures while listing this folder or its subfolders end this level, but the log
                // so far, with the exception message, is still returned to the caller.
                Debug.WriteLine("Exception in AddDllsToDynLib: " + ex.Message);
                ret += "\r\n EXCEPTION in AddDllsToDynLib: " + ex.Message;
            }
            return ret;
        }

        private string DropExternalQuotes(string inputstring)
        {
            // Removes only one pair of matching outer quotes, double or single. For example, 'abc'
            // becomes abc, while "abc' stays unchanged.
            if ((inputstring[0] == '"' && inputstring[inputstring.Length - 1] == '"') || (inputstring[0] == '\'' && inputstring[inputstring.Length - 1] == '\''))
            {
                return inputstring.Substring(1, inputstring.Length - 2);
            }
            else
            {
                return inputstring;
            }
        }
        /// <summary>
        /// Turns a path or file name into a regular expression that matches it literally at the end
        /// of a string, after dropping outer quotes and a file extension.
        /// </summary>
        private string DetoxifyRegEx(string input)
        {
            string retval = input;
            // The length check keeps a lone quote character from being stripped into a
            // negative-length substring.
            if (retval.Length > 1 && ((retval[0] == '"' && retval[retval.Length - 1] == '"') || (retval[0] == '\'' && retval[retval.Length - 1] == '\'')))
            {
                retval = retval.Substring(1, retval.Length - 2);
            }
            // We should really check for \.? or just . or nothing...
            if (retval.Contains('.'))
            {
                if (retval.Contains('\\'))
                {
                    // With a backslash present, text is cut only when the last dot comes after the
                    // last backslash, so C:\my.dir\tool keeps its dot and C:\App\tool.exe loses
                    // .exe.
                    if (retval.LastIndexOf('.') > retval.LastIndexOf('\\'))
                    {
                        retval = retval.Substring(0, retval.LastIndexOf('.'));
                    }
                }
                else
                {

                    // Without any backslash, everything from the last dot on is dropped, so
                    // setup.exe becomes setup.
                    retval = retval.Substring(0, retval.LastIndexOf('.'));
                }
            }
            // Backslashes are escaped first, so the escapes added below stay single.
            retval = retval
                .Replace("\\", "\\\\")
                .Replace("+", "\\+")
                .Replace("?", "\\?")
                .Replace("(", "\\(")
                .Replace(")", "\\)")
                .Replace("$", "\\$")
                .Replace("*", "\\*")
                .Replace(".", "\\.")
                .Replace("^", "\\^")
                .Replace("{", "\\{")
                .Replace("}", "\\}")
                .Replace("[", "\\[")
                .Replace("]", "\\]")
                .Replace("|", "\\|");
            // The trailing $ anchors the match at the end. For example, "C:\App\tool.exe" loses
            // its quotes, then .exe, then each backslash is doubled, giving C:\\App\\tool$.
            return retval + "$";
        }
        #region Resizing
        /// <summary>
        /// Sizes every overlay and its inner control to the grid. It accepts a null e so it can be
        /// called directly with the grid as sender, in which case the grid's actual size is used.
        /// </summary>
        public void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                double neww;
                double newh;

                if (e != null)
                {
                    neww = e.NewSize.Width;
                    newh = e.NewSize.Height;
                }
                else
                {
                    neww = (sender as Grid).ActualWidth;
                    newh = (sender as Grid).ActualHeight;
                }

                // Each overlay and inner control gets the grid width minus 10, and nothing changes
                // when the grid is 10 wide or less.
                double wdelta = neww - 10;
                if (wdelta > 0)
                {
                    this.Divider.Width = wdelta;
                    UC_JsonConfigOverlay.Width = wdelta;
                    UC_JsonConfigInstance.Width = wdelta;
                    UC_ShortcutsOverlay.Width = wdelta;
                    UC_ShortcutsInstance.Width = wdelta;
                    UC_ExecutablesOverlay.Width = wdelta;
                    UC_ExecutablesInstance.Width = wdelta;
                    UC_FTAsOverlay.Width = wdelta;
                    UC_FTAsInstance.Width = wdelta;
                    UC_EverythingOverlay.Width = wdelta;
                    UC_EverythingInstance.Width = wdelta;
                    UC_ActionOverlay.Width = wdelta;
                    UC_ActionsInstance.Width = wdelta;

                }
                // For example, a grid 600 high gives 600 − 46 = 554 for each overlay.
                double hdelta = newh - 25 - 5 - 16; // inexact for top menu, middle divider, bottom divider
                                                    // optionally bigger menu                
                double hdelta2 = 55;
                // When the PVAD row is in use, 36 more are taken off; continuing the example,
                // overlays get 518 and inner controls 463.
                if (this.UsePVADStyle.IsChecked == true)
                    hdelta -= 36;
                if (hdelta > 0)
                {
                    UC_JsonConfigOverlay.Height = hdelta;
                    if (hdelta > hdelta2)
                        UC_JsonConfigInstance.Height = hdelta - hdelta2;
                    UC_OptionsOverlay.Height = hdelta;
                    if (hdelta > hdelta2)
                        UC_OptionsInstance.Height = hdelta - hdelta2;
                    UC_ShortcutsOverlay.Height = hdelta;
                    if (hdelta > hdelta2)
                        UC_ShortcutsInstance.Height = hdelta - hdelta2;
                    UC_ExecutablesOverlay.Height = hdelta;
                    if (hdelta > hdelta2)
                        UC_ExecutablesInstance.Height = hdelta - hdelta2;
                    UC_FTAsOverlay.Height = hdelta;
                    if (hdelta > hdelta2)
                        UC_FTAsInstance.Height = hdelta - hdelta2;
                    UC_EverythingOverlay.Height = hdelta;
                    if (hdelta > hdelta2)
                        UC_EverythingInstance.Height = hdelta - hdelta2;
                    UC_ActionOverlay.Height = hdelta;
                    if (hdelta > hdelta2)
                        UC_ActionsInstance.Height = hdelta - hdelta2;
                }

            }
            catch
            {
            }
        }
        #endregion


        /// <summary>
        /// Opens the help: a read-only rich text box showing a flow document loaded from the
        /// assembly's embedded XAML, inside a modal FlowDocumentHelp window.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            SolidColorBrush scb_black = new SolidColorBrush(Colors.Black);
            SolidColorBrush scb_gray = new SolidColorBrush(Colors.Gray);
            FontFamily ff = new FontFamily("Microsoft Sans Serif");
            double settingfontsize = 12.0;
            // The assembly's short name is needed to build the component URI for the embedded help
            // resource.
            string myasmname = Assembly.GetExecutingAssembly().GetName().Name;

            System.Windows.Controls.RichTextBox ctlhelp = new System.Windows.Controls.RichTextBox();
            ctlhelp.FontFamily = ff;
            ctlhelp.FontSize = settingfontsize;
            ctlhelp.Foreground = scb_black;
            ctlhelp.AcceptsReturn = false;
            ctlhelp.AcceptsTab = false;
            ctlhelp.AllowDrop = false;
            ctlhelp.IsReadOnly = true;
            FlowDocument fd_help = FD_FromEmbedded(myasmname, "rtf/FlowDocMainHelp.xaml");
            ctlhelp.Document = fd_help;

            FlowDocumentHelp helpwin = new FlowDocumentHelp("PsfTooling: Help", "Basic information about the tool.", ctlhelp);
            helpwin.ShowDialog();

        }

        /// <summary>
        /// Loads embedded XAML as a FlowDocument through a relative component URI, for example
        /// /AsmName;component/rtf/FlowDocMainHelp.xaml. It returns null on any failure.
        /// </summary>
        private FlowDocument FD_FromEmbedded(string assname, string embeddedreference)
        {
            // https://developpaper.com/how-to-read-embedded-resources-from-c/
            // But the embedded references are to resources, not the assembly...
            FlowDocument retval = null;

            try
            {
                string aref = "/" + assname + ";component/" + embeddedreference;
                Uri myaaref = new Uri(aref, UriKind.Relative);
                retval = Application.LoadComponent(myaaref) as FlowDocument;
                // If the loaded object is not a FlowDocument, the cast gives null and reading Name
                // throws, so the catch makes the method return null.
                string name = retval.Name;
            }
            catch { }

            return retval;
        }

    }

}

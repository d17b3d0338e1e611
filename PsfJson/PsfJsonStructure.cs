/*
 * Holds a config.json in memory as plain objects. JConfig at the root lists applications and
 * processes, each process lists fixups named by dll, and each fixup's config has six optional
 * sections. Nullable bools and strings hold null when no value is given, while plain bools read as
 * false. ReadErrorInfo keeps where the first read problem happened. The trace section turns text
 * into enum values and gives null or NOTSPECIFIED for a spelling it does not know.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace PsfJson
{
    /// <summary>
    /// The first problem met while reading a config.json. Line, position and path are copied
    /// from the reader when this is made, since the reader moves on afterwards.
    /// </summary>
    public class ReadErrorInfo
    {
        public string message;
        public int lineNumber;
        public int linePosition;
        public string path;
        public ReadErrorInfo(JsonTextReader reader, string message)
        {
            this.message = message;
            // A null reader leaves lineNumber and linePosition at 0 and path null, which
            // FormatError takes as no location; the tests expect a missing file to give just
            // "Unknown error.".
            if (reader != null)
            {
                lineNumber = reader.LineNumber;
                linePosition = reader.LinePosition;
                // The tests show that line and position stand just after the colon of the property
                // named in the message.
                path = reader.Path;
            }
        }
        public string FormatError()
        {
            // Only null means no location; an empty path still gets the suffix.
            if (path == null)
            {
                return message;
            }
            return message + "\nLine " + lineNumber.ToString() + ", position " + linePosition.ToString() + ", path '" + path + "'.";
        }
    }

    /// <summary>
    /// enableReportError stays null when the file does not give it, and either list may be null.
    /// </summary>
    public class JConfig
    {
        public bool? enableReportError;
        public List<JConfig_Application> applications;
        public List<JConfig_Process> processes;
    }

    public class JConfig_Application
    {
        /// <summary>
        /// Readonly, so the path given to the constructor, null included, stays for the life of the
        /// object.
        /// </summary>
        private readonly string applicationpath;
        /// <summary>
        /// The absolute path of the launched program; not written to the file.
        /// </summary>
        public string applicationPath { get { return applicationpath; } }
        /// <summary>
        /// The tests fill this with ConvertNameToJsonID of the launcher's name.
        /// </summary>
        public string id;
        public string executable;
        public string arguments;
        public string workingdirectory;
        /// <summary>
        /// Free text, e.g. "-ExecutionPolicy ByPass" in the tests, not an enum.
        /// </summary>
        public string scriptExecutionMode;
        public bool? waitForDebugger;
        public bool? stopOnScriptError;
        public JConfig_Monitor monitor;
        public JConfig_StartScript startScript;
        public JConfig_EndScript endScript;
        /// <summary>
        /// Accepts null; the lookup tests build applications this way.
        /// </summary>
        public JConfig_Application(string applicationPath)
        {
            applicationpath = applicationPath;
        }
        /// <summary>
        /// The folder part of executable ("" when it has none).
        /// </summary>
        public string executableFolder
        {
            get
            {
                // A null executable gives null, so a caller can tell no executable apart from one
                // with no folder part.
                if (executable == null)
                {
                    return null;
                }
                // Either separator counts and the last one wins: in
                // "VFS\ProgramFilesX64\App\App.exe" the last backslash is at index 23, giving
                // "VFS\ProgramFilesX64\App"; "App.exe" gives "".
                int sep = executable.LastIndexOfAny(new char[] { '\\', '/' });
                return (sep < 0) ? "" : executable.Substring(0, sep);
            }
        }
    }

    public class JConfig_Monitor
    {
        public string executable;
        public string arguments;
        public bool? asadmin;
        public bool? wait;
    }

    /// <summary>
    /// Unlike JConfig_EndScript this has wait and timeout; timeout is unsigned, so it cannot hold a
    /// negative value.
    /// </summary>
    public class JConfig_StartScript
    {
        public bool? wait;
        public bool? runOnce;
        public bool? showWindow;
        public bool? runInVirtualEnvironment;
        public string scriptPath;
        public string scriptArguments;
        public uint? timeout;
    }

    public class JConfig_EndScript
    {
        public bool? runOnce;
        public bool? showWindow;
        public bool? runInVirtualEnvironment;
        public string scriptPath;
        public string scriptArguments;
    }

    public class JConfig_Process
    {
        public string executable;
        /// <summary>
        /// Null until a fixup is added, so a process without fixups is written without a list.
        /// </summary>
        public List<JConfigFixup> fixups;
    }

    /// <summary>
    /// config may be null; the tests expect a fixup given only its dll to read back that way.
    /// </summary>
    public class JConfigFixup
    {
        public string dll;
        public JConfig_FixupConfig config;
    }

    public class JConfig_FixupConfig
    {
        public JConfig_FixupConfig_Trace trace;
        public JConfig_FixupConfig_RedirectedPaths frf;
        public JConfig_FixupConfig_DynamicLibraries dynlib;
        public JConfig_FixupConfig_RegLegacyFixups reglegacy;
        public JConfig_FixupConfig_EnvVarFixups envvar;
        public JConfig_FixupConfig_WaitForDebuggerFixup waitfordebugger;
    }

    /// <summary>
    /// The WaitForDebugger fixup takes no configuration.
    /// </summary>
    public class JConfig_FixupConfig_WaitForDebuggerFixup
    {
    }

    public class JConfig_FixupConfig_Trace
    {
        public JConfig_TraceMethodValues? traceMethod;
        /// <summary>
        /// tracelevels and breakon stay null when the file has no such object.
        /// </summary>
        public JConfig_TraceLevel tracelevels;
        public JConfig_TraceBreakOn breakon;
        public bool? waitForDebugger;
        /// <summary>
        /// Plain bools: an absent key reads as false, the same as an explicit false.
        /// </summary>
        public bool traceFunctionEntry;
        public bool traceCallingModule;
        public bool ignoreDllLoad;
        /// <summary>
        /// Null or an unknown spelling gives null, so no traceMethod is written.
        /// </summary>
        public JConfig_TraceMethodValues? ConvertToTraceMethodValues(string value)
        {
            JConfig_TraceMethodValues result;
            // TryParse alone would also accept a number or a comma list, giving a value outside
            // the declared names; IsDefined turns those away. The overload used matches case, so a
            // spelling that differs from a declared name only in case counts as unknown.
            if (value != null && Enum.TryParse(value, out result) && Enum.IsDefined(typeof(JConfig_TraceMethodValues), result))
            {
                return result;
            }
            return null;
        }
        /// <summary>
        /// Null or an unknown spelling gives NOTSPECIFIED, so the level is not written.
        /// </summary>
        public JConfig_TraceValues ConvertToTraceValues(string value)
        {
            JConfig_TraceValues result;
            // Same checks as above; e.g. "loud" gives NOTSPECIFIED and "ignoreSuccess" gives that
            // value, as the tests expect.
            if (value != null && Enum.TryParse(value, out result) && Enum.IsDefined(typeof(JConfig_TraceValues), result))
            {
                return result;
            }
            return JConfig_TraceValues.NOTSPECIFIED;
        }
    }

    public class JConfig_TraceLevel
    {
        /// <summary>
        /// Sdefault stands for the file's "default" key, as the trace read test shows.
        /// </summary>
        public JConfig_TraceValues Sdefault;
        public JConfig_TraceValues dynamicLinkLibrary;
        public JConfig_TraceValues filesystem;
        public JConfig_TraceValues processAndThread;
        public JConfig_TraceValues registry;
    }

    public class JConfig_TraceBreakOn
    {
        /// <summary>
        /// Same shape as JConfig_TraceLevel; the tests read "breakon": {"filesystem":
        /// "allFailures"} into filesystem.
        /// </summary>
        public JConfig_TraceValues Sdefault;
        public JConfig_TraceValues dynamicLinkLibrary;
        public JConfig_TraceValues filesystem;
        public JConfig_TraceValues processAndThread;
        public JConfig_TraceValues registry;
    }

    public class JConfig_FixupConfig_RedirectedPaths
    {
        public List<JConfig_PackageRelative> packageRelative;
        public List<JConfig_PackageDriveRelative> packageDriveRelative;
        public List<JConfig_KnownFolders> knownFolders;
    }

    public class JConfig_PackageRelative
    {
        /// <summary>
        /// The tests set Sbase to "" and put regular expressions in patterns, e.g.
        /// ".*\.[eE][xX][eE]$" for any case of ".exe".
        /// </summary>
        public string Sbase;
        public string redirectTargetBase;
        public List<string> patterns;
        /// <summary>
        /// Null when not given, so one rule can set IsExclusion and another IsReadOnly.
        /// </summary>
        public bool? IsExclusion;
        public bool? IsReadOnly;
    }

    public class JConfig_PackageDriveRelative
    {
        public string Sbase;
        public string redirectTargetBase;
        public List<string> patterns;
        public bool? IsExclusion;
        public bool? IsReadOnly;
    }

    public class JConfig_KnownFolders
    {
        /// <summary>
        /// A known folder name such as "LocalAppData", each with its own list of relative-path
        /// rules.
        /// </summary>
        public string id;
        public List<JConfig_KF_RelativePaths> relativePaths;
    }

    public class JConfig_KF_RelativePaths
    {
        public string Sbase;
        public string redirectTargetBase;
        public List<string> patterns;
        public bool? IsExclusion;
        public bool? IsReadOnly;
    }

    public class JConfig_FixupConfig_DynamicLibraries
    {
        public bool forcePackageDllUse;
        /// <summary>
        /// Starts as an empty list, so mappings can be added without a null check.
        /// </summary>
        public List<JConfig_FixupConfig_DllMapping> mappings = new List<JConfig_FixupConfig_DllMapping>();
        /// <summary>
        /// True when a mapping has both the same name and the same architecture.
        /// </summary>
        public bool FindSimilarMapping(string name, string architecture)
        {
            foreach (JConfig_FixupConfig_DllMapping mapping in mappings)
            {
                // Plain == on strings: case matters and null matches only null, so ("a.dll",
                // "x64") is not similar to ("A.dll", "x64") or to ("a.dll", ""); an empty list
                // gives false.
                if (mapping.name == name && mapping.architecture == architecture)
                {
                    return true;
                }
            }
            return false;
        }
    }

    public class JConfig_FixupConfig_DllMapping
    {
        public string name;
        public string filepath;
        /// <summary>
        /// May be "", as for b.dll in the tests; FindSimilarMapping treats "" as a value of its
        /// own, distinct from null.
        /// </summary>
        public string architecture;
        public JConfig_FixupConfig_DllMapping(string name, string filepath, string architecture)
        {
            this.name = name;
            this.filepath = filepath;
            this.architecture = architecture;
        }
    }

    public class JConfig_FixupConfig_RegLegacyFixups
    {
        /// <summary>
        /// Created empty, like the environment variable list, so callers add to it directly.
        /// </summary>
        public List<JConfig_FixupConfig_RegLegacyFixups_Remediation> remediations = new List<JConfig_FixupConfig_RegLegacyFixups_Remediation>();
    }

    public class JConfig_FixupConfig_RegLegacyFixups_Remediation
    {
        public JConfig_FixupConfig_RegLegacyFixups_Types type;
        public JConfig_FixupConfig_RegLegacyFixups_Remediation_Hives hive;
        public JConfig_FixupConfig_RegLegacyFixups_Remediation_Accesses access;
        /// <summary>
        /// Regular expressions of key paths in the tests, e.g. "Software\Vendor\.*".
        /// </summary>
        public List<string> patterns;
    }

    public class JConfig_FixupConfig_EnvVarFixups
    {
        public List<JConfig_FixupConfig_EnvVarFixups_Remediation> remediations = new List<JConfig_FixupConfig_EnvVarFixups_Remediation>();
    }

    public class JConfig_FixupConfig_EnvVarFixups_Remediation
    {
        public string VariableName;
        public string VariableValue;
        /// <summary>
        /// Text, not a bool: the tests store "True" or "False".
        /// </summary>
        public string UseJsonReadOnly;
    }
}

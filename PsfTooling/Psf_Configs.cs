/*
 * Holds one set of launch, injection, redirection, registry, environment and script options as
 * settable properties, with no behaviour of its own. Nullable booleans let a caller tell an option
 * left unset (null) from one set to false. A few options start with explicit values instead.
 */
using System.Collections.Generic;

namespace PsfTooling
{
    public class Psf_Configs
    {
        public bool? PsfLaunch { get; set; }
        public bool? LaunchWaitForDebugger { get; set; }        
        public bool? UseVFSRef { get; set; }
        public bool? ApplyAllBitness { get; set; }
        public bool? ForceCWD { get; set; }

        public bool? InjectTrace { get; set; }
        public bool? InjectMonitor { get; set; }
        public bool? InjectFileRedirection { get; set; }

        /// <summary>
        /// Starts as true, unlike the flags above it, which start null.
        /// </summary>
        public bool? TraceUsesEtw { get; set; } = true;
        public bool? TraceWaitForDebugger { get; set; }

        /// <summary>
        /// The string options start as empty strings, so reading their Length or comparing them
        /// needs no null check.
        /// </summary>
        public string FRF_base { get; set; } = "";
        public string FRF_pattern { get; set; } = "";
        public string FRF_redirectTargetBase { get;  set; } = "";

        public bool? FRF_IsExclusion { get; set; }
        public bool? FRF_IsAllKnownFolders { get; set; }
        public bool? FRF_IsAppDataRoaming { get; set; }
        public bool? FRF_IsAppDataLocal { get; set; }
        public bool? FRF_IsReadOnly { get; set; }
        public bool? FRF_IsGeneral { get; set; }

        public bool? InjectDynamicLibrary { get; set; }

        public bool? InjectRegLegacy { get; set; }
        /// <summary>
        /// Starts as an empty list, so items can be added without creating the list first.
        /// </summary>
        public List<UserControlComponents.RegLegacyItem> RegLegacyItems { get; set; } = new List<UserControlComponents.RegLegacyItem>();
        public bool? InjectEnvVar { get; set; }
        public bool? EnvVarIsReadOnly { get; set; }

        public bool? InjectWaitForDebugger { get; set; }
        public bool? InjectScripts { get; set; }
        public bool? StopOnScriptError { get; set; }
        public bool?  ExecuteScriptByPassMode { get; set; }

        public bool? Inject_StartScript { get; set; }
        /// <summary>
        /// The start script options start with concrete values. StartScript_Timeout is a
        /// non-nullable uint, so it always holds a number and starts at 300000.
        /// </summary>
        public bool? StartScript_Wait { get; set; } = false;
        public bool? StartScript_RunOnce { get; set; } = false;
        public uint StartScript_Timeout { get; set; } = 300000;
        public bool? StartScript_ShowWindow { get; set; } = false;
        public string StartScript_ScriptPath { get; set; } = "";
        public string StartScript_scriptArguments { get; set; } = "";
        public bool? StartScript_RunInVirtualEnvironment { get; set; } = true;

        /// <summary>
        /// The end script group mirrors the start script one, without Wait or Timeout options.
        /// </summary>
        public bool? Inject_EndScript { get; set; }
        public bool? EndScript_RunOnce { get; set; } = false;
        public bool? EndScript_ShowWindow { get; set; } = false;
        public string EndScript_ScriptPath { get; set; } = "";
        public string EndScript_scriptArguments { get; set; } = "";
        public bool? EndScript_RunInVirtualEnvironment { get; set; } = true;
    }
}

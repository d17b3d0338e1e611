/*
 * Tests PsfJson.PsfJson by writing and reading config files in the temp folder and by calling its
 * lookup and ID helpers. BuildLikeTheProgram fills one config with a launcher application, a
 * process with no fixups and a catch-all process holding six fixups. The round-trip test writes
 * that config, reads it back and compares it both as text and field by field. The other file tests
 * feed hand-written JSON and check where the first problem is reported, what a missing file gives,
 * how unknown trace spellings are dropped, and that a file with problems is saved as one that
 * reads back without any.
 */
using System.Collections.Generic;
using System.IO;
using PsfJson;
using Xunit;

namespace PsfTooling.Tests
{
    public class PsfJsonTests
    {
        private static JConfigFixup Fixup(string dll, JConfig_FixupConfig config)
        {
            // Every fixup dll sits in the same VFS app folder, e.g.
            // "VFS\ProgramFilesX64\App\TraceFixup.dll".
            return new JConfigFixup() { dll = @"VFS\ProgramFilesX64\App\" + dll, config = config };
        }

        // Builds a config the way the program's Fix Everything does.
        private static PsfJson.PsfJson BuildLikeTheProgram()
        {
            PsfJson.PsfJson config = new PsfJson.PsfJson();
            JConfig_Application app = new JConfig_Application(@"C:\Pkg\PsfLauncher1.exe");
            // The ID comes from the launcher's name through the same conversion that
            // FindAndIdRules checks.
            app.id = config.ConvertNameToJsonID("PsfLauncher1");
            app.executable = @"VFS\ProgramFilesX64\App\App.exe";
            app.arguments = "";
            app.workingdirectory = @"VFS\ProgramFilesX64\App";
            app.monitor = new JConfig_Monitor() { executable = @"VFS\ProgramFilesX64\App\PsfMonitorx64.exe", asadmin = true };
            app.stopOnScriptError = false;
            app.scriptExecutionMode = "-ExecutionPolicy ByPass";
            // Every start and end script field is set, so each one is carried through the write
            // and the read.
            app.startScript = new JConfig_StartScript() { runInVirtualEnvironment = true, runOnce = false, scriptArguments = "", scriptPath = "Start.ps1", showWindow = false, wait = true, timeout = 30 };
            app.endScript = new JConfig_EndScript() { runInVirtualEnvironment = false, runOnce = true, scriptArguments = "-x", scriptPath = "End.ps1", showWindow = true };
            config.AddApplication(app);
            // No fixups list is made, so this process has none in the file.
            config.AddProcess(new JConfig_Process() { executable = "^PsfLauncher.*" });

            // One fixup for each section of JConfig_FixupConfig follows, six in all.
            JConfig_Process all = new JConfig_Process() { executable = ".*", fixups = new List<JConfigFixup>() };
            all.fixups.Add(Fixup("TraceFixup.dll", new JConfig_FixupConfig() { trace = new JConfig_FixupConfig_Trace()
                { traceMethod = JConfig_TraceMethodValues.outputDebugString, tracelevels = new JConfig_TraceLevel() { Sdefault = JConfig_TraceValues.always }, waitForDebugger = true } }));
            JConfig_FixupConfig_RedirectedPaths frf = new JConfig_FixupConfig_RedirectedPaths();
            frf.packageRelative = new List<JConfig_PackageRelative>()
            {
                new JConfig_PackageRelative() { Sbase = "", patterns = new List<string>() { @".*\.[eE][xX][eE]$", @".*\.[dD][lL][lL]$" }, IsExclusion = true },
                new JConfig_PackageRelative() { Sbase = "", patterns = new List<string>() { @".*\.[iI][nN][iI]$" }, redirectTargetBase = @"C:\Redirect", IsReadOnly = false },
            };
            JConfig_KF_RelativePaths kfrule = new JConfig_KF_RelativePaths() { Sbase = "", patterns = new List<string>() { ".*" }, IsReadOnly = true };
            frf.knownFolders = new List<JConfig_KnownFolders>() { new JConfig_KnownFolders() { id = "LocalAppData", relativePaths = new List<JConfig_KF_RelativePaths>() { kfrule } } };
            all.fixups.Add(Fixup("FileRedirectionFixup.dll", new JConfig_FixupConfig() { frf = frf }));
            JConfig_FixupConfig_DynamicLibraries dynlib = new JConfig_FixupConfig_DynamicLibraries() { forcePackageDllUse = true };
            dynlib.mappings.Add(new JConfig_FixupConfig_DllMapping("a.dll", @"VFS\ProgramFilesX64\App\a.dll", "x64"));
            // The empty architecture on b.dll also goes through the round trip, beside "x64".
            dynlib.mappings.Add(new JConfig_FixupConfig_DllMapping("b.dll", @"VFS\ProgramFilesX64\App\b.dll", ""));
            all.fixups.Add(Fixup("DynamicLibraryFixup.dll", new JConfig_FixupConfig() { dynlib = dynlib }));
            JConfig_FixupConfig_RegLegacyFixups reg = new JConfig_FixupConfig_RegLegacyFixups();
            reg.remediations.Add(new JConfig_FixupConfig_RegLegacyFixups_Remediation() { type = JConfig_FixupConfig_RegLegacyFixups_Types.ModifyKeyAccess,
                hive = JConfig_FixupConfig_RegLegacyFixups_Remediation_Hives.HKCU, patterns = new List<string>() { @"Software\Vendor\.*" }, access = JConfig_FixupConfig_RegLegacyFixups_Remediation_Accesses.Full2R });
            reg.remediations.Add(new JConfig_FixupConfig_RegLegacyFixups_Remediation() { type = JConfig_FixupConfig_RegLegacyFixups_Types.FakeDelete,
                hive = JConfig_FixupConfig_RegLegacyFixups_Remediation_Hives.HKLM, patterns = new List<string>() { @"Software\Old\.*" }, access = JConfig_FixupConfig_RegLegacyFixups_Remediation_Accesses.NotAllowed });
            all.fixups.Add(Fixup("RegLegacyFixups.dll", new JConfig_FixupConfig() { reglegacy = reg }));
            JConfig_FixupConfig_EnvVarFixups env = new JConfig_FixupConfig_EnvVarFixups();
            // UseJsonReadOnly is given as text, "True" here and "False" below.
            env.remediations.Add(new JConfig_FixupConfig_EnvVarFixups_Remediation() { VariableName = "APPHOME", VariableValue = @"C:\App", UseJsonReadOnly = "True" });
            env.remediations.Add(new JConfig_FixupConfig_EnvVarFixups_Remediation() { VariableName = "APPMODE", VariableValue = "1", UseJsonReadOnly = "False" });
            all.fixups.Add(Fixup("EnvVarFixup.dll", new JConfig_FixupConfig() { envvar = env }));
            // An empty settings object is all the WaitForDebugger fixup carries.
            all.fixups.Add(Fixup("WaitForDebuggerFixup.dll", new JConfig_FixupConfig() { waitfordebugger = new JConfig_FixupConfig_WaitForDebuggerFixup() }));
            config.AddProcess(all);
            return config;
        }

        [Fact]
        public void WrittenConfigReadsBackToTheSameText()
        {
            PsfJson.PsfJson config = BuildLikeTheProgram();
            // GetTempFileName creates an empty file that WriteFile replaces; finally deletes it
            // even when an assertion fails.
            string path = Path.GetTempFileName();
            try
            {
                Assert.True(config.WriteFile(path));
                PsfJson.PsfJson back = new PsfJson.PsfJson();
                Assert.True(back.ReadFile(path));
                Assert.Null(back.readErrorInfo);
                // OrigFile keeps the text exactly as read, and GetUpdatedFormat of the unchanged
                // object gives the same text, so writing what was read changes nothing.
                Assert.Equal(File.ReadAllText(path), back.OrigFile);
                Assert.Equal(back.OrigFile, back.GetUpdatedFormat);

                Assert.True(back.jconfig.applications[0].startScript.wait);
                // processes[0] is the launcher entry without fixups; index 1 is the catch-all.
                List<JConfigFixup> fixups = back.jconfig.processes[1].fixups;
                Assert.Equal(6, fixups.Count);
                // The expected indices are each one past where the fixup was added in
                // BuildLikeTheProgram: trace at 1, dynlib at 3, reglegacy at 4, envvar at 5.
                Assert.True(fixups[1].config.trace.waitForDebugger);
                Assert.Equal("x64", fixups[3].config.dynlib.mappings[0].architecture);
                Assert.Equal(2, fixups[3].config.dynlib.mappings.Count);
                Assert.Equal(JConfig_FixupConfig_RegLegacyFixups_Types.FakeDelete, fixups[4].config.reglegacy.remediations[1].type);
                Assert.Equal(2, fixups[4].config.reglegacy.remediations.Count);
                Assert.Equal("APPMODE", fixups[5].config.envvar.remediations[1].VariableName);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void UnknownParameterIsTheFirstReadProblem()
        {
            string path = Path.GetTempFileName();
            try
            {
                // The unknown key sits between two known ones, so this shows that reading goes on
                // past it and still fills processes.
                File.WriteAllText(path, "{\n  \"enableReportError\": true,\n  \"bogus\": 1,\n  \"processes\": []\n}");
                PsfJson.PsfJson config = new PsfJson.PsfJson();
                // ReadFile returns true even with a read problem; the problem is only recorded.
                Assert.True(config.ReadFile(path));
                Assert.Equal("Unexpected parameter bogus\nLine 3, position 10, path 'bogus'.", config.readErrorInfo.FormatError());
                Assert.Empty(config.jconfig.processes);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void MissingFileIsAnUnknownError()
        {
            PsfJson.PsfJson config = new PsfJson.PsfJson();
            // The folder does not exist, so ReadFile is expected to fail and record an error with
            // no location.
            Assert.False(config.ReadFile(Path.Combine(Path.GetTempPath(), "no-such-dir", "config.json")));
            Assert.Equal("Unknown error.", config.readErrorInfo.FormatError());
        }

        [Fact]
        public void UnknownTraceSpellingsAreLeftOut()
        {
            string path = Path.GetTempFileName();
            try
            {
                // The file uses the key "traceLevels", which is read into tracelevels; "smoke" and
                // "loud" are unknown spellings.
                File.WriteAllText(path, "{\"processes\": [{\"executable\": \".*\", \"fixups\": [{\"dll\": \"TraceFixup.dll\", \"config\": " +
                    "{\"traceMethod\": \"smoke\", \"traceLevels\": {\"default\": \"loud\", \"registry\": \"ignoreSuccess\"}}}]}]}");
                PsfJson.PsfJson config = new PsfJson.PsfJson();
                Assert.True(config.ReadFile(path));
                JConfig_FixupConfig_Trace trace = config.jconfig.processes[0].fixups[0].config.trace;
                Assert.Null(trace.traceMethod);
                Assert.Equal(JConfig_TraceValues.NOTSPECIFIED, trace.tracelevels.Sdefault);
                string written = config.GetUpdatedFormat;
                // The key "default" is absent from the rewritten text, while the known registry
                // level is kept.
                Assert.DoesNotContain("default", written);
                Assert.Contains("\"registry\": \"ignoreSuccess\"", written);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ReadConfigSavesAndReadsBack()
        {
            string path = Path.GetTempFileName();
            try
            {
                // MFRFixup.dll's config is not understood, the dynlib fixup lists config before
                // dll, and EnvVarFixup.dll has no config at all.
                File.WriteAllText(path, "{\"processes\": [{\"executable\": \".*\", \"fixups\": [" +
                    "{\"dll\": \"MFRFixup.dll\", \"config\": {\"overrideLocalRedirections\": [{\"name\": \"x\"}]}}, " +
                    "{\"dll\": \"TraceFixup.dll\", \"config\": {\"breakon\": {\"filesystem\": \"allFailures\"}, \"traceFunctionEntry\": true, \"traceCallingModule\": true, \"ignoreDllLoad\": true}}, " +
                    "{\"config\": {\"forcePackageDllUse\": true}, \"dll\": \"DynamicLibraryFixup.dll\"}, {\"dll\": \"EnvVarFixup.dll\"}]}, " +
                    "{\"executable\": \"App.exe\"}]}");
                PsfJson.PsfJson config = new PsfJson.PsfJson();
                Assert.True(config.ReadFile(path));
                Assert.Equal("App.exe", config.jconfig.processes[1].executable);
                // Position 80 is the colon after "config" on the only line; App.exe at
                // processes[1] is still read after the problem.
                Assert.Equal("Unexpected parameter config\nLine 1, position 80, path 'processes[0].fixups[0].config'.", config.readErrorInfo.FormatError());
                // Writing over the same file is expected to give text that reads back with no
                // problem.
                Assert.True(config.WriteFile(path));

                PsfJson.PsfJson back = new PsfJson.PsfJson();
                Assert.True(back.ReadFile(path));
                Assert.Null(back.readErrorInfo);
                Assert.Equal(back.OrigFile, back.GetUpdatedFormat);
                List<JConfigFixup> fixups = back.jconfig.processes[0].fixups;
                // All four fixups remain, the MFR one included, in the order they were read.
                Assert.Equal(4, fixups.Count);
                JConfig_FixupConfig_Trace trace = fixups[1].config.trace;
                Assert.Equal(JConfig_TraceValues.allFailures, trace.breakon.filesystem);
                Assert.True(trace.traceFunctionEntry && trace.traceCallingModule && trace.ignoreDllLoad);
                // EnvVarFixup.dll had no config, and it stays null after the rewrite.
                Assert.Null(fixups[3].config);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void FindAndIdRules()
        {
            PsfJson.PsfJson config = new PsfJson.PsfJson();
            // Applications are built with a null path, which the constructor allows.
            JConfig_Application barfoo = new JConfig_Application(null) { executable = @"C:\App\BarFoo.exe" };
            config.AddApplication(barfoo);
            config.AddApplication(new JConfig_Application(null) { executable = @"C:\App\Foo.exe" });
            // The assertions accept a match on the end of the executable path, case ignored, with
            // the earlier application winning: "C:\App\BarFoo.exe" ends with "foo.exe" and was
            // added before Foo.exe, while "Foo" without its extension finds nothing.
            Assert.Same(barfoo, config.FindApplicationByTargetProcessName("foo.EXE"));
            Assert.Null(config.FindApplicationByTargetProcessName("Foo"));

            JConfig_Process app = new JConfig_Process() { executable = "App.exe" };
            config.AddProcess(new JConfig_Process() { executable = ".*" });
            config.AddProcess(app);
            // The ".*" process added first is not returned for "APP.EXE", and "pp.exe" does not
            // match "App.exe", so the name is compared whole, case ignored.
            Assert.Same(app, config.FindProcessByExecutableName("APP.EXE"));
            Assert.Null(config.FindProcessByExecutableName("pp.exe"));

            // The expected ID is upper case, drops "_" and "+", and spells the digit 2 as "TWO".
            Assert.Equal("MYAPPTWO", config.ConvertNameToJsonID("My_App2+"));
        }
    }
}

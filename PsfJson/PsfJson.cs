/*
 * Loads a JSON configuration of applications and processes into an in-memory JConfig tree, lets
 * callers inspect and extend it, and writes it back out as indented JSON. ReadFile keeps the raw
 * text in origfile and walks one shared JsonTextReader through the document. Each nested object or
 * array is handed to a helper that consumes it up to its own closing token and then returns
 * control to its caller, and the first problem met anywhere is kept in readErrorInfo. Which config
 * reader a fixup gets depends on substrings of its dll name, and the writer repeats those same
 * tests. WriteCurrFile turns jconfig back into text in currfile, which both GetUpdatedFormat and
 * WriteFile rely on, and it drops or normalizes several values on the way, so a saved file need
 * not match the one read. The constructors build an empty tree first, so Add, Get and Find members
 * can be used without any ReadFile.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.IO;
using System;

namespace PsfJson
{
    /// <summary>
    /// One instance holds one configuration at a time. jconfig is the tree that every reader helper
    /// fills and every writer helper walks. origfile and currfile are text snapshots of the input
    /// and of the latest serialization, and readErrorInfo keeps the first read problem for as long
    /// as nothing outside resets it.
    /// </summary>
    public class PsfJson
    {
        /// <summary>
        /// Public, and replaced wholesale by AddFrame and ReadFile, so a reference taken before a
        /// ReadFile call still points at the old tree afterwards. The Add, Get and Find members all
        /// go through this field. After reading a file that has no "applications" or "processes"
        /// property, the matching list is null, and AddApplication, AddProcess, GetAppCount or
        /// GetProcCount on that list then throws a NullReferenceException.
        /// </summary>
        public JConfig jconfig;
        /// <summary>
        /// Text of the last file read, or the serialized empty frame right after construction. Only
        /// ReadFile and AddFrame assign it, and ReadFile does so before parsing, so it holds the
        /// new file's text even when the parse fails.
        /// </summary>
        private string origfile;
        /// <summary>
        /// Text produced by the last WriteCurrFile call. Construction already fills it, because
        /// AddFrame reads GetUpdatedFormat on a non-null tree, so it is never null on an instance
        /// built by either constructor.
        /// </summary>
        private string currfile;
        public PsfJsonVersion JsonVersion;
        /// <summary>
        /// Public, so a caller can inspect it after ReadFile and set it back to null before another
        /// read. Every assignment in the reader helpers sits behind a null check, so whatever is
        /// stored first stays until a caller clears it.
        /// </summary>
        public ReadErrorInfo readErrorInfo = null;
        /// <summary>
        /// Read-only view of origfile. Unlike GetUpdatedFormat, reading it has no side effect.
        /// Comparing the two strings shows whether the current tree serializes to exactly the text
        /// that was read, or, on a fresh instance, whether anything has been added to the empty
        /// frame.
        /// </summary>
        public string OrigFile
        {
            get { return origfile; }
        }
        /// <summary>
        /// Every read of this property re-serializes jconfig into currfile. Reading it has a side
        /// effect and costs a full write. When jconfig is null, the previous currfile is returned.
        /// </summary>
        public string GetUpdatedFormat
        {
            get
            {
                // The serialization runs before the return, so the caller sees the tree as it is
                // now, including any Add calls or direct edits to jconfig made since the last read
                // or write.
                WriteCurrFile();
                return currfile;
                
            }
        }
        /// <summary>
        /// Builds an empty tree straight away, so jconfig, both of its lists, origfile and currfile
        /// are non-null on a new instance and ReadFile is optional.
        /// </summary>
        public PsfJson()
        {
            JsonVersion = PsfJsonVersion.Latest;
            AddFrame();
        }
        /// <summary>
        /// Same as the parameterless constructor, except that the version comes from the caller
        /// instead of being PsfJsonVersion.Latest.
        /// </summary>
        public PsfJson(PsfJsonVersion version)
        {
            JsonVersion = version;
            AddFrame();
        }
        /// <summary>
        /// Write-only. WriteCurrFile emits enableReportError only when it is true, so setting false
        /// or null removes the property from the next output. The value goes onto the current
        /// jconfig and is lost when a later ReadFile replaces the tree.
        /// </summary>
        public bool? SetEnableReportError { set { jconfig.enableReportError = value; } }
        /// <summary>
        /// Appends at the end without any duplicate check, so two applications with the same
        /// executable can both be stored. FindApplicationByTargetProcessName then returns the
        /// earlier of them, and WriteApplications writes both in list order.
        /// </summary>
        public void AddApplication(JConfig_Application app)
        {
            jconfig.applications.Add(app);
        }
        /// <summary>
        /// Counts the current list. After reading a file without an applications array the list is
        /// null and this getter throws instead of returning 0.
        /// </summary>
        public int GetAppCount { get { return jconfig.applications.Count; } }
        /// <summary>
        /// Appends at the end with no duplicate check. FindProcessByExecutableName returns the
        /// first of several equal executables, and WriteProcesses writes every entry in list order.
        /// </summary>
        public void AddProcess(JConfig_Process process)
        {
            jconfig.processes.Add(process);
        }
        /// <summary>
        /// Same null rule as GetAppCount: after a read without a processes array this getter throws
        /// rather than returning 0.
        /// </summary>
        public int GetProcCount { get { return jconfig.processes.Count; } }
        /// <summary>
        /// Returns null when exeName is null or when nothing matches. Both strings are upper-cased
        /// for each comparison, so the search costs one ToUpper on exeName per application until a
        /// match is found.
        /// </summary>
        public JConfig_Application FindApplicationByTargetProcessName(string exeName)
        {
            JConfig_Application resulta = null;
            if (exeName != null)
            {
                // A null list, as left by ReadFile for a file without an applications array,
                // counts as no match instead of throwing.
                if (jconfig.applications != null)
                {
                    foreach (JConfig_Application app in jconfig.applications)
                    {
                        // This is a case-insensitive suffix test on the full executable path. For
                        // example, "C:\App\Foo.exe" matches "foo.exe", and so does
                        // "C:\App\BarFoo.exe". The first matching application in list order is
                        // returned. An application with a null executable throws here.
                        if (app.executable.ToUpper().EndsWith(exeName.ToUpper()))
                        {
                            resulta = app;
                        }
                        if (resulta != null)
                        {
                            break;
                        }
                    }
                }
            }
            return resulta;
        }
        /// <summary>
        /// Compares the stored executable string as a whole. A process stored as a bare file name
        /// such as "foo.exe" therefore only matches that bare name, not a full path ending in it. A
        /// process whose executable is null throws at ToUpper, and a null list counts as no match.
        /// </summary>
        public JConfig_Process FindProcessByExecutableName(string name)
        {
            JConfig_Process resultp = null;
            if (name != null)
            {
                // As in the application search, a null list left by ReadFile is treated as having
                // no processes.
                if (jconfig.processes != null)
                {
                    foreach (JConfig_Process process in jconfig.processes)
                    {
                        // Unlike the application search, this needs the whole executable string to
                        // be equal, ignoring case. The first match in list order is returned, and
                        // null is returned when there is no match or the name is null.
                        if (process.executable.ToUpper().Equals(name.ToUpper()))
                        {
                            resultp = process;
                        }
                        if (resultp != null)
                        {
                            break;
                        }
                    }
                }
            }
            return resultp;
        }
        /// <summary>
        /// This upper-cases the name, strips '_' and '+', and spells out each digit. For example,
        /// "My_App2+" becomes "MYAPPTWO". The words added contain no digits, so the order of the
        /// digit replacements does not change the result. A null name throws at ToUpper.
        /// </summary>
        public string ConvertNameToJsonID(string name)
        {
            string resultString = name.ToUpper();

            // Only '_' and '+' are removed. Spaces, dots, hyphens and every other character pass
            // through, upper-cased, so "My App.exe" becomes "MY APP.EXE".
            resultString = resultString.Replace("_", "");
            resultString = resultString.Replace("+", "");
            // Digits are replaced one digit value at a time, across the whole string. For example,
            // "10" first becomes "1Zero" and then "OneZero", and the final ToUpper turns it into
            // "ONEZERO".
            resultString = resultString.Replace("0", "Zero");
            resultString = resultString.Replace("1", "One");
            resultString = resultString.Replace("2", "Two");
            resultString = resultString.Replace("3", "Three");
            resultString = resultString.Replace("4", "Four");
            resultString = resultString.Replace("5", "Five");
            resultString = resultString.Replace("6", "Six");
            resultString = resultString.Replace("7", "Seven");
            resultString = resultString.Replace("8", "Eight");
            resultString = resultString.Replace("9", "Nine");

            // This last ToUpper is needed because the spelled-out digits are mixed case. For
            // example, "Ab1" becomes "AB1", then "ABOne", and only this call turns it into
            // "ABONE".
            return resultString.ToUpper();
        }
        /// <summary>
        /// Replaces jconfig with a fresh tree, discarding whatever was there, and refreshes
        /// origfile and currfile from it. It is called from both constructors.
        /// </summary>
        private void AddFrame()
        {
            jconfig = new JConfig();
            jconfig.enableReportError = true;
            // The lists are created here so the Add and Get members work on a new instance without
            // a prior read. An empty list serializes as an empty array, so the frame text contains
            // "applications": [] and "processes": [].
            jconfig.applications = new List<JConfig_Application>();
            jconfig.processes = new List<JConfig_Process>();
            // The original text is set to the serialized empty frame, so OrigFile can be compared
            // against GetUpdatedFormat to see whether anything was added. Because
            // enableReportError is true, this frame includes "enableReportError": true.
            origfile = GetUpdatedFormat;
        }
        /// <summary>
        /// Returns true once at least one JSON object start has been seen. origfile is replaced
        /// with the file text before parsing, even if parsing later fails. jconfig is replaced by
        /// an empty JConfig whose lists stay null unless the file has "applications" or
        /// "processes".
        /// </summary>
        public bool ReadFile(string path)
        {
            bool succeeded = false;
            try
            {
                // A missing or locked file makes this constructor throw. That lands in the catch
                // at the end, so the recorded message is "Unknown error." and the result is false.
                StreamReader sr = new StreamReader(path);
                // origfile keeps the exact text read, so it can be compared with the re-serialized
                // form.
                origfile = sr.ReadToEnd();
                sr.Close();
                // Tokens are pulled one at a time from the in-memory copy. Every helper below
                // shares this one reader, so each helper must leave it on the last token it
                // consumed, and its caller's next Read moves on from there.
                JsonTextReader reader = new JsonTextReader(new StringReader(this.origfile));


                if (reader != null)
                {
                    // The tree is replaced before any token is read. If parsing later throws,
                    // jconfig keeps whatever part was already filled, with a null list for any
                    // array whose reader had not yet returned.
                    jconfig = new JConfig();
                    string currentPath = reader.Path;
                    // Each recognized property hands the reader to a helper that consumes its
                    // whole value, so this loop resumes at the next root-level property. The value
                    // of an unknown property is not consumed, and its tokens are met here one by
                    // one.
                    while (reader.Read())
                    {
                        switch(reader.TokenType)
                        {
                            case JsonToken.StartObject:
                                {
                                    // Success only means an object was opened. Unknown properties
                                    // and tokens are recorded in readErrorInfo but do not make the
                                    // result false.
                                    succeeded = true;
                                    break;
                                }
                            case JsonToken.PropertyName:
                                {
                                    // A property name's Value is its text, so the switch matches
                                    // exact, case-sensitive names. For example, "Applications" or
                                    // "enablereporterror" falls to the default branch and is
                                    // recorded as an unexpected parameter.
                                    switch (reader.Value as string)
                                    {
                                        case "enableReportError":
                                            {
                                                // Read moves onto the value. A value that is neither
                                                // Boolean nor String, such as null or a number,
                                                // leaves enableReportError unchanged and records
                                                // nothing.
                                                reader.Read();
                                                if (reader.TokenType == JsonToken.Boolean)
                                                {
                                                    // A boolean given as the string "true" or "false" is
                                                    // also accepted. Any other string makes
                                                    // Convert.ToBoolean throw, and the catch at the end
                                                    // of ReadFile turns that into "Unknown error." and a
                                                    // false result.
                                                    jconfig.enableReportError = Convert.ToBoolean(reader.Value);
                                                }
                                                else if (reader.TokenType == JsonToken.String)
                                                {
                                                    jconfig.enableReportError = Convert.ToBoolean(reader.Value as string);
                                                }
                                                break;
                                            }
                                        case "applications":
                                            {
                                                // ReadApplications makes its own first Read, so the
                                                // reader must still be on the property name here. A
                                                // second "applications" property later in the file
                                                // replaces this list instead of adding to it.
                                                jconfig.applications = ReadApplications(reader);
                                                break;
                                            }
                                        case "processes":
                                            {
                                                // A second "processes" property replaces the list
                                                // read for the first, in the same way as for
                                                // applications.
                                                jconfig.processes = ReadProcesses(reader);
                                                break;
                                            }
                                        default:
                                            {
                                                // Only the first problem is kept. readErrorInfo is
                                                // only assigned while it is null, so one set by an
                                                // earlier read on the same instance stays in place.
                                                if (readErrorInfo == null)
                                                {
                                                    readErrorInfo = new ReadErrorInfo(reader, "Unexpected parameter " + reader.Value.ToString());
                                                }
                                                break;
                                            }
                                    }
                                    break;
                                }
                            // A bare StartArray at root level is passed over without recording
                            // anything.
                            case JsonToken.StartArray:
                                {
                                    break;
                                }
                            // The root object's EndObject ends up here, as does the EndObject of
                            // an object met because an unknown property's value was not consumed.
                            case JsonToken.EndObject:
                                {
                                    break;
                                }
                            default:
                                {
                                    // Any other token here, such as a primitive value of an
                                    // unknown property, is recorded as "Unexpected token" plus the
                                    // token type. The unknown property's name has usually just set
                                    // readErrorInfo, so its value adds nothing new.
                                    if (readErrorInfo == null)
                                    {
                                        readErrorInfo = new ReadErrorInfo(reader, "Unexpected token " + reader.TokenType.ToString());
                                    }
                                    break;
                                }
                        }
                    }
                }
                else
                {
                    succeeded = false;
                    if (readErrorInfo == null)
                    {
                        readErrorInfo = new ReadErrorInfo(null, "Unable to open file.");
                    }
                }
            }
            catch
            {
                // JSON syntax errors from the reader, failed boolean or number conversions in the
                // helpers and file access errors all end here. The result is false even if an
                // object start had already been seen and succeeded had been set to true.
                succeeded = false;
                if (readErrorInfo == null)
                {
                    readErrorInfo = new ReadErrorInfo(null, "Unknown error.");
                }
            }
            return succeeded;
        }
        /// <summary>
        /// Called with the reader on the "applications" property name. If the next token is not an
        /// array start, an empty list is returned and the value is not consumed.
        /// </summary>
        private List<JConfig_Application> ReadApplications(JsonTextReader reader)
        {
            List<JConfig_Application> listsApps = new List<JConfig_Application>();
            reader.Read();
            if (reader.TokenType == JsonToken.StartArray)
            {
                // The loop reads element by element. Each object is handed to ReadApplication and
                // returns here just after that object's EndObject.
                while (reader.Read())
                {
                    switch (reader.TokenType)
                    {
                        case JsonToken.StartObject:
                            {
                                // Each element is read by ReadApplication up to and including its
                                // EndObject, so the loop resumes at the next element or at
                                // EndArray.
                                listsApps.Add(ReadApplication(reader));
                                break;
                            }
                        case JsonToken.EndArray:
                            {
                                return listsApps;
                            }
                        default:
                            {
                                // A non-object element, such as a bare string or number, is
                                // recorded and left out of the list.
                                if (readErrorInfo == null)
                                {
                                    readErrorInfo = new ReadErrorInfo(reader, "Unexpected token " + reader.TokenType.ToString());
                                }
                                break;
                            }
                    }
                }
            }
            // Reached when the value was not an array, or when the tokens ran out before the
            // array's EndArray.
            return listsApps;
        }
        /// <summary>
        /// Returns at the first EndObject its own loop sees. The monitor and script objects are
        /// consumed by their readers through their own EndObject, so the one seen here belongs to
        /// the application. If the tokens run out first, the partly filled application is still
        /// returned.
        /// </summary>
        private JConfig_Application ReadApplication(JsonTextReader reader)
        {
            // The reader is on the StartObject of one application. Properties with the wrong token
            // type are skipped without an error, and the field keeps its default.
            JConfig_Application application = new JConfig_Application(null);
            while (reader.Read())
            {
                switch (reader.TokenType)
                {
                    case JsonToken.PropertyName:
                        {
                            switch (reader.Value as string)
                            {
                                case "id":
                                    {
                                        reader.Read();
                                        if (reader.TokenType == JsonToken.String)
                                        {
                                            application.id = (reader.Value as string);
                                        }
                                        break;
                                    }
                                case "waitForDebugger":
                                    {
                                        reader.Read();
                                        if (reader.TokenType == JsonToken.Boolean)
                                        {
                                            // For a Boolean token the reader's Value is a boxed
                                            // bool, so this conversion cannot fail. The string
                                            // branch below is the one that can throw.
                                            application.waitForDebugger = Convert.ToBoolean(reader.Value);
                                        }
                                        else if (reader.TokenType == JsonToken.String)
                                        {
                                            // Convert.ToBoolean on a string accepts "true" or
                                            // "false" in any letter case. A string such as "yes"
                                            // or "1" throws a FormatException that ends the whole
                                            // read through ReadFile's catch.
                                            application.waitForDebugger = Convert.ToBoolean(reader.Value as string);
                                        }
                                        break;
                                    }
                                case "executable":
                                    {
                                        reader.Read();
                                        if (reader.TokenType == JsonToken.String)
                                        {
                                            application.executable = (reader.Value as string);
                                        }
                                        break;
                                    }
                                case "arguments":
                                    {
                                        reader.Read();
                                        if (reader.TokenType == JsonToken.String)
                                        {
                                            application.arguments = (reader.Value as string);
                                        }
                                        break;
                                    }
                                case "workingDirectory":
                                    {
                                        reader.Read();
                                        if (reader.TokenType == JsonToken.String)
                                        {
                                            // The JSON name is "workingDirectory", while the field
                                            // is workingdirectory. WriteApplications writes it
                                            // back under the camel-case JSON name.
                                            application.workingdirectory = (reader.Value as string);
                                        }
                                        break;
                                    }
                                case "stopOnScriptError":
                                    {
                                        reader.Read();
                                        if (reader.TokenType == JsonToken.Boolean)
                                        {
                                            application.stopOnScriptError = Convert.ToBoolean(reader.Value);
                                        }
                                        else if (reader.TokenType == JsonToken.String)
                                        {
                                            application.stopOnScriptError = Convert.ToBoolean(reader.Value as string);
                                        }
                                        break;
                                    }
                                case "scriptExecutionMode":
                                    {
                                        reader.Read();
                                        if (reader.TokenType == JsonToken.String)
                                        {
                                            // Stored exactly as given, including an empty string,
                                            // which WriteApplications later treats as unset and
                                            // omits.
                                            application.scriptExecutionMode = (reader.Value as string);
                                        }
                                        break;
                                    }
                                case "monitor":
                                    {
                                        // Only an object value is read. A null or other value
                                        // leaves monitor unset, and WriteApplications then writes
                                        // no monitor object for this application.
                                        reader.Read();
                                        if (reader.TokenType == JsonToken.StartObject)
                                        {
                                            // ReadMonitor is entered on the StartObject, which its
                                            // loop ignores before reading properties.
                                            application.monitor = ReadMonitor(reader);
                                        }
                                        break;
                                    }
                                case "startScript":
                                    {
                                        reader.Read();
                                        if (reader.TokenType == JsonToken.StartObject)
                                        {
                                            // ReadStartScript is entered on the startScript
                                            // object's StartObject, as ReadMonitor is on the
                                            // monitor's, and it returns on that object's
                                            // EndObject.
                                            application.startScript = ReadStartScript(reader);
                                        }
                                        break;
                                    }
                                case "endScript":
                                    {
                                        reader.Read();
                                        if (reader.TokenType == JsonToken.StartObject)
                                        {
                                            // Same entry rule for the end script. A non-object
                                            // value leaves endScript unset, so no endScript is
                                            // written back.
                                            application.endScript = ReadEndScript(reader);
                                        }
                                        break;
                                    }
                                default:
                                    {
                                        // An unknown application property is recorded, but its
                                        // value is not consumed. A primitive value then reaches
                                        // the default token branch below, which records nothing
                                        // more because readErrorInfo is already set.
                                        if (readErrorInfo == null)
                                        {
                                            readErrorInfo = new ReadErrorInfo(reader, "Unexpected parameter " + reader.Value.ToString());
                                        }
                                        break;
                                    }
                            }
                            break;
                        }
                    case JsonToken.EndObject:
                        {
                            return application;
                        }
                    default:
                        {
                            if (readErrorInfo == null)
                            {
                                readErrorInfo = new ReadErrorInfo(reader, "Unexpected token " + reader.TokenType.ToString());
                            }
                            break;
                        }
                }
            }
            return application;
        }
        /// <summary>
        /// The loop returns at the first EndObject. Since the monitor has no nested objects, that
        /// is the monitor's own closing brace.
        /// </summary>
        private JConfig_Monitor ReadMonitor(JsonTextReader reader)
        {
            JConfig_Monitor monitor = new JConfig_Monitor();
            while (reader.Read())
            {
                switch (reader.TokenType)
                {
                    case JsonToken.StartObject:
                        {
                            break;
                        }
                    case JsonToken.PropertyName:
                        {
                            switch (reader.Value as string)
                            {
                                case "executable":
                                    {
                                        reader.Read();
                                        if (reader.TokenType == JsonToken.String)
                                        {
                                            monitor.executable = (reader.Value as string);
                                        }
                                        break;
                                    }
                                case "arguments":
                                    {
                                        reader.Read();
                                        if (reader.TokenType == JsonToken.String)
                                        {
                                            monitor.arguments = (reader.Value as string);
                                        }
                                        break;
                                    }
                                // The switch is case-sensitive and the JSON key is "asadmin" in
                                // all lower case, so a file that spells it "asAdmin" gets it
                                // reported as an unexpected parameter and not stored.
                                case "asadmin":
                                    {
                                        reader.Read();
                                        if (reader.TokenType == JsonToken.Boolean)
                                        {
                                            monitor.asadmin = Convert.ToBoolean(reader.Value);
                                        }
                                        else if (reader.TokenType == JsonToken.String)
                                        {
                                            monitor.asadmin = Convert.ToBoolean(reader.Value as string);
                                        }
                                        break;
                                    }
                                // wait takes a JSON boolean or a "true"/"false" string.
                                // WriteApplications writes it back whenever it is set, false
                                // included.
                                case "wait":
                                    {
                                        reader.Read();
                                        if (reader.TokenType == JsonToken.Boolean)
                                        {
                                            monitor.wait = Convert.ToBoolean(reader.Value);
                                        }
                                        else if (reader.TokenType == JsonToken.String)
                                        {
                                            monitor.wait = Convert.ToBoolean(reader.Value as string);
                                        }
                                        break;
                                    }
                                default:
                                    {
                                        if (readErrorInfo == null)
                                        {
                                            readErrorInfo = new ReadErrorInfo(reader, "Unexpected parameter " + reader.Value.ToString());
                                        }
                                        break;
                                    }
                            }
                            break;
                        }
                    case JsonToken.EndObject:
                        {
                            return monitor;
                        }
                    default:
                        {
                            if (readErrorInfo == null)
                            {
                                readErrorInfo = new ReadErrorInfo(reader, "Unexpected token " + reader.TokenType.ToString());
                            }
                            break;
                        }
                }
            }
            return monitor;
        }
        /// <summary>
        /// Entered on the startScript StartObject. It returns at the first EndObject, which is the
        /// script's own, since a start script has no nested objects.
        /// </summary>
        private JConfig_StartScript ReadStartScript(JsonTextReader reader)
        {
            JConfig_StartScript script = new JConfig_StartScript();
            while (reader.Read())
            {
                switch (reader.TokenType)
                {
                    case JsonToken.StartObject:
                        {
                            break;
                        }
                    case JsonToken.PropertyName:
                        {
                            switch (reader.Value as string)
                            {
                                // The file's "waitForScriptToFinish" is kept in the field wait,
                                // and WriteApplications writes it back under the same JSON name
                                // together with the timeout.
                                case "waitForScriptToFinish":
                                    {
                                        reader.Read();
                                        if (reader.TokenType == JsonToken.Boolean)
                                        {
                                            script.wait = Convert.ToBoolean(reader.Value);
                                        }
                                        else if (reader.TokenType == JsonToken.String)
                                        {
                                            script.wait = Convert.ToBoolean(reader.Value as string);
                                        }
                                        break;
                                    }
                                case "runOnce":
                                    {
                                        reader.Read();
                                        if (reader.TokenType == JsonToken.Boolean)
                                        {
                                            script.runOnce = Convert.ToBoolean(reader.Value);
                                        }
                                        else if (reader.TokenType == JsonToken.String)
                                        {
                                            script.runOnce = Convert.ToBoolean(reader.Value as string);
                                        }
                                        break;
                                    }
                                // An Integer token goes through Convert.ToUInt32, so a negative or
                                // too-large number throws and fails the whole read through
                                // ReadFile's catch. A string that is not a valid unsigned number
                                // gives 0 instead. For example, "30" gives 30 and "abc" gives 0.
                                case "timeout":
                                    {
                                        reader.Read();
                                        if (reader.TokenType == JsonToken.Integer)
                                        {
                                            script.timeout = Convert.ToUInt32(reader.Value);
                                        }
                                        else if (reader.TokenType == JsonToken.String)
                                        {
                                            try
                                            {
                                                script.timeout = Convert.ToUInt32(reader.Value as string);
                                            }
                                            catch
                                            {
                                                script.timeout = 0;
                                            }

                                        }
                                        break;
                                    }
                                case "showWindow":
                                    {
                                        reader.Read();
                                        if (reader.TokenType == JsonToken.Boolean)
                                        {
                                            // showWindow, runOnce and runInVirtualEnvironment all
                                            // follow the same rule: a JSON boolean is taken
                                            // directly, and a string must spell true or false.
                                            script.showWindow = Convert.ToBoolean(reader.Value);
                                        }
                                        else if (reader.TokenType == JsonToken.String)
                                        {
                                            script.showWindow = Convert.ToBoolean(reader.Value as string);
                                        }
                                        break;
                                    }
                                case "scriptPath":
                                    {
                                        reader.Read();
                                        if (reader.TokenType == JsonToken.String)
                                        {
                                            // A non-string scriptPath, such as a number or null,
                                            // leaves the field unset, and the writer then omits
                                            // it.
                                            script.scriptPath = (reader.Value as string);
                                        }
                                        break;
                                    }
                                case "scriptArguments":
                                    {
                                        reader.Read();
                                        if (reader.TokenType == JsonToken.String)
                                        {
                                            script.scriptArguments = (reader.Value as string);
                                        }
                                        break;
                                    }
                                case "runInVirtualEnvironment":
                                    {
                                        reader.Read();
                                        if (reader.TokenType == JsonToken.Boolean)
                                        {
                                            script.runInVirtualEnvironment = Convert.ToBoolean(reader.Value);
                                        }
                                        else if (reader.TokenType == JsonToken.String)
                                        {
                                            script.runInVirtualEnvironment = Convert.ToBoolean(reader.Value as string);
                                        }
                                        break;
                                    }
                                default:
                                    {
                                        if (readErrorInfo == null)
                                        {
                                            readErrorInfo = new ReadErrorInfo(reader, "Unexpected parameter " + reader.Value.ToString());
                                        }
                                        break;
                                    }
                            }
                            break;
                        }
                    case JsonToken.EndObject:
                        {
                            return script;
                        }
                    default:
                        {
                            if (readErrorInfo == null)
                            {
                                readErrorInfo = new ReadErrorInfo(reader, "Unexpected token " + reader.TokenType.ToString());
                            }
                            break;
                        }
                }
            }
            return script;
        }
        /// <summary>
        /// Same pattern as ReadStartScript, but an end script knows no wait or timeout. A
        /// "waitForScriptToFinish" or "timeout" key here goes to the default branch and is not
        /// stored.
        /// </summary>
        private JConfig_EndScript ReadEndScript(JsonTextReader reader)
        {
            JConfig_EndScript script = new JConfig_EndScript();
            while (reader.Read())
            {
                switch (reader.TokenType)
                {
                    case JsonToken.StartObject:
                        {
                            break;
                        }
                    case JsonToken.PropertyName:
                        {
                            switch (reader.Value as string)
                            {
                                case "runOnce":
                                    {
                                        reader.Read();
                                        if (reader.TokenType == JsonToken.Boolean)
                                        {
                                            script.runOnce = Convert.ToBoolean(reader.Value);
                                        }
                                        else if (reader.TokenType == JsonToken.String)
                                        {
                                            script.runOnce = Convert.ToBoolean(reader.Value as string);
                                        }
                                        break;
                                    }
                                case "showWindow":
                                    {
                                        reader.Read();
                                        if (reader.TokenType == JsonToken.Boolean)
                                        {
                                            script.showWindow = Convert.ToBoolean(reader.Value);
                                        }
                                        else if (reader.TokenType == JsonToken.String)
                                        {
                                            script.showWindow = Convert.ToBoolean(reader.Value as string);
                                        }
                                        break;
                                    }
                                case "scriptPath":
                                    {
                                        reader.Read();
                                        if (reader.TokenType == JsonToken.String)
                                        {
                                            script.scriptPath = (reader.Value as string);
                                        }
                                        break;
                                    }
                                case "scriptArguments":
                                    {
                                        reader.Read();
                                        if (reader.TokenType == JsonToken.String)
                                        {
                                            script.scriptArguments = (reader.Value as string);
                                        }
                                        break;
                                    }
                                case "runInVirtualEnvironment":
                                    {
                                        reader.Read();
                                        if (reader.TokenType == JsonToken.Boolean)
                                        {
                                            script.runInVirtualEnvironment = Convert.ToBoolean(reader.Value);
                                        }
                                        else if (reader.TokenType == JsonToken.String)
                                        {
                                            script.runInVirtualEnvironment = Convert.ToBoolean(reader.Value as string);
                                        }
                                        break;
                                    }
                                default:
                                    {
                                        if (readErrorInfo == null)
                                        {
                                            readErrorInfo = new ReadErrorInfo(reader, "Unexpected parameter " + reader.Value.ToString());
                                        }
                                        break;
                                    }
                            }
                            break;
                        }
                    case JsonToken.EndObject:
                        {
                            return script;
                        }
                    default:
                        {
                            if (readErrorInfo == null)
                            {
                                readErrorInfo = new ReadErrorInfo(reader, "Unexpected token " + reader.TokenType.ToString());
                            }
                            break;
                        }
                }
            }
            return script;
        }
        /// <summary>
        /// Same framing as ReadApplications: an array is expected right after the "processes"
        /// property name, otherwise an empty list is returned.
        /// </summary>
        private List<JConfig_Process> ReadProcesses(JsonTextReader reader)
        {
            List<JConfig_Process> resultprocesses = new List<JConfig_Process>();
            reader.Read();
            if(reader.TokenType == JsonToken.StartArray)
            {
                while (reader.Read())
                {
                    switch (reader.TokenType)
                    {
                        case JsonToken.StartObject:
                            {
                                resultprocesses.Add(ReadProcess(reader));
                                break;
                            }
                        case JsonToken.EndArray:
                            {
                                return resultprocesses;
                            }
                        default:
                            {
                                if (readErrorInfo == null)
                                {
                                    readErrorInfo = new ReadErrorInfo(reader, "Unexpected token " + reader.TokenType.ToString());
                                }
                                break;
                            }
                    }
                }
            }
            return resultprocesses;
        }
        /// <summary>
        /// Entered on a process's StartObject. A process knows only "executable" and "fixups". A
        /// fixups value other than an array leaves fixups unset, and WriteProcesses then writes no
        /// fixups property for this process.
        /// </summary>
        private JConfig_Process ReadProcess(JsonTextReader reader)
        {
            JConfig_Process process = new JConfig_Process();
            while (reader.Read())
            {
                switch (reader.TokenType)
                {
                    case JsonToken.PropertyName:
                        {
                            switch (reader.Value as string)
                            {
                                case "executable":
                                    {
                                        reader.Read();
                                        if (reader.TokenType == JsonToken.String)
                                        {
                                            // This text is what FindProcessByExecutableName later
                                            // compares in full, ignoring case.
                                            process.executable = (reader.Value as string);
                                        }
                                        break;
                                    }
                                case "fixups":
                                    {
                                        reader.Read();
                                        if (reader.TokenType == JsonToken.StartArray)
                                        {
                                            // ReadShims is entered with the reader already on
                                            // StartArray, so its first Read gets the first element
                                            // or EndArray.
                                            process.fixups = ReadShims(reader);
                                        }
                                        break;
                                    }
                                default:
                                    {
                                        if (readErrorInfo == null)
                                        {
                                            readErrorInfo = new ReadErrorInfo(reader, "Unexpected parameter " + reader.Value.ToString());
                                        }
                                        break;
                                    }
                            }
                            break;
                        }
                    case JsonToken.EndObject:
                        {
                            return process;
                        }
                    default:
                        {
                            if (readErrorInfo == null)
                            {
                                readErrorInfo = new ReadErrorInfo(reader, "Unexpected token " + reader.TokenType.ToString());
                            }
                            break;
                        }
                }
            }
            return process;
        }
        /// <summary>
        /// Returns at the fixups EndArray, with the fixups in file order. A non-object element is
        /// recorded and not added.
        /// </summary>
        private List<JConfigFixup> ReadShims(JsonTextReader reader)
        {
            List<JConfigFixup> listsfixups = new List<JConfigFixup>();
            while (reader.Read())
            {
                switch (reader.TokenType)
                {
                    case JsonToken.StartObject:
                        {
                            listsfixups.Add(ReadFixup(reader));
                            break;
                        }
                    case JsonToken.EndArray:
                        {
                            return listsfixups;
                        }
                    default:
                        {
                            if (readErrorInfo == null)
                            {
                                readErrorInfo = new ReadErrorInfo(reader, "Unexpected token " + reader.TokenType.ToString());
                            }
                            break;
                        }
                }
            }
            return listsfixups;
        }
        /// <summary>
        /// The reader is on the fixup's StartObject, and the method returns at its EndObject. A
        /// "dll" whose value is not a string leaves dll null, because `as string` yields null.
        /// </summary>
        private JConfigFixup ReadFixup(JsonTextReader reader)
        {
            JConfigFixup fixup = new JConfigFixup();
            while (reader.Read())
            {
                switch (reader.TokenType)
                {
                    case JsonToken.PropertyName:
                        {
                            switch (reader.Value as string)
                            {
                                case "dll":
                                    {
                                        reader.Read();
                                        {
                                            fixup.dll = (reader.Value as string);
                                        }
                                        break;
                                    }
                                case "config":
                                    {
                                        // The fixup type comes from the dll read earlier in the
                                        // same object, so "dll" must come before "config" in the
                                        // file. If config comes first, dll is still null, no
                                        // branch matches, and no config is stored. A
                                        // WaitForDebugger dll never gets a config object built.
                                        // A config that is not read is skipped whole, so the
                                        // reader stays on this fixup.
                                        if (fixup.dll != null && fixup.dll.ToUpper().Contains("WAITFORDEBUGGER")) { reader.Skip(); break; }
                                        // Matching is a case-insensitive substring test, so
                                        // "TraceFixup64.dll" selects the trace reader. The first
                                        // branch that matches wins, so the order of these tests
                                        // decides a dll name that contains more than one keyword.
                                        if (fixup.dll != null && fixup.dll.ToUpper().Contains("TRACEFIXUP"))
                                        {
                                            fixup.config = new JConfig_FixupConfig();
                                            // The config reader starts from the "config" property
                                            // name, because no Read has been made since it was
                                            // matched. Each config reader then reads past the
                                            // opening token itself.
                                            fixup.config.trace = ReadConfigTrace(reader);
                                        }
                                        else if (fixup.dll != null && fixup.dll.ToUpper().Contains("FILEREDIRECTIONFIXUP"))
                                        {
                                            fixup.config = new JConfig_FixupConfig();
                                            fixup.config.frf = ReadConfigFileRedirection(reader);
                                        }
                                        else if (fixup.dll != null && fixup.dll.ToUpper().Contains("DYNAMICLIBRARYFIXUP"))
                                        {
                                            fixup.config = new JConfig_FixupConfig();
                                            fixup.config.dynlib = ReadConfigDynamicLibrary(reader);
                                        }
                                        else if (fixup.dll != null && fixup.dll.ToUpper().Contains("REGLEGACYFIXUPS"))
                                        {
                                            fixup.config = new JConfig_FixupConfig();
                                            // The registry config is an array, not an object.
                                            // ReadConfigRegLegacy walks the array's start, its
                                            // single object and the "remediation" list, and
                                            // returns at the outer EndArray.
                                            fixup.config.reglegacy = ReadConfigRegLegacy(reader);
                                        }
                                        else if (fixup.dll != null && fixup.dll.ToUpper().Contains("ENVVARFIXUP"))
                                        {
                                            fixup.config = new JConfig_FixupConfig();
                                            // ReadConfigEnvVar stops on the config object's
                                            // EndObject and leaves the reader there. The next Read
                                            // in this loop then moves to the fixup's next property
                                            // or to its EndObject.
                                            fixup.config.envvar = ReadConfigEnvVar(reader);
                                        }
                                        else
                                        {
                                            if (readErrorInfo == null)
                                            {
                                                // reader.Value is still the property name here, so
                                                // the message reads "Unexpected parameter config",
                                                // whatever the dll is.
                                                readErrorInfo = new ReadErrorInfo(reader, "Unexpected parameter " + reader.Value.ToString());
                                            }
                                            reader.Skip();
                                        }
                                        break;
                                    }
                                default:
                                    {
                                        // An unknown fixup property is recorded, but its value is
                                        // not consumed. A primitive value then reaches the default
                                        // token branch below, and an object value has its tokens
                                        // read as if they belonged to this fixup.
                                        if (readErrorInfo == null)
                                        {
                                            readErrorInfo = new ReadErrorInfo(reader, "Unexpected parameter " + reader.Value.ToString());
                                        }
                                        break;
                                    }
                            }
                            break;
                        }
                    case JsonToken.EndObject:
                        {
                            return fixup;
                        }
                    default:
                        {
                            if (readErrorInfo == null)
                            {
                                readErrorInfo = new ReadErrorInfo(reader, "Unexpected token " + reader.TokenType.ToString());
                            }
                            break;
                        }
                }
            }
            return fixup;
        }
        /// <summary>
        /// Entered on the "config" property name. The following StartObject is ignored, and the
        /// first EndObject returns. Nested traceLevels and breakon objects are read by their own
        /// loops up to their own EndObject, so that EndObject is not seen here.
        /// </summary>
        private JConfig_FixupConfig_Trace ReadConfigTrace(JsonTextReader reader)
        {
            JConfig_FixupConfig_Trace trace = new JConfig_FixupConfig_Trace();
            while (reader.Read())
            {
                switch (reader.TokenType)
                {
                    case JsonToken.PropertyName:
                        {
                            switch (reader.Value as string)
                            {
                                case "traceMethod":
                                    {
                                        string TraceMethodValue;
                                        reader.Read();
                                        {
                                            TraceMethodValue = (reader.Value as string);
                                        }
                                        // The text is passed to ConvertToTraceMethodValues as
                                        // read; a non-string value arrives as null.
                                        trace.traceMethod = trace.ConvertToTraceMethodValues(TraceMethodValue);
                                        break;
                                    }
                                case "waitForDebugger":
                                    {
                                        reader.Read();
                                        {
                                            // waitForDebugger and the flags below take a JSON
                                            // boolean (as the writer writes them) or a string. A
                                            // string other than "true" or "false" throws and fails
                                            // the read.
                                            trace.waitForDebugger = Convert.ToBoolean(reader.Value);
                                        }
                                        break;
                                    }
                                case "traceFunctionEntry":
                                    {
                                        reader.Read();
                                        {
                                            trace.traceFunctionEntry = Convert.ToBoolean(reader.Value);
                                        }
                                        break;
                                    }
                                case "traceCallingModule":
                                    {
                                        reader.Read();
                                        {
                                            trace.traceCallingModule = Convert.ToBoolean(reader.Value);
                                        }
                                        break;
                                    }
                                case "ignoreDllLoad":
                                    {
                                        reader.Read();
                                        {
                                            trace.ignoreDllLoad = Convert.ToBoolean(reader.Value);
                                        }
                                        break;
                                    }
                                case "traceLevels":
                                    {
                                        // A second "traceLevels" property replaces the first
                                        // object rather than merging into it. The same holds for
                                        // "breakon".
                                        trace.tracelevels = ReadConfigTraceLevels(reader);
                                        break;
                                    }
                                case "breakon":
                                    {
                                        // Read with exactly the same keys and conversion as
                                        // traceLevels, but stored in a separate object and written
                                        // back under "breakon".
                                        trace.breakon = ReadConfigTraceBreakOn(reader);
                                        break;
                                    }
                                default:
                                    {
                                        if (readErrorInfo == null)
                                        {
                                            readErrorInfo = new ReadErrorInfo(reader, "Unexpected parameter " + reader.Value.ToString());
                                        }
                                        break;
                                    }
                            }
                            break;
                        }
                    case JsonToken.EndObject:
                        {
                            return trace;
                        }
                    // The config object's own StartObject is met on the first Read, because the
                    // method is entered on the property name, and it is passed over here.
                    case JsonToken.StartObject:
                        {
                            break;
                        }
                    default:
                        {
                            if (readErrorInfo == null)
                            {
                                readErrorInfo = new ReadErrorInfo(reader, "Unexpected token " + reader.TokenType.ToString());
                            }
                            break;
                        }
                }
            }
            return trace;
        }
        /// <summary>
        /// Entered on the "traceLevels" name. Its first Read meets the StartObject, which is passed
        /// over below, and the first EndObject returns. Levels not named in the file keep whatever
        /// the JConfig_TraceLevel constructor sets, and WriteProcesses omits any level equal to
        /// NOTSPECIFIED.
        /// </summary>
        private JConfig_TraceLevel ReadConfigTraceLevels(JsonTextReader reader)
        {
            JConfig_TraceLevel TraceLevel = new JConfig_TraceLevel();
            while (reader.Read())
            {
                switch (reader.TokenType)
                {
                    case JsonToken.PropertyName:
                        {
                            switch (reader.Value as string)
                            {
                                // The JSON key "default" is held in the field Sdefault, and
                                // WriteProcesses writes it back as "default".
                                case "default":
                                    {
                                        string TraceValue;
                                        reader.Read();
                                        {
                                            TraceValue = (reader.Value as string);
                                        }
                                        // ConvertToTraceValues is an instance method, so a
                                        // throwaway trace object is created only to call it.
                                        TraceLevel.Sdefault = new JConfig_FixupConfig_Trace().ConvertToTraceValues(TraceValue);
                                        break;
                                    }
                                case "dynamicLinkLibrary":
                                    {
                                        string TraceValue;
                                        reader.Read();
                                        {
                                            TraceValue = (reader.Value as string);
                                        }
                                        TraceLevel.dynamicLinkLibrary = new JConfig_FixupConfig_Trace().ConvertToTraceValues(TraceValue);
                                        break;
                                    }
                                case "filesystem":
                                    {
                                        string TraceValue;
                                        reader.Read();
                                        {
                                            TraceValue = (reader.Value as string);
                                        }
                                        TraceLevel.filesystem = new JConfig_FixupConfig_Trace().ConvertToTraceValues(TraceValue);
                                        break;
                                    }
                                case "processAndThread":
                                    {
                                        string TraceValue;
                                        reader.Read();
                                        {
                                            TraceValue = (reader.Value as string);
                                        }
                                        TraceLevel.processAndThread = new JConfig_FixupConfig_Trace().ConvertToTraceValues(TraceValue);
                                        break;
                                    }
                                case "registry":
                                    {
                                        string TraceValue;
                                        reader.Read();
                                        {
                                            TraceValue = (reader.Value as string);
                                        }
                                        TraceLevel.registry = new JConfig_FixupConfig_Trace().ConvertToTraceValues(TraceValue);
                                        break;
                                    }
                                default:
                                    {
                                        if (readErrorInfo == null)
                                        {
                                            readErrorInfo = new ReadErrorInfo(reader, "Unexpected parameter " + reader.Value.ToString());
                                        }
                                        break;
                                    }
                            }
                            break;
                        }
                    case JsonToken.EndObject:
                        {
                            return TraceLevel;
                        }
                    case JsonToken.StartObject:
                        {
                            break;
                        }
                    default:
                        {
                            if (readErrorInfo == null)
                            {
                                readErrorInfo = new ReadErrorInfo(reader, "Unexpected token " + reader.TokenType.ToString());
                            }
                            break;
                        }
                }
            }
            return TraceLevel;
        }
        /// <summary>
        /// Same shape as ReadConfigTraceLevels, filling a JConfig_TraceBreakOn. The five keys,
        /// their conversion and the entry and exit rules are identical.
        /// </summary>
        private JConfig_TraceBreakOn ReadConfigTraceBreakOn(JsonTextReader reader)
        {
            JConfig_TraceBreakOn breakon = new JConfig_TraceBreakOn();
            while (reader.Read())
            {
                switch (reader.TokenType)
                {
                    case JsonToken.PropertyName:
                        {
                            switch (reader.Value as string)
                            {
                                case "default":
                                    {
                                        string TraceValue;
                                        reader.Read();
                                        {
                                            TraceValue = (reader.Value as string);
                                        }
                                        breakon.Sdefault = new JConfig_FixupConfig_Trace().ConvertToTraceValues(TraceValue);
                                        break;
                                    }
                                case "dynamicLinkLibrary":
                                    {
                                        string TraceValue;
                                        reader.Read();
                                        {
                                            TraceValue = (reader.Value as string);
                                        }
                                        breakon.dynamicLinkLibrary = new JConfig_FixupConfig_Trace().ConvertToTraceValues(TraceValue);
                                        break;
                                    }
                                case "filesystem":
                                    {
                                        string TraceValue;
                                        reader.Read();
                                        {
                                            TraceValue = (reader.Value as string);
                                        }
                                        breakon.filesystem = new JConfig_FixupConfig_Trace().ConvertToTraceValues(TraceValue);
                                        break;
                                    }
                                case "processAndThread":
                                    {
                                        string TraceValue;
                                        reader.Read();
                                        {
                                            TraceValue = (reader.Value as string);
                                        }
                                        breakon.processAndThread = new JConfig_FixupConfig_Trace().ConvertToTraceValues(TraceValue);
                                        break;
                                    }
                                case "registry":
                                    {
                                        string TraceValue;
                                        reader.Read();
                                        {
                                            TraceValue = (reader.Value as string);
                                        }
                                        breakon.registry = new JConfig_FixupConfig_Trace().ConvertToTraceValues(TraceValue);
                                        break;
                                    }
                                default:
                                    {
                                        if (readErrorInfo == null)
                                        {
                                            readErrorInfo = new ReadErrorInfo(reader, "Unexpected parameter " + reader.Value.ToString());
                                        }
                                        break;
                                    }
                            }
                            break;
                        }
                    case JsonToken.EndObject:
                        {
                            return breakon;
                        }
                    case JsonToken.StartObject:
                        {
                            break;
                        }
                    default:
                        {
                            if (readErrorInfo == null)
                            {
                                readErrorInfo = new ReadErrorInfo(reader, "Unexpected token " + reader.TokenType.ToString());
                            }
                            break;
                        }
                }
            }
            return breakon;
        }
        /// <summary>
        /// Returns null when the config has no "redirectedPaths" property. The writer then
        /// writes an empty redirectedPaths object.
        /// </summary>
        private JConfig_FixupConfig_RedirectedPaths ReadConfigFileRedirection(JsonTextReader reader)
        {
            JConfig_FixupConfig_RedirectedPaths frf = null;
            while (reader.Read())
            {
                switch (reader.TokenType)
                {
                    case JsonToken.PropertyName:
                        {
                            switch (reader.Value as string)
                            {
                                case "redirectedPaths":
                                    {

                                        // ReadRedirectedPaths is entered on the name and returns
                                        // at the redirectedPaths EndObject, so the next EndObject
                                        // seen here is the config's own.
                                        frf = ReadRedirectedPaths(reader);
                                        break;
                                    }
                                default:
                                    {
                                        if (readErrorInfo == null)
                                        {
                                            readErrorInfo = new ReadErrorInfo(reader, "Unexpected parameter " + reader.Value.ToString());
                                        }
                                        break;
                                    }
                            }
                            break;
                        }
                    case JsonToken.EndObject:
                        {
                            return frf;
                        }
                    case JsonToken.StartObject:
                        {
                            break;
                        }
                    default:
                        {
                            if (readErrorInfo == null)
                            {
                                readErrorInfo = new ReadErrorInfo(reader, "Unexpected token " + reader.TokenType.ToString());
                            }
                            break;
                        }
                }
            }
            return frf;
        }
        /// <summary>
        /// Every return hands back the object created at the start, so it is non-null even when
        /// none of the three lists is present. WriteProcesses writes only the lists that are
        /// non-null.
        /// </summary>
        private JConfig_FixupConfig_RedirectedPaths ReadRedirectedPaths(JsonTextReader reader)
        {
            JConfig_FixupConfig_RedirectedPaths frf = new JConfig_FixupConfig_RedirectedPaths();
            while (reader.Read())
            {
                switch (reader.TokenType)
                {
                    case JsonToken.PropertyName:
                        {
                            switch (reader.Value as string)
                            {
                                case "packageRelative":
                                    {
                                        frf.packageRelative = ReadPackageRelative(reader);
                                        break;
                                    }
                                case "packageDriveRelative":
                                    {
                                        frf.packageDriveRelative = ReadPackageDriveRelative(reader);
                                        break;
                                    }
                                case "knownFolders":
                                    {
                                        // knownFolders is a list of objects, each with an id and
                                        // its own relativePaths list. These are read two levels
                                        // down, by ReadKnownFoldersReference and then
                                        // ReadKFRelativePaths.
                                        frf.knownFolders = ReadKnownFolders(reader);
                                        break;
                                    }
                                default:
                                    {
                                        if (readErrorInfo == null)
                                        {
                                            readErrorInfo = new ReadErrorInfo(reader, "Unexpected parameter " + reader.Value.ToString());
                                        }
                                        break;
                                    }
                            }
                            break;
                        }
                    case JsonToken.EndObject:
                        {
                            return frf;
                        }
                    case JsonToken.StartObject:
                        {
                            break;
                        }
                    default:
                        {
                            if (readErrorInfo == null)
                            {
                                readErrorInfo = new ReadErrorInfo(reader, "Unexpected token " + reader.TokenType.ToString());
                            }
                            break;
                        }
                }
            }
            return frf;
        }
        /// <summary>
        /// Entered on the property name. The StartArray that follows is ignored, and each object is
        /// read by ReadPRReference up to its EndObject. The list ends at EndArray.
        /// </summary>
        private List<JConfig_PackageRelative> ReadPackageRelative(JsonTextReader reader)
        {
            List<JConfig_PackageRelative> pr = new List<JConfig_PackageRelative>();
            while (reader.Read())
            {
                switch (reader.TokenType)
                {
                    case JsonToken.StartObject:
                        {
                            JConfig_PackageRelative PackageRelative = ReadPRReference(reader);
                            if (PackageRelative != null)
                            {
                                pr.Add(PackageRelative);
                            }
                            break;
                        }
                    case JsonToken.EndArray:
                        {
                            return pr;
                        }
                    // The StartArray here is the list's own opening bracket, met on the first Read
                    // after the property name.
                    case JsonToken.EndObject:
                    case JsonToken.StartArray:
                        {
                            break;
                        }
                    default:
                        {
                            if (readErrorInfo == null)
                            {
                                readErrorInfo = new ReadErrorInfo(reader, "Unexpected token " + reader.TokenType.ToString());
                            }
                            break;
                        }
                }
            }
            return pr;
        }
        /// <summary>
        /// Same framing as ReadPackageRelative, with each object read by ReadPDRReference and the
        /// list returned at EndArray.
        /// </summary>
        private List<JConfig_PackageDriveRelative> ReadPackageDriveRelative(JsonTextReader reader)
        {
            List<JConfig_PackageDriveRelative> pdr = new List<JConfig_PackageDriveRelative>();
            while (reader.Read())
            {
                switch (reader.TokenType)
                {
                    case JsonToken.StartObject:
                        {
                            JConfig_PackageDriveRelative PackageDriveRelative = ReadPDRReference(reader);
                            if (PackageDriveRelative != null)
                            {
                                pdr.Add(PackageDriveRelative);
                            }
                            break;
                        }
                    case JsonToken.EndArray:
                        {
                            return pdr;
                        }
                    case JsonToken.EndObject:
                    case JsonToken.StartArray:
                        {
                            break;
                        }
                    default:
                        {
                            if (readErrorInfo == null)
                            {
                                readErrorInfo = new ReadErrorInfo(reader, "Unexpected token " + reader.TokenType.ToString());
                            }
                            break;
                        }
                }
            }
            return pdr;
        }
        /// <summary>
        /// Same framing again. Each object is one known folder, read by ReadKnownFoldersReference.
        /// </summary>
        private List<JConfig_KnownFolders> ReadKnownFolders(JsonTextReader reader)
        {
            List<JConfig_KnownFolders> kf = new List<JConfig_KnownFolders>();
            while (reader.Read())
            {
                switch (reader.TokenType)
                {
                    case JsonToken.StartObject:
                        {
                            JConfig_KnownFolders KnownFolders = ReadKnownFoldersReference(reader);
                            if (KnownFolders != null)
                            {
                                kf.Add(KnownFolders);
                            }
                            break;
                        }
                    case JsonToken.EndArray:
                        {
                            return kf;
                        }
                    case JsonToken.EndObject:
                    case JsonToken.StartArray:
                        {
                            break;
                        }
                    default:
                        {
                            if (readErrorInfo == null)
                            {
                                readErrorInfo = new ReadErrorInfo(reader, "Unexpected token " + reader.TokenType.ToString());
                            }
                            break;
                        }
                }
            }
            return kf;
        }
        /// <summary>
        /// Entered on an entry's StartObject, it returns at that entry's EndObject. The nested
        /// "patterns" array is consumed whole by ReadPatterns, so no EndObject from another level
        /// is met first.
        /// </summary>
        private JConfig_PackageRelative ReadPRReference(JsonTextReader reader)
        {
            JConfig_PackageRelative pr = new JConfig_PackageRelative();
            while (reader.Read())
            {
                switch (reader.TokenType)
                {
                    case JsonToken.PropertyName:
                        {
                            switch (reader.Value as string)
                            {
                                case "base":
                                    {
                                        reader.Read();
                                        {
                                            // base is stored in Sbase. A non-string value gives
                                            // null, which WriteProcesses treats as absent and
                                            // omits.
                                            pr.Sbase = (reader.Value as string);
                                        }
                                        break;
                                    }
                                case "patterns":
                                    {
                                        pr.patterns = ReadPatterns(reader);
                                        break;
                                    }
                                case "isExclusion":
                                    {
                                        try
                                        {
                                            reader.Read();
                                            // Only a JSON boolean gives a value here. A string
                                            // "true" is not a boxed bool, so the cast yields null
                                            // and the flag is left unset.
                                            pr.IsExclusion = reader.Value as bool?;
                                        }
                                        catch { }
                                        break;
                                    }
                                case "isReadOnly":
                                    {
                                        try
                                        {
                                            reader.Read();
                                            pr.IsReadOnly = reader.Value as bool?;
                                        }
                                        catch { }
                                        break;
                                    }
                                case "redirectTargetBase":
                                    {
                                        reader.Read();
                                        // Taken with `as string`, so a number or boolean here
                                        // becomes null and is omitted on write.
                                        pr.redirectTargetBase = (reader.Value as string);
                                        break;
                                    }
                                default:
                                    {
                                        if (readErrorInfo == null)
                                        {
                                            readErrorInfo = new ReadErrorInfo(reader, "Unexpected parameter " + reader.Value.ToString());
                                        }
                                        break;
                                    }
                            }
                            break;
                        }
                    case JsonToken.EndObject:
                        {
                            return pr;
                        }
                    default:
                        {
                            if (readErrorInfo == null)
                            {
                                readErrorInfo = new ReadErrorInfo(reader, "Unexpected token " + reader.TokenType.ToString());
                            }
                            break;
                        }
                }
            }
            return pr;
        }
        /// <summary>
        /// Reads the same five keys as ReadPRReference, with the same `as string` and `as bool?`
        /// rules, into a JConfig_PackageDriveRelative.
        /// </summary>
        private JConfig_PackageDriveRelative ReadPDRReference(JsonTextReader reader)
        {
            JConfig_PackageDriveRelative pdr = new JConfig_PackageDriveRelative();
            while (reader.Read())
            {
                switch (reader.TokenType)
                {
                    case JsonToken.PropertyName:
                        {
                            switch (reader.Value as string)
                            {
                                case "base":
                                    {
                                        reader.Read();
                                        pdr.Sbase = (reader.Value as string);
                                        break;
                                    }
                                case "patterns":
                                    {
                                        pdr.patterns = ReadPatterns(reader);
                                        break;
                                    }
                                case "isExclusion":
                                    {
                                        try
                                        {
                                            reader.Read();
                                            pdr.IsExclusion = reader.Value as bool?;
                                        }
                                        catch { }
                                        break;
                                    }
                                case "isReadOnly":
                                    {
                                        try
                                        {
                                            reader.Read();
                                            pdr.IsReadOnly = reader.Value as bool?;
                                        }
                                        catch { }
                                        break;
                                    }
                                case "redirectTargetBase":
                                    {
                                        reader.Read();
                                        pdr.redirectTargetBase = (reader.Value as string);
                                        break;
                                    }
                                default:
                                    {
                                        if (readErrorInfo == null)
                                        {
                                            readErrorInfo = new ReadErrorInfo(reader, "Unexpected parameter " + reader.Value.ToString());
                                        }
                                        break;
                                    }
                            }
                            break;
                        }
                    case JsonToken.EndObject:
                        {
                            return pdr;
                        }
                    default:
                        {
                            if (readErrorInfo == null)
                            {
                                readErrorInfo = new ReadErrorInfo(reader, "Unexpected token " + reader.TokenType.ToString());
                            }
                            break;
                        }
                }
            }
            return pdr;
        }
        /// <summary>
        /// Entered on one known-folder object. Its "relativePaths" array is read by
        /// ReadKFRelativePaths through the array's EndArray, so the first EndObject here is the
        /// folder's own.
        /// </summary>
        private JConfig_KnownFolders ReadKnownFoldersReference(JsonTextReader reader)
        {
            JConfig_KnownFolders kf = new JConfig_KnownFolders();
            while (reader.Read())
            {
                switch (reader.TokenType)
                {
                    case JsonToken.PropertyName:
                        {
                            switch (reader.Value as string)
                            {
                                case "id":
                                    {
                                        reader.Read();
                                        {
                                            // A non-string id becomes null and is then omitted on
                                            // write.
                                            kf.id = (reader.Value as string);
                                        }
                                        break;
                                    }
                                case "relativePaths":
                                    {
                                        kf.relativePaths = ReadKFRelativePaths(reader);
                                        break;
                                    }
                                default:
                                    {
                                        if (readErrorInfo == null)
                                        {
                                            readErrorInfo = new ReadErrorInfo(reader, "Unexpected parameter " + reader.Value.ToString());
                                        }
                                        break;
                                    }
                            }
                            break;
                        }
                    case JsonToken.EndObject:
                        {
                            return kf;
                        }
                    default:
                        {
                            if (readErrorInfo == null)
                            {
                                readErrorInfo = new ReadErrorInfo(reader, "Unexpected token " + reader.TokenType.ToString());
                            }
                            break;
                        }
                }
            }
            return kf;
        }
        /// <summary>
        /// Entered on the "relativePaths" name. The StartArray met first is passed over, one entry
        /// is collected per object, and EndArray returns the list.
        /// </summary>
        private List<JConfig_KF_RelativePaths> ReadKFRelativePaths(JsonTextReader reader)
        {
            List<JConfig_KF_RelativePaths> kf = new List<JConfig_KF_RelativePaths>();
            while (reader.Read())
            {
                switch (reader.TokenType)
                {
                    case JsonToken.StartObject:
                        {
                            JConfig_KF_RelativePaths KnownFoldersResult = ReadKFReference(reader);
                            if (KnownFoldersResult != null)
                            {
                                kf.Add(KnownFoldersResult);
                            }
                            break;
                        }
                    case JsonToken.EndArray:
                        {
                            return kf;
                        }
                    case JsonToken.EndObject:
                    case JsonToken.StartArray:
                        {
                            break;
                        }
                    default:
                        {
                            if (readErrorInfo == null)
                            {
                                readErrorInfo = new ReadErrorInfo(reader, "Unexpected token " + reader.TokenType.ToString());
                            }
                            break;
                        }
                }
            }
            return kf;
        }
        /// <summary>
        /// Reads the same five keys as the package-relative entries, under the same conversion
        /// rules, into a JConfig_KF_RelativePaths.
        /// </summary>
        private JConfig_KF_RelativePaths ReadKFReference(JsonTextReader reader)
        {
            JConfig_KF_RelativePaths kf = new JConfig_KF_RelativePaths();
            while (reader.Read())
            {
                switch (reader.TokenType)
                {
                    case JsonToken.PropertyName:
                        {
                            switch (reader.Value as string)
                            {
                                case "base":
                                    {
                                        reader.Read();
                                        kf.Sbase = (reader.Value as string);
                                        break;
                                    }
                                case "patterns":
                                    {
                                        kf.patterns = ReadPatterns(reader);
                                        break;
                                    }
                                case "isExclusion":
                                    {
                                        try
                                        {
                                            reader.Read();
                                            kf.IsExclusion = reader.Value as bool?;
                                        }
                                        catch { }
                                        break;
                                    }
                                case "isReadOnly":
                                    {
                                        try
                                        {
                                            reader.Read();
                                            kf.IsReadOnly = reader.Value as bool?;
                                        }
                                        catch { }
                                        break;
                                    }
                                case "redirectTargetBase":
                                    {
                                        reader.Read();
                                        kf.redirectTargetBase = (reader.Value as string);
                                        break;
                                    }
                                default:
                                    {
                                        if (readErrorInfo == null)
                                        {
                                            readErrorInfo = new ReadErrorInfo(reader, "Unexpected parameter " + reader.Value.ToString());
                                        }
                                        break;
                                    }
                            }
                            break;
                        }
                    case JsonToken.EndObject:
                        {
                            return kf;
                        }
                    default:
                        {
                            if (readErrorInfo == null)
                            {
                                readErrorInfo = new ReadErrorInfo(reader, "Unexpected token " + reader.TokenType.ToString());
                            }
                            break;
                        }
                }
            }
            return kf;
        }
        /// <summary>
        /// Entered on the "config" name of a dynamic-library fixup. The while has no braces, so the
        /// switch is its whole body. The config's StartObject is passed over, and the first
        /// EndObject returns; that is the config's own, because each relativeDllPaths entry is
        /// consumed by ReadDynDll.
        /// </summary>
        private JConfig_FixupConfig_DynamicLibraries ReadConfigDynamicLibrary(JsonTextReader reader)
        {
            JConfig_FixupConfig_DynamicLibraries dynlib = new JConfig_FixupConfig_DynamicLibraries();
            while (reader.Read())
            switch (reader.TokenType)
            {
                case JsonToken.PropertyName:
                    {
                        switch (reader.Value as string)
                        {
                            case "forcePackageDllUse":
                                {
                                    reader.Read();
                                    if (reader.TokenType == JsonToken.Boolean)
                                    {
                                        dynlib.forcePackageDllUse = Convert.ToBoolean(reader.Value);
                                    }
                                    else if (reader.TokenType == JsonToken.String)
                                    {
                                        dynlib.forcePackageDllUse = Convert.ToBoolean(reader.Value as string);
                                    }
                                    break;
                                }
                            case "relativeDllPaths":
                                {
                                    // The JSON key is "relativeDllPaths", while the list is held
                                    // in mappings. A second such key replaces the list.
                                    dynlib.mappings = ReadDllPaths(reader);
                                    break;
                                }
                            default:
                                {
                                    if (readErrorInfo == null)
                                    {
                                        readErrorInfo = new ReadErrorInfo(reader, "Unexpected parameter " + reader.Value.ToString());
                                    }
                                    break;
                                }
                        }
                        break;
                    }
                case JsonToken.EndObject:
                    {
                        return dynlib;
                    }
                case JsonToken.StartObject:
                    {
                        break;
                    }
                default:
                    {
                        if (readErrorInfo == null)
                        {
                            readErrorInfo = new ReadErrorInfo(reader, "Unexpected token " + reader.TokenType.ToString());
                        }
                        break;
                    }
            }
            return dynlib;
        }
        /// <summary>
        /// Entered on the "relativeDllPaths" name. The StartArray met first is passed over, and
        /// EndArray returns the collected mappings in file order.
        /// </summary>
        private List<JConfig_FixupConfig_DllMapping> ReadDllPaths(JsonTextReader reader)
        {
            List<JConfig_FixupConfig_DllMapping> dllmapping = new List<JConfig_FixupConfig_DllMapping>();
            while (reader.Read())
            {
                switch (reader.TokenType)
                {
                    case JsonToken.StartObject:
                        {
                            JConfig_FixupConfig_DllMapping DynamicLibary = ReadDynDll(reader);
                            if (DynamicLibary != null)
                            {
                                dllmapping.Add(DynamicLibary);
                            }
                            break;
                        }
                    case JsonToken.EndArray:
                        {
                            return dllmapping;
                        }
                    case JsonToken.EndObject:
                    case JsonToken.StartArray:
                        {
                            break;
                        }
                    default:
                        {
                            if (readErrorInfo == null)
                            {
                                readErrorInfo = new ReadErrorInfo(reader, "Unexpected token " + reader.TokenType.ToString());
                            }
                            break;
                        }
                }
            }
            return dllmapping;
        }
        /// <summary>
        /// An entry is only built when both name and filepath were read. Otherwise null is
        /// returned, and ReadDllPaths drops it.
        /// </summary>
        private JConfig_FixupConfig_DllMapping ReadDynDll(JsonTextReader reader)
        {
            // The three values are gathered into locals, and the mapping is only built at
            // EndObject, so the order of properties inside the entry does not matter.
            string name = null;
            string filepath = null;
            string architecture = null;
            while (reader.Read())
            {
                switch (reader.TokenType)
                {
                    case JsonToken.PropertyName:
                        {
                            switch (reader.Value as string)
                            {
                                case "name":
                                    {
                                        reader.Read();
                                        {
                                            name = (reader.Value as string);
                                        }
                                        break;
                                    }
                                case "filepath":
                                    {
                                        reader.Read();
                                        {
                                            filepath = (reader.Value as string);
                                        }
                                        break;
                                    }
                                case "architecture":
                                    {
                                        try
                                        {
                                            reader.Read();
                                            // architecture may stay null. It is passed to the
                                            // constructor either way.
                                            architecture = (reader.Value as string);
                                        }
                                        catch { }
                                        break;
                                    }
                                default:
                                    {
                                        if (readErrorInfo == null)
                                        {
                                            readErrorInfo = new ReadErrorInfo(reader, "Unexpected parameter " + reader.Value.ToString());
                                        }
                                        break;
                                    }
                            }
                            break;
                        }
                    case JsonToken.EndObject:
                        {
                            if (name != null && filepath != null)
                            {
                                return new JConfig_FixupConfig_DllMapping(name, filepath, architecture);
                            }
                            else
                            {
                                return null;
                            }
                        }
                    default:
                        {
                            if (readErrorInfo == null)
                            {
                                readErrorInfo = new ReadErrorInfo(reader, "Unexpected token " + reader.TokenType.ToString());
                            }
                            break;
                        }
                }
            }
            return null;
        }
        /// <summary>
        /// Entered on the "config" name. The while has no braces. The loop passes over the config's
        /// StartArray, its object's StartObject and EndObject, and returns at the first EndArray it
        /// sees itself. That is the config's closing bracket, because the remediation array's
        /// EndArray is consumed by ReadRegRemediations.
        /// </summary>
        private JConfig_FixupConfig_RegLegacyFixups ReadConfigRegLegacy(JsonTextReader reader)
        {
            JConfig_FixupConfig_RegLegacyFixups reglegacy = new JConfig_FixupConfig_RegLegacyFixups();
            while (reader.Read())
            switch (reader.TokenType)
            {
                case JsonToken.PropertyName:
                    {
                        switch (reader.Value as string)
                        {
                            case "remediation":
                                {
                                    // One remediation comes back per call, and null marks the end.
                                    // For example, two entries give two calls that return objects
                                    // and a third that returns null at the remediation EndArray.
                                    // remediations must already be a non-null list, since it is
                                    // added to without a check.
                                    JConfig_FixupConfig_RegLegacyFixups_Remediation legacyfixup = ReadRegRemediations(reader);
                                    while (legacyfixup != null)
                                    {
                                        reglegacy.remediations.Add(legacyfixup);
                                        legacyfixup = ReadRegRemediations(reader);
                                    }
                                    break;
                                }
                            default:
                                {
                                    if (readErrorInfo == null)
                                    {
                                        readErrorInfo = new ReadErrorInfo(reader, "Unexpected parameter " + reader.Value.ToString());
                                    }
                                    break;
                                }
                        }
                        break;
                    }
                case JsonToken.EndArray:
                    {
                        return reglegacy;
                    }
                case JsonToken.StartArray:
                case JsonToken.EndObject:
                case JsonToken.StartObject:
                    {
                        break;
                    }
                default:
                    {
                        if (readErrorInfo == null)
                        {
                            readErrorInfo = new ReadErrorInfo(reader, "Unexpected token " + reader.TokenType.ToString());
                        }
                        break;
                    }
            }
            return reglegacy;
        }
        /// <summary>
        /// Scans forward for the next "type" property and hands the reader to
        /// ReadRegLegacyRemediation, which reads the rest of that object. Properties placed before
        /// "type" are not stored: their names are passed over here and their values reach the
        /// default token branch, so "type" has to come first in each remediation.
        /// </summary>
        private JConfig_FixupConfig_RegLegacyFixups_Remediation ReadRegRemediations(JsonTextReader reader)
        {
            JConfig_FixupConfig_RegLegacyFixups_Remediation legacyfixup = null;
            while (reader.Read())
            {
                switch (reader.TokenType)
                {
                    case JsonToken.PropertyName:
                        {
                            switch (reader.Value as string)
                            {
                                case "type":
                                    {
                                        reader.Read();
                                        if (reader.TokenType == JsonToken.String)
                                        {
                                            // The type is matched ignoring case. Each known type
                                            // returns its remediation, one per call; any other
                                            // type is skipped, and the end of the array returns
                                            // null, which ends the caller's loop.
                                            switch ((reader.Value as string).ToLower())
                                            {
                                                case "modifykeyaccess":
                                                    {
                                                        legacyfixup = ReadRegLegacyRemediation(reader, JConfig_FixupConfig_RegLegacyFixups_Types.ModifyKeyAccess);
                                                        return legacyfixup;
                                                    }
                                                case "fakedelete":
                                                    {
                                                        legacyfixup = ReadRegLegacyRemediation(reader, JConfig_FixupConfig_RegLegacyFixups_Types.FakeDelete);
                                                        return legacyfixup;
                                                    }
                                                default:
                                                    {
                                                        break;
                                                    }
                                            }
                                        }
                                        break;
                                    }
                                default:
                                    {
                                        // Other property names are passed over without a record.
                                        // Only their values can be recorded, as unexpected tokens.
                                        break;
                                    }
                            }
                            break;
                        }
                    case JsonToken.EndArray:
                        {
                            return legacyfixup;
                        }
                    case JsonToken.StartObject:
                    case JsonToken.StartArray:
                    case JsonToken.EndObject:
                        {
                            break;
                        }
                    default:
                        {
                            if (readErrorInfo == null)
                            {
                                readErrorInfo = new ReadErrorInfo(reader, "Unexpected token " + reader.TokenType.ToString());
                            }
                            break;
                        }
                }
            }
            return legacyfixup;
        }
        /// <summary>
        /// Entered with the reader on the "type" value. It reads hive, patterns and access until
        /// the remediation's EndObject. The while has no braces, so the switch is its body.
        /// </summary>
        private JConfig_FixupConfig_RegLegacyFixups_Remediation ReadRegLegacyRemediation(JsonTextReader reader, JConfig_FixupConfig_RegLegacyFixups_Types type)
        {
            JConfig_FixupConfig_RegLegacyFixups_Remediation legacyfixup = new JConfig_FixupConfig_RegLegacyFixups_Remediation() { type = type };
            while (reader.Read())
            switch (reader.TokenType)
            {
                case JsonToken.PropertyName:
                    {
                        switch (reader.Value as string)
                        {
                            case "hive":
                                {
                                    reader.Read();
                                    if (type == JConfig_FixupConfig_RegLegacyFixups_Types.ModifyKeyAccess || type == JConfig_FixupConfig_RegLegacyFixups_Types.FakeDelete)
                                    {
                                        //Get type of hive
                                        if (reader.TokenType == JsonToken.String)
                                        {
                                            // Only "HKCU" and "HKLM", ignoring case, set the hive.
                                            // Other values leave the hive at its default.
                                            switch ((reader.Value as string).ToUpper())
                                            {
                                                case "HKCU":
                                                    {
                                                        legacyfixup.hive = JConfig_FixupConfig_RegLegacyFixups_Remediation_Hives.HKCU;
                                                        break;
                                                    }
                                                case "HKLM":
                                                    {
                                                        legacyfixup.hive = JConfig_FixupConfig_RegLegacyFixups_Remediation_Hives.HKLM;
                                                        break;
                                                    }
                                                default:
                                                    {
                                                        break;
                                                    }
                                            }
                                        }
                                        // FakeDelete always gets NotAllowed access. Its hive is
                                        // read but any "access" value in the file is ignored.
                                        if (type == JConfig_FixupConfig_RegLegacyFixups_Types.FakeDelete)
                                        {
                                            legacyfixup.access = JConfig_FixupConfig_RegLegacyFixups_Remediation_Accesses.NotAllowed;
                                        }
                                    }
                                    break;
                                }
                            case "patterns":
                                {
                                    // Patterns are read by ReadPatterns for either type.
                                    // WriteProcesses writes them back only when the list has at
                                    // least one entry.
                                    legacyfixup.patterns = ReadPatterns(reader);
                                    break;
                                }
                            case "access":
                                {
                                    // Read moves onto the access value before the type test. For
                                    // FakeDelete the value is consumed and replaced by NotAllowed.
                                    reader.Read();
                                    if (type == JConfig_FixupConfig_RegLegacyFixups_Types.ModifyKeyAccess)
                                    {
                                        if (reader.TokenType == JsonToken.String)
                                        {
                                            //Get type of access
                                            switch ((reader.Value as string).ToUpper())
                                            {
                                                // Access names are matched after ToUpper, so
                                                // "full2rw" and "Full2RW" both give Full2RW. An
                                                // unrecognized name leaves access as it was.
                                                case "FULL2RW":
                                                    {
                                                        legacyfixup.access = JConfig_FixupConfig_RegLegacyFixups_Remediation_Accesses.Full2RW;
                                                        break;
                                                    }
                                                case "FULL2R":
                                                    {
                                                        legacyfixup.access = JConfig_FixupConfig_RegLegacyFixups_Remediation_Accesses.Full2R;
                                                        break;
                                                    }
                                                case "FULL2MAXALLOWED":
                                                    {
                                                        legacyfixup.access = JConfig_FixupConfig_RegLegacyFixups_Remediation_Accesses.Full2MaxAllowed;
                                                        break;
                                                    }
                                                case "RW2R":
                                                    {
                                                        legacyfixup.access = JConfig_FixupConfig_RegLegacyFixups_Remediation_Accesses.RW2R;
                                                        break;
                                                    }
                                                case "RW2MAXALLOWED":
                                                    {
                                                        legacyfixup.access = JConfig_FixupConfig_RegLegacyFixups_Remediation_Accesses.RW2MaxAllowed;
                                                        break;
                                                    }
                                                default:
                                                    {
                                                        break;
                                                    }
                                            }
                                            break;
                                        }
                                    }
                                    else if (type == JConfig_FixupConfig_RegLegacyFixups_Types.FakeDelete)
                                    {
                                        legacyfixup.access = JConfig_FixupConfig_RegLegacyFixups_Remediation_Accesses.NotAllowed;
                                        break;
                                    }
                                    break;
                                }
                            default:
                                {
                                    if (readErrorInfo == null)
                                    {
                                        readErrorInfo = new ReadErrorInfo(reader, "Unexpected parameter " + reader.Value.ToString());
                                    }
                                    break;
                                }
                        }
                        break;
                    }
                case JsonToken.EndObject:
                    {
                        return legacyfixup;
                    }
                case JsonToken.StartObject:
                    {
                        break;
                    }
                default:
                    {
                        if (readErrorInfo == null)
                        {
                            readErrorInfo = new ReadErrorInfo(reader, "Unexpected token " + reader.TokenType.ToString());
                        }
                        break;
                    }
            }
            return legacyfixup;
        }
        /// <summary>
        /// Entered on the "config" name. The loop condition stops at the first EndObject and leaves
        /// the reader on it. That EndObject is the config's own, because ReadConfigEnvVarsArray and
        /// its items consume their objects.
        /// </summary>
        private JConfig_FixupConfig_EnvVarFixups ReadConfigEnvVar(JsonTextReader reader)
        {
            JConfig_FixupConfig_EnvVarFixups envvar = new JConfig_FixupConfig_EnvVarFixups();
            while (reader.Read() && reader.TokenType != JsonToken.EndObject)
            switch (reader.TokenType)
            {
                case JsonToken.PropertyName:
                    {
                        switch (reader.Value as string)
                        {
                            case "envVars":
                                {
                                    // The envvar object is replaced by the one
                                    // ReadConfigEnvVarsArray builds. Without an "envVars" key, the
                                    // empty object created above is returned.
                                    envvar = ReadConfigEnvVarsArray(reader);
                                    break;
                                }
                            default:
                                {
                                    if (readErrorInfo == null)
                                    {
                                        readErrorInfo = new ReadErrorInfo(reader, "Unexpected parameter " + reader.Value.ToString());
                                    }
                                    break;
                                }
                        }
                        break;
                    }
                case JsonToken.EndArray:
                    {
                        return envvar;
                    }
                case JsonToken.StartArray:
                case JsonToken.EndObject:
                case JsonToken.StartObject:
                    {
                        break;
                    }
                default:
                    {
                        if (readErrorInfo == null)
                        {
                            readErrorInfo = new ReadErrorInfo(reader, "Unexpected token " + reader.TokenType.ToString());
                        }
                        break;
                    }
            }
            return envvar;
        }
        /// <summary>
        /// Entered on the "envVars" name. It passes over the StartArray, adds each item that comes
        /// back non-null, and returns at EndArray. remediations must already be a non-null list,
        /// since it is added to without a check.
        /// </summary>
        private JConfig_FixupConfig_EnvVarFixups ReadConfigEnvVarsArray(JsonTextReader reader)
        {
            JConfig_FixupConfig_EnvVarFixups envvarfixups = new JConfig_FixupConfig_EnvVarFixups();
            while (reader.Read())
            switch (reader.TokenType)
            {
                case JsonToken.StartObject:
                    {
                        JConfig_FixupConfig_EnvVarFixups_Remediation remediation = ReadConfigEnvVarsArrayItem(reader);
                        if (remediation != null)
                        {
                            envvarfixups.remediations.Add(remediation);
                        }
                        break;
                    }
                case JsonToken.EndArray:
                    {
                        return (envvarfixups);
                    }
                case JsonToken.PropertyName:
                case JsonToken.EndObject:
                case JsonToken.StartArray:
                    {
                        break;
                    }
                default:
                    {
                        if (readErrorInfo == null)
                        {
                            readErrorInfo = new ReadErrorInfo(reader, "Unexpected token " + reader.TokenType.ToString());
                        }
                        break;
                    }
            }
            return envvarfixups;
        }
        /// <summary>
        /// Entered on an item's StartObject. The loop condition stops at its EndObject and leaves
        /// the reader there for the next Read in ReadConfigEnvVarsArray.
        /// </summary>
        private JConfig_FixupConfig_EnvVarFixups_Remediation ReadConfigEnvVarsArrayItem(JsonTextReader reader)
        {
            JConfig_FixupConfig_EnvVarFixups_Remediation verfixup = new JConfig_FixupConfig_EnvVarFixups_Remediation();
            while (reader.Read() && reader.TokenType != JsonToken.EndObject)
            switch (reader.TokenType)
            {
                case JsonToken.PropertyName:
                    {
                        switch (reader.Value as string)
                        {
                            case "name":
                                {
                                    reader.Read();
                                    // A non-string name, such as a number, becomes null and is
                                    // written back as a JSON null.
                                    verfixup.VariableName = (reader.Value as string);
                                    break;
                                }
                            case "value":
                                {
                                    reader.Read();
                                    // A non-string value, for example "value": 5, becomes null,
                                    // and the check after the loop then drops the whole item.
                                    verfixup.VariableValue = (reader.Value as string);
                                    break;
                                }
                            // The flag is stored inverted: a string "true" (any case) or "1" gives
                            // UseJsonReadOnly "false", and any other string gives "true". A JSON
                            // boolean token has no string Value, so `as string` yields null and
                            // this falls to the else branch, giving "false". For example,
                            // "useregistry": "0" gives UseJsonReadOnly "true".
                            case "useregistry":
                                {
                                    //If reading from registry - the useregistry = false, which is why we have to negate it
                                    //If false, don't want to read from registry and just put in json - Such that useregistry = true
                                    reader.Read();
                                    string value = (reader.Value as string);
                                    if (value != null)
                                    {
                                        if (value.ToUpper() == "TRUE" || value == "1")
                                        {
                                            verfixup.UseJsonReadOnly = "false";
                                        }
                                        else
                                        {
                                            verfixup.UseJsonReadOnly = "true";
                                        }
                                    }
                                    else
                                    {
                                        // Together with the writer, this means a boolean
                                        // useregistry never survives a save as a boolean. For
                                        // example, "useregistry": false is stored as "false" and
                                        // written back as the string "true".
                                        verfixup.UseJsonReadOnly = "false";
                                    }
                                    break;
                                }
                            default:
                                {
                                    if (readErrorInfo == null)
                                    {
                                        readErrorInfo = new ReadErrorInfo(reader, "Unexpected parameter " + reader.Value.ToString());
                                    }
                                    break;
                                }
                        }
                        break;
                    }
                case JsonToken.EndObject:
                    {
                        break;
                    }
                case JsonToken.EndArray:
                case JsonToken.StartArray:
                case JsonToken.StartObject:
                    {
                        break;
                    }
                default:
                    {
                        if (readErrorInfo == null)
                        {
                            readErrorInfo = new ReadErrorInfo(reader, "Unexpected token " + reader.TokenType.ToString());
                        }
                        break;
                    }
            }
            // An entry is only kept when a value was read. Entries with just a name are returned
            // as null, and the caller drops nulls.
            if (verfixup.VariableValue != null)
            {
                return verfixup;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Entered on the "patterns" property name. The StartArray is skipped, every string element
        /// is collected, and the method returns at EndArray. Non-string elements are recorded as
        /// errors and dropped.
        /// </summary>
        private List<string> ReadPatterns(JsonTextReader reader)
        {
            List<string> listsp = new List<string>();
            while (reader.Read())
            {
                switch (reader.TokenType)
                {
                    case JsonToken.String:
                        {
                            listsp.Add(reader.Value as string);
                            break;
                        }
                    case JsonToken.EndArray:
                        {
                            return listsp;
                        }
                    case JsonToken.StartArray:
                        {
                            break;
                        }
                    default:
                        {
                            if (readErrorInfo == null)
                            {
                                readErrorInfo = new ReadErrorInfo(reader, "Unexpected token " + reader.TokenType.ToString());
                            }
                            break;
                        }
                }
            }
            return listsp;
        }
        /// <summary>
        /// Returns false without writing when jconfig is null. An existing file is overwritten, not
        /// appended to. Any I/O exception gives false and is not recorded in readErrorInfo.
        /// </summary>
        public bool WriteFile(string path)
        {
            bool succeeded = false;
            try
            {
                if (this.jconfig != null)
                {
                    // Serializing first refreshes currfile, so what GetUpdatedFormat returns
                    // afterwards matches the saved text.
                    WriteCurrFile();
                    using (StreamWriter file = new StreamWriter(path, false))
                    {
                        file.Write(currfile);
                        file.Flush();
                        file.Close();
                    }
                    succeeded = true;
                }
            }
            catch
            {
                succeeded = false;
            }
            return succeeded;
        }
        /// <summary>
        /// Writes the given text as-is, without serializing jconfig and without changing currfile.
        /// </summary>
        public bool WriteFile(string path, string contents)
        {
            bool succeeded = false;
            try
            {
                using (StreamWriter file = new StreamWriter(path, false))
                {
                    file.Write(contents);
                    file.Flush();
                    file.Close();
                }
                succeeded = true;
            }
            catch
            {
                succeeded = false;
            }
            return succeeded;
        }
        /// <summary>
        /// Builds the root object in a fixed order: enableReportError, then applications, then
        /// processes, whatever the order of the file read. A file that lists processes first
        /// therefore comes back with applications first and no longer equals OrigFile.
        /// </summary>
        private void WriteCurrFile()
        {
            if (jconfig != null)
            {
                // The JSON is built in memory so currfile holds the exact text that WriteFile
                // saves.
                MemoryStream MS = new MemoryStream();
                StreamWriter sw = new StreamWriter(MS);
                // Two-space indentation makes the output layout stable, so OrigFile and
                // GetUpdatedFormat can be compared as text.
                JsonTextWriter writer = new JsonTextWriter(sw) { Formatting = Newtonsoft.Json.Formatting.Indented, AutoCompleteOnClose = true, Indentation = 2, IndentChar = ' ' };
                writer.WriteStartObject();
                // enableReportError is only written when true, so false and unset both produce no
                // property.
                if (jconfig.enableReportError != null)
                {
                    if (jconfig.enableReportError == true)
                    {
                        writer.WritePropertyName("enableReportError");
                        writer.WriteValue(jconfig.enableReportError);
                    }
                }
                // A null list writes no property at all, while an empty list writes an empty
                // array. So a file read without "applications" stays without it, and a new
                // instance writes "applications": [].
                if (jconfig.applications != null)
                {
                    writer.WritePropertyName("applications");
                    WriteApplications(writer, jconfig.applications);
                }
                if (jconfig.processes != null)
                {
                    writer.WritePropertyName("processes");
                    WriteProcesses(writer, jconfig.processes);
                }
                writer.WriteEndObject();
                // The StreamWriter buffers its output. Without this flush, the MemoryStream would
                // be missing the tail of the JSON. Position must go back to 0 before reading, or
                // ReadToEnd returns nothing.
                sw.Flush();
                MS.Position = 0;
                StreamReader sr = new StreamReader(MS);
                currfile = sr.ReadToEnd();
            }
        }
        /// <summary>
        /// Writes the applications array in list order, one object per application, with its
        /// properties in a fixed order. Every application-level property is written only when set,
        /// and the flags only when true, so absent and false look the same after a save.
        /// </summary>
        private void WriteApplications(JsonTextWriter writer, List<JConfig_Application> applications)
        {
            writer.WriteStartArray();
            foreach (JConfig_Application application in applications)
            {
                writer.WriteStartObject();
                if (application.id != null)
                {
                    writer.WritePropertyName("id");
                    writer.WriteValue(application.id);
                }
                // waitForDebugger is only written when true. A false value read from a file
                // disappears on save.
                if (application.waitForDebugger == true)
                {
                    writer.WritePropertyName("waitForDebugger");
                    writer.WriteValue(application.waitForDebugger);
                }
                if (application.executable != null)
                {
                    writer.WritePropertyName("executable");
                    writer.WriteValue(application.executable);
                }
                if (application.arguments != null)
                {
                    writer.WritePropertyName("arguments");
                    writer.WriteValue(application.arguments);
                }
                if (application.workingdirectory != null)
                {
                    writer.WritePropertyName("workingDirectory");
                    writer.WriteValue(application.workingdirectory);
                }
                // stopOnScriptError follows the same rule as waitForDebugger: only true is
                // written.
                if (application.stopOnScriptError != null)
                {
                    if (application.stopOnScriptError == true)
                    {
                        writer.WritePropertyName("stopOnScriptError");
                        writer.WriteValue(application.stopOnScriptError);
                    }
                }
                // An empty scriptExecutionMode is treated as unset and is omitted.
                if (application.scriptExecutionMode != null && application.scriptExecutionMode.Length > 0)
                {
                    writer.WritePropertyName("scriptExecutionMode");
                    writer.WriteValue(application.scriptExecutionMode);
                }
                // Inside the monitor, executable is written only when set, while asadmin and wait
                // are written whenever they are set, false included.
                if (application.monitor != null)
                {
                    writer.WritePropertyName("monitor");
                    writer.WriteStartObject();
                    if (application.monitor.executable != null)
                    {
                        writer.WritePropertyName("executable");
                        writer.WriteValue(application.monitor.executable);
                    }
                    // A monitor always gets an "arguments" property; a null value is written as an
                    // empty string.
                    if (application.monitor.arguments != null)
                    {
                        writer.WritePropertyName("arguments");
                        writer.WriteValue(application.monitor.arguments);
                    }
                    else
                    {
                        writer.WritePropertyName("arguments");
                        writer.WriteValue("");
                    }
                    if (application.monitor.asadmin != null)
                    {
                        writer.WritePropertyName("asadmin");
                        writer.WriteValue(application.monitor.asadmin);
                    }
                    if (application.monitor.wait != null)
                    {
                        writer.WritePropertyName("wait");
                        writer.WriteValue(application.monitor.wait);
                    }
                    writer.WriteEndObject();
                }
                // In the start and end script objects each flag is written whenever it is set,
                // false included, unlike the application-level flags.
                if (application.startScript != null)
                {
                    writer.WritePropertyName("startScript");
                    writer.WriteStartObject();
                    if (application.startScript.wait != null)
                    {
                        writer.WritePropertyName("waitForScriptToFinish");
                        writer.WriteValue(application.startScript.wait);
                        // The timeout is only written together with the wait flag, so without a
                        // wait value no timeout appears in the output.
                        if (application.startScript.timeout >= 0)
                        {
                            writer.WritePropertyName("timeout");
                            writer.WriteValue(application.startScript.timeout);
                        }
                    }
                    if (application.startScript.runOnce != null)
                    {
                        writer.WritePropertyName("runOnce");
                        writer.WriteValue(application.startScript.runOnce);
                    }
                    if (application.startScript.showWindow != null)
                    {
                        writer.WritePropertyName("showWindow");
                        writer.WriteValue(application.startScript.showWindow);
                    }
                    if (application.startScript.scriptPath != null)
                    {
                        writer.WritePropertyName("scriptPath");
                        writer.WriteValue(application.startScript.scriptPath);
                    }
                    if (application.startScript.scriptArguments != null)
                    {
                        writer.WritePropertyName("scriptArguments");
                        writer.WriteValue(application.startScript.scriptArguments);
                    }
                    if (application.startScript.runInVirtualEnvironment != null)
                    {
                        writer.WritePropertyName("runInVirtualEnvironment");
                        writer.WriteValue(application.startScript.runInVirtualEnvironment);
                    }
                    writer.WriteEndObject();
                }
                if (application.endScript != null)
                {
                    writer.WritePropertyName("endScript");
                    writer.WriteStartObject();
                    if (application.endScript.runOnce != null)
                    {
                        writer.WritePropertyName("runOnce");
                        writer.WriteValue(application.endScript.runOnce);
                    }
                    if (application.endScript.showWindow != null)
                    {
                        writer.WritePropertyName("showWindow");
                        writer.WriteValue(application.endScript.showWindow);
                    }
                    if (application.endScript.scriptPath != null)
                    {
                        writer.WritePropertyName("scriptPath");
                        writer.WriteValue(application.endScript.scriptPath);
                    }
                    if (application.endScript.scriptArguments != null)
                    {
                        writer.WritePropertyName("scriptArguments");
                        writer.WriteValue(application.endScript.scriptArguments);
                    }
                    if (application.endScript.runInVirtualEnvironment != null)
                    {
                        writer.WritePropertyName("runInVirtualEnvironment");
                        writer.WriteValue(application.endScript.runInVirtualEnvironment);
                    }
                    writer.WriteEndObject();
                }
                writer.WriteEndObject();
            }
            writer.WriteEndArray();
        }
        /// <summary>
        /// Writes each process with its executable and fixups. Each fixup's config is chosen by the
        /// same dll-name substring tests, in the same order, that ReadFixup uses, so a config is
        /// written back under the dll that selected it on read.
        /// </summary>
        private void WriteProcesses(JsonTextWriter writer, List<JConfig_Process> processes)
        {
            writer.WriteStartArray();
            foreach (JConfig_Process process in processes)
            {
                writer.WriteStartObject();
                if (process.executable != null)
                {
                    writer.WritePropertyName("executable");
                    writer.WriteValue(process.executable);
                }


                if (process.fixups != null)
                {
                    writer.WritePropertyName("fixups");
                    writer.WriteStartArray();
                    // WaitForDebugger fixups are written in a first pass with only their dll, so
                    // they come before all other fixups and their config is dropped. The second
                    // pass writes everything else in list order. A fixup without a dll is
                    // written in the second pass as an empty object, and one without a config
                    // with its dll alone.
                    foreach (JConfigFixup fixup in process.fixups)
                    {
                        if (fixup.dll != null && fixup.dll.ToUpper().Contains("WAITFORDEBUGGER"))
                        {
                            writer.WriteStartObject();
                            if (fixup.dll != null)
                            {
                                writer.WritePropertyName("dll");
                                writer.WriteValue(fixup.dll);
                            }
                            writer.WriteEndObject();
                        }
                    }
                    foreach (JConfigFixup fixup in process.fixups)
                    {
                        if (fixup.dll == null || !fixup.dll.ToUpper().Contains("WAITFORDEBUGGER"))
                        {
                            writer.WriteStartObject();
                            if (fixup.dll != null)
                            {
                                writer.WritePropertyName("dll");
                                writer.WriteValue(fixup.dll);
                                // A config under a dll that matches none of the five names is not
                                // written, and the fixup object then holds only dll.
                                if (fixup.config != null && fixup.dll.ToUpper().Contains("TRACEFIXUP"))
                                {
                                    writer.WritePropertyName("config");
                                    writer.WriteStartObject();
                                    // With a config but no trace object, the result is an empty
                                    // config object.
                                    if (fixup.config.trace != null)
                                    {
                                        if (fixup.config.trace.traceMethod != null)
                                        {
                                            writer.WritePropertyName("traceMethod");
                                            writer.WriteValue(fixup.config.trace.traceMethod.ToString());
                                        }
                                        if (fixup.config.trace.tracelevels != null)
                                        {
                                            writer.WritePropertyName("traceLevels");
                                            writer.WriteStartObject();
                                            // A level equal to NOTSPECIFIED is omitted, so an object where
                                            // every level is NOTSPECIFIED is written as an empty
                                            // traceLevels object.
                                            if (fixup.config.trace.tracelevels.Sdefault != JConfig_TraceValues.NOTSPECIFIED)
                                            {
                                                writer.WritePropertyName("default");
                                                writer.WriteValue(fixup.config.trace.tracelevels.Sdefault.ToString());
                                            }
                                            if (fixup.config.trace.tracelevels.dynamicLinkLibrary != JConfig_TraceValues.NOTSPECIFIED)
                                            {
                                                writer.WritePropertyName("dynamicLinkLibrary");
                                                writer.WriteValue(fixup.config.trace.tracelevels.dynamicLinkLibrary.ToString());
                                            }
                                            if (fixup.config.trace.tracelevels.filesystem != JConfig_TraceValues.NOTSPECIFIED)
                                            {
                                                writer.WritePropertyName("filesystem");
                                                writer.WriteValue(fixup.config.trace.tracelevels.filesystem.ToString());
                                            }
                                            if (fixup.config.trace.tracelevels.processAndThread != JConfig_TraceValues.NOTSPECIFIED)
                                            {
                                                writer.WritePropertyName("processAndThread");
                                                writer.WriteValue(fixup.config.trace.tracelevels.processAndThread.ToString());
                                            }
                                            if (fixup.config.trace.tracelevels.registry != JConfig_TraceValues.NOTSPECIFIED)
                                            {
                                                writer.WritePropertyName("registry");
                                                writer.WriteValue(fixup.config.trace.tracelevels.registry.ToString());
                                            }
                                            writer.WriteEndObject();
                                        }
                                        if (fixup.config.trace.breakon != null)
                                        {
                                            writer.WritePropertyName("breakon");
                                            writer.WriteStartObject();
                                            if (fixup.config.trace.breakon.Sdefault != JConfig_TraceValues.NOTSPECIFIED)
                                            {
                                                writer.WritePropertyName("default");
                                                writer.WriteValue(fixup.config.trace.breakon.Sdefault.ToString());
                                            }
                                            if (fixup.config.trace.breakon.dynamicLinkLibrary != JConfig_TraceValues.NOTSPECIFIED)
                                            {
                                                writer.WritePropertyName("dynamicLinkLibrary");
                                                writer.WriteValue(fixup.config.trace.breakon.dynamicLinkLibrary.ToString());
                                            }
                                            if (fixup.config.trace.breakon.filesystem != JConfig_TraceValues.NOTSPECIFIED)
                                            {
                                                writer.WritePropertyName("filesystem");
                                                writer.WriteValue(fixup.config.trace.breakon.filesystem.ToString());
                                            }
                                            if (fixup.config.trace.breakon.processAndThread != JConfig_TraceValues.NOTSPECIFIED)
                                            {
                                                writer.WritePropertyName("processAndThread");
                                                writer.WriteValue(fixup.config.trace.breakon.processAndThread.ToString());
                                            }
                                            if (fixup.config.trace.breakon.registry != JConfig_TraceValues.NOTSPECIFIED)
                                            {
                                                writer.WritePropertyName("registry");
                                                writer.WriteValue(fixup.config.trace.breakon.registry.ToString());
                                            }
                                            writer.WriteEndObject();
                                        }
                                        if (fixup.config.trace.waitForDebugger == true)
                                        {
                                            writer.WritePropertyName("waitForDebugger");
                                            writer.WriteValue(fixup.config.trace.waitForDebugger);
                                        }
                                        // Only true is written for the trace flags:
                                        // waitForDebugger by comparison with true, and
                                        // traceFunctionEntry, traceCallingModule and ignoreDllLoad
                                        // because they are tested directly as conditions.
                                        if (fixup.config.trace.traceFunctionEntry)
                                        {
                                            writer.WritePropertyName("traceFunctionEntry");
                                            writer.WriteValue(fixup.config.trace.traceFunctionEntry);
                                        }
                                        if (fixup.config.trace.traceCallingModule)
                                        {
                                            writer.WritePropertyName("traceCallingModule");
                                            writer.WriteValue(fixup.config.trace.traceCallingModule);
                                        }
                                        if (fixup.config.trace.ignoreDllLoad)
                                        {
                                            writer.WritePropertyName("ignoreDllLoad");
                                            writer.WriteValue(fixup.config.trace.ignoreDllLoad);
                                        }
                                    }
                                    writer.WriteEndObject();
                                }
                                else if (fixup.config != null && fixup.dll.ToUpper().Contains("FILEREDIRECTIONFIXUP"))
                                {
                                    writer.WritePropertyName("config");
                                    writer.WriteStartObject();
                                    writer.WritePropertyName("redirectedPaths");
                                    writer.WriteStartObject();
                                    if (fixup.config.frf != null)
                                    {
                                        // Each of the three lists is written only when non-null.
                                        // An empty list gives an empty array.
                                        if (fixup.config.frf.packageRelative != null)
                                        {
                                            writer.WritePropertyName("packageRelative");
                                            writer.WriteStartArray();
                                            foreach (JConfig_PackageRelative PackageRelative in fixup.config.frf.packageRelative)
                                            {
                                                writer.WriteStartObject();
                                                if (PackageRelative.Sbase != null)
                                                {
                                                    writer.WritePropertyName("base");
                                                    writer.WriteValue(PackageRelative.Sbase);
                                                }
                                                // Patterns are written in stored order, with
                                                // duplicates kept as they are.
                                                if (PackageRelative.patterns != null)
                                                {
                                                    writer.WritePropertyName("patterns");
                                                    writer.WriteStartArray();
                                                    foreach (string pattern in PackageRelative.patterns)
                                                    {
                                                        writer.WriteValue(pattern);
                                                    }
                                                    writer.WriteEndArray();
                                                }
                                                // An empty redirectTargetBase is treated as unset
                                                // and is omitted. The same applies in the
                                                // drive-relative and known-folder entries.
                                                if (PackageRelative.redirectTargetBase != null && PackageRelative.redirectTargetBase.Length > 0)
                                                {
                                                    writer.WritePropertyName("redirectTargetBase");
                                                    writer.WriteValue(PackageRelative.redirectTargetBase);
                                                }
                                                // For package-relative entries, isExclusion and
                                                // isReadOnly are only written when true.
                                                // Drive-relative and known-folder entries write
                                                // isExclusion whenever it is set, even when false.
                                                if (PackageRelative.IsExclusion == true)
                                                {
                                                    writer.WritePropertyName("isExclusion");
                                                    writer.WriteValue(PackageRelative.IsExclusion);
                                                }
                                                if (PackageRelative.IsReadOnly == true)
                                                {
                                                    writer.WritePropertyName("isReadOnly");
                                                    writer.WriteValue(PackageRelative.IsReadOnly);
                                                }
                                                writer.WriteEndObject();
                                            }
                                            writer.WriteEndArray();
                                        }
                                        if (fixup.config.frf.packageDriveRelative != null)
                                        {
                                            writer.WritePropertyName("packageDriveRelative");
                                            writer.WriteStartArray();
                                            foreach (JConfig_PackageDriveRelative PackageDriveRelative in fixup.config.frf.packageDriveRelative)
                                            {
                                                writer.WriteStartObject();
                                                if (PackageDriveRelative.Sbase != null)
                                                {
                                                    writer.WritePropertyName("base");
                                                    writer.WriteValue(PackageDriveRelative.Sbase);
                                                }
                                                if (PackageDriveRelative.patterns != null)
                                                {
                                                    writer.WritePropertyName("patterns");
                                                    writer.WriteStartArray();
                                                    foreach (string pattern in PackageDriveRelative.patterns)
                                                    {
                                                        writer.WriteValue(pattern);
                                                    }
                                                    writer.WriteEndArray();
                                                }
                                                if (PackageDriveRelative.redirectTargetBase != null && PackageDriveRelative.redirectTargetBase.Length > 0)
                                                {
                                                    writer.WritePropertyName("redirectTargetBase");
                                                    writer.WriteValue(PackageDriveRelative.redirectTargetBase);
                                                }
                                                if (PackageDriveRelative.IsExclusion != null)
                                                {
                                                    writer.WritePropertyName("isExclusion");
                                                    writer.WriteValue(PackageDriveRelative.IsExclusion);
                                                }
                                                if (PackageDriveRelative.IsReadOnly != null)
                                                {
                                                    if (PackageDriveRelative.IsReadOnly == true)
                                                    {
                                                        writer.WritePropertyName("isReadOnly");
                                                        writer.WriteValue(PackageDriveRelative.IsReadOnly);
                                                    }
                                                }
                                                writer.WriteEndObject();
                                            }
                                            writer.WriteEndArray();
                                        }
                                        if (fixup.config.frf.knownFolders != null)
                                        {
                                            writer.WritePropertyName("knownFolders");
                                            writer.WriteStartArray();
                                            foreach (JConfig_KnownFolders KnownFolders in fixup.config.frf.knownFolders)
                                            {
                                                writer.WriteStartObject();
                                                if (KnownFolders.id != null)
                                                {
                                                    writer.WritePropertyName("id");
                                                    writer.WriteValue(KnownFolders.id);
                                                }
                                                // Relative-path entries under a known folder follow
                                                // the same write rules as drive-relative entries.
                                                if (KnownFolders.relativePaths != null)
                                                {
                                                    writer.WritePropertyName("relativePaths");
                                                    writer.WriteStartArray();
                                                    foreach (JConfig_KF_RelativePaths RelativePaths in KnownFolders.relativePaths)
                                                    {
                                                        writer.WriteStartObject();
                                                        if (RelativePaths.Sbase != null)
                                                        {
                                                            writer.WritePropertyName("base");
                                                            writer.WriteValue(RelativePaths.Sbase);
                                                        }
                                                        if (RelativePaths.patterns != null)
                                                        {
                                                            writer.WritePropertyName("patterns");
                                                            writer.WriteStartArray();
                                                            foreach (string pattern in RelativePaths.patterns)
                                                            {
                                                                writer.WriteValue(pattern);
                                                            }
                                                            writer.WriteEndArray();
                                                        }
                                                        if (RelativePaths.redirectTargetBase != null && RelativePaths.redirectTargetBase.Length > 0)
                                                        {
                                                            writer.WritePropertyName("redirectTargetBase");
                                                            writer.WriteValue(RelativePaths.redirectTargetBase);
                                                        }
                                                        if (RelativePaths.IsExclusion != null)
                                                        {
                                                            writer.WritePropertyName("isExclusion");
                                                            writer.WriteValue(RelativePaths.IsExclusion);
                                                        }
                                                        if (RelativePaths.IsReadOnly != null)
                                                        {
                                                            if (RelativePaths.IsReadOnly == true)
                                                            {
                                                                writer.WritePropertyName("isReadOnly");
                                                                writer.WriteValue(RelativePaths.IsReadOnly);
                                                            }
                                                        }
                                                        writer.WriteEndObject();
                                                    }
                                                    writer.WriteEndArray();
                                                }
                                                writer.WriteEndObject();
                                            }
                                            writer.WriteEndArray();
                                        }
                                    }
                                    // The first call closes redirectedPaths and the second closes
                                    // config.
                                    writer.WriteEndObject();
                                    writer.WriteEndObject();
                                }
                                else if (fixup.config != null && fixup.dll.ToUpper().Contains("DYNAMICLIBRARYFIXUP"))
                                {
                                    writer.WritePropertyName("config");
                                    writer.WriteStartObject();
                                    // forcePackageDllUse is always written, and relativeDllPaths
                                    // only when there is at least one mapping.
                                    writer.WritePropertyName("forcePackageDllUse");
                                    // fixup.config.dynlib is read without a null check, so a
                                    // dynamic-library fixup's config must have dynlib set.
                                    writer.WriteValue(fixup.config.dynlib.forcePackageDllUse);
                                    if (fixup.config.dynlib.mappings != null && fixup.config.dynlib.mappings.Count > 0)
                                    {
                                        writer.WritePropertyName("relativeDllPaths");
                                        writer.WriteStartArray();
                                        foreach (JConfig_FixupConfig_DllMapping DynCheck in fixup.config.dynlib.mappings)
                                        {
                                            writer.WriteStartObject();
                                            writer.WritePropertyName("name");
                                            // name and filepath are written without checks.
                                            // ReadDynDll only builds a mapping when both were
                                            // present.
                                            writer.WriteValue(DynCheck.name);
                                            writer.WritePropertyName("filepath");
                                            writer.WriteValue(DynCheck.filepath);
                                            if (DynCheck.architecture != null)
                                            {
                                                // The architecture is only written for exactly
                                                // "x86", "x64" or "anyCPU", compared
                                                // case-sensitively. Any other value is dropped.
                                                if (DynCheck.architecture.Equals("x86") || DynCheck.architecture.Equals("x64") || DynCheck.architecture.Equals("anyCPU"))
                                                {
                                                    writer.WritePropertyName("architecture");
                                                    writer.WriteValue(DynCheck.architecture);
                                                }
                                            }
                                            writer.WriteEndObject();
                                        }
                                        writer.WriteEndArray();
                                    }
                                    writer.WriteEndObject();
                                }
                                else if (fixup.config != null && fixup.dll.ToUpper().Contains("REGLEGACYFIXUPS"))
                                {
                                    // The registry config is written as an array holding one
                                    // object with a "remediation" array, even when there are no
                                    // remediations.
                                    writer.WritePropertyName("config");
                                    writer.WriteStartArray();
                                    writer.WriteStartObject();
                                    writer.WritePropertyName("remediation");
                                    writer.WriteStartArray();
                                    // fixup.config.reglegacy is read without a null check, so a
                                    // registry fixup's config must have reglegacy set.
                                    if (fixup.config.reglegacy.remediations != null && fixup.config.reglegacy.remediations.Count > 0)
                                    {
                                        foreach (JConfig_FixupConfig_RegLegacyFixups_Remediation Remediation in fixup.config.reglegacy.remediations)
                                        {
                                            writer.WriteStartObject();
                                            writer.WritePropertyName("type");
                                            // The type and hive are written as their enum member
                                            // names. FakeDelete entries never write an access
                                            // value.
                                            writer.WriteValue(Remediation.type.ToString());
                                            if (Remediation.type == JConfig_FixupConfig_RegLegacyFixups_Types.ModifyKeyAccess)
                                            {
                                                writer.WritePropertyName("hive");
                                                // The hive is written as its enum name for both
                                                // types, including when the file named none and the
                                                // remediation kept its initial hive.
                                                writer.WriteValue(Remediation.hive.ToString());
                                                if (Remediation.patterns != null && Remediation.patterns.Count > 0)
                                                {
                                                    writer.WritePropertyName("patterns");
                                                    writer.WriteStartArray();
                                                    foreach (string pattern in Remediation.patterns)
                                                    {
                                                        writer.WriteValue(pattern);
                                                    }
                                                    writer.WriteEndArray();
                                                }
                                                writer.WritePropertyName("access");
                                                // access is written for every ModifyKeyAccess entry,
                                                // so one read without an "access" key gains one on
                                                // save.
                                                writer.WriteValue(Remediation.access.ToString());
                                            }
                                            else if (Remediation.type == JConfig_FixupConfig_RegLegacyFixups_Types.FakeDelete)
                                            {
                                                writer.WritePropertyName("hive");
                                                writer.WriteValue(Remediation.hive.ToString());
                                                if (Remediation.patterns != null && Remediation.patterns.Count > 0)
                                                {
                                                    writer.WritePropertyName("patterns");
                                                    writer.WriteStartArray();
                                                    foreach (string pattern in Remediation.patterns)
                                                    {
                                                        writer.WriteValue(pattern);
                                                    }
                                                    writer.WriteEndArray();
                                                }
                                            }
                                            writer.WriteEndObject();
                                        }
                                    }
                                    writer.WriteEndArray();
                                    writer.WriteEndObject();
                                    writer.WriteEndArray();
                                }
                                else if (fixup.config != null && fixup.dll.ToUpper().Contains("ENVVARFIXUP"))
                                {
                                    writer.WritePropertyName("config");
                                    writer.WriteStartObject();
                                    writer.WritePropertyName("envVars");
                                    writer.WriteStartArray();
                                    // Every remediation is written with name, useregistry and
                                    // value, in that order. This expects fixup.config.envvar and
                                    // its remediation list to be present.
                                    foreach (JConfig_FixupConfig_EnvVarFixups_Remediation envvars in fixup.config.envvar.remediations)
                                    {
                                        writer.WriteStartObject();
                                        writer.WritePropertyName("name");
                                        writer.WriteValue(envvars.VariableName);
                                        writer.WritePropertyName("useregistry");
                                        // This inverts UseJsonReadOnly back into useregistry. A
                                        // stored "true" (any case) is written as "false", and
                                        // anything else, null included, is written as "true". So
                                        // "useregistry": "0" read in comes back out as "false",
                                        // and it is always written as a string, never a JSON
                                        // boolean.
                                        if (envvars.UseJsonReadOnly != null && envvars.UseJsonReadOnly.ToLower().Equals("true"))
                                        {
                                            writer.WriteValue("false");
                                        }
                                        else
                                        {
                                            writer.WriteValue("true");
                                        }
                                        writer.WritePropertyName("value");
                                        // VariableValue is written as given. Items read from a
                                        // file always have one, since items without a value are
                                        // dropped on read.
                                        writer.WriteValue(envvars.VariableValue);
                                        writer.WriteEndObject();
                                    }
                                    writer.WriteEndArray();
                                    writer.WriteEndObject();
                                }
                            }
                            // Closes the fixup object opened at the start of the second pass.
                            writer.WriteEndObject();
                        }
                    }
                    writer.WriteEndArray();
                }
                writer.WriteEndObject();
            }
            writer.WriteEndArray();
        }
    }
}

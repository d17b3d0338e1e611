/*
 * Describes one shell verb with its command, arguments, key and optional replacement command. It
 * offers quoted forms of both commands for building command lines, and ShouldAdjust starts as
 * true.
 */
using System;
using System.Linq;

namespace PsfTooling
{
    public class PsfShellVerb
    {
        public string Name { get; set; }
        public string Command { get; set; }
        public string Arguments { get; set; }
        public string Key { get; set; }
        public string ReplacementCommand { get; set; }

        public string CommandWithQuotesIfNeeded
        {
            get
            {
                //Add quotes if needed
                if (Command.Contains(" "))
                {
                    // Quotes are added only when the command has a space and no double or single
                    // quote already. For example, C:\My App\a.exe becomes "C:\My App\a.exe", while
                    // C:\App\a.exe is unchanged.
                    if (!Command.Contains("\"") && !Command.Contains("'")) return "\"" + Command + "\"";
                }
                return Command;
            }
        }
        public string ReplacementCommandWithQuotesIfNeeded
        {
            get
            {
                //Add quotes if needed
                if (ReplacementCommand.Contains(" "))
                {
                    // Applies the same quoting rule as CommandWithQuotesIfNeeded to
                    // ReplacementCommand.
                    if (!ReplacementCommand.Contains("\"") && !ReplacementCommand.Contains("'")) return "\"" + ReplacementCommand + "\"";
                }
                return ReplacementCommand;
            }
        }

        public bool? ShouldAdjust { get; set; } = true;
        public bool ReplacementDoesntNeedPsfDlls { get; set; } = false;

        public PsfShellVerb(string name, string command, string arguments, string key)
        {
            Name = name;
            Command = command;
            Arguments = arguments;
            Key = key;
        }
    

    }
}

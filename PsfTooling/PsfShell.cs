/*
 * Holds the verbs of a shell entry in a list that starts empty, not null.
 */
using System.Collections.Generic;

namespace PsfTooling
{
    public class PsfShell
    {
        public List<PsfShellVerb> Verbs
        {
            get { return _Verbs; }
            set { _Verbs = value; }
        }
        List<PsfShellVerb> _Verbs = new List<PsfShellVerb>();

    }
}

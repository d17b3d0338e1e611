namespace PsfTooling
{
    public static class IO
    {
        /// <summary>
        /// Strips the quotes from a string, a lone leading or trailing one included, since
        /// arguments split on spaces may keep only one of a pair.
        /// </summary>
        public static string DeQuote(string input)
        {
            return input.Trim('"');
        }
    }
}

namespace PsfTooling.UserControlComponents
{
    // contains detailed data for an item
    public class SuggestionDetailListItem
    {
        /// <summary>
        /// Plain strings with no validation; any may be null when unset.
        /// </summary>
        public string FixType { get; set; }
        public string FixCause { get; set; }
        public string FixDetail { get; set; }
    }
}

namespace PsfTooling
{
    // one entry of the actions list: what is (or would be) done to the package, and its result
    public class Action
    {
        public ActionTypes ActionType { get; set; }
        /// <summary>
        /// A preview never performs the action, so the result starts as NotPerformed.
        /// </summary>
        public ActionResults ActionResult { get; set; } = ActionResults.NotPerformed;
        public string SourceFile { get; set; }
        public string DestinationFile { get; set; }
        public string Notes { get; set; }

        public override string ToString()
        {
            string text = ActionType.ToString() + " [" + ActionResult.ToString() + "]: " + SourceFile + " -> " + DestinationFile;
            if (!string.IsNullOrEmpty(Notes))
                text += " (" + Notes + ")";
            return text;
        }
    }
}

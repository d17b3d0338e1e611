/*
 * Pairs a URL association name with the ProgId it points to.
 */
namespace PsfTooling
{
    public class UrlAssociation
    {
        public string Name { get; set; }
        public string ProgId { get; set; }

        public UrlAssociation(string name, string progId)
        {
            Name = name;
            ProgId = progId;
        }
    }
}

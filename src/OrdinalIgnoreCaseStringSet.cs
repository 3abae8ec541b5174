namespace Music
{
    /// <summary>
    /// A set of ids, URLs or names compared without regard to case; XmlSerializer stores it as a list of strings.
    /// </summary>
    public class OrdinalIgnoreCaseStringSet : HashSet<string>
    {
        public OrdinalIgnoreCaseStringSet() : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        public OrdinalIgnoreCaseStringSet(IEnumerable<string> collection) : base(collection, StringComparer.OrdinalIgnoreCase)
        {
        }

        /// <summary>
        /// A new empty set on each call, so no caller can fill a shared one.
        /// </summary>
        public static OrdinalIgnoreCaseStringSet Empty => new OrdinalIgnoreCaseStringSet();
    }
}

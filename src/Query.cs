/*
 * Immutable struct pairing a query string with a FromUser flag set once.
 */
namespace Music
{
    public struct Query
    {
        public Query(string value, bool fromUser)
        {
            Value = value;
            FromUser = fromUser;
        }

        public string Value { get; }

        public bool FromUser { get; }
    }
}

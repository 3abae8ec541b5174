/*
 * Carries a single value, the privacy status text, with no checks of its own.
 */
namespace Music
{
    public class Status
    {
        public string privacyStatus { get; set; }
    }
}

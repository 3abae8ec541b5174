/*
 * Lets a class or struct declare a short name; Get returns that name, or the type's own name when
 * none is set.
 */
namespace Music
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class ShortNameAttribute : Attribute
    {
        public const string CloudPlaylistItemShortName = "c";
        public const string YouTubePlaylistItemShortName = "y";
        public const string SoundCloudPlaylistItemShortName = "s";
        public const string PodcastItemShortName = "p";

        readonly string shortName;

        public ShortNameAttribute(string shortName) 
        {
            this.shortName = shortName;
        }

        /// <summary>
        /// Uses the first ShortNameAttribute found. A null or empty short name falls back to
        /// t.Name, as does a type without the attribute; for example, a type named Foo with no
        /// attribute yields "Foo".
        /// </summary>
        public static string Get(Type t)
        {
            string shortName = string.Empty;
            foreach (var attr in Attribute.GetCustomAttributes(t))
            {
                var key = attr as ShortNameAttribute;
                if (key != null)
                {
                    shortName = key.shortName ?? string.Empty;
                    break;
                }
            }

            if (string.IsNullOrEmpty(shortName))
            {
                return t.Name;
            }
            else
            {
                return shortName;
            }
        }
    }
}

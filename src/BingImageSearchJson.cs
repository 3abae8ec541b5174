/*
 * Holds a list of results; GetBingImage reads only the first contentUrl.
 */
using System.Collections.Generic;

namespace Music
{
    public class BingImageSearchJson
    {
        public List<Value> value { get; set; }
    }

    public class Value
    {
        public string contentUrl { get; set; }
    }
}

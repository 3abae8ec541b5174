/*
 * Data holder with a single settable integer height for an image.
 */
namespace Music
{
    public class ImageAttributes
    {
        public int height { get; set; }
    }
}

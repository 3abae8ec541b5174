/*
 * Holds the persisted download state in one shared Store: in-progress items with a reference,
 * progress and total, finished items mapped to a string, and two case-insensitive sets of keys.
 */
namespace Music;

public class DownloadData
{
    public static readonly StorageInstance<DownloadData> Store = new StorageInstance<DownloadData>(OnLoaded);
    private static void OnLoaded(DownloadData instance)
    {
        // Any collection still null after loading is replaced with an empty one, so callers can
        // skip null checks.
        instance.DownloadingItems ??= new OrdinalIgnoreCaseDictionary<(string downloadReference, double progress, long total)>();
        instance.DownloadedItems ??= new OrdinalIgnoreCaseDictionary<string>();
        instance.PreloadedItems ??= new OrdinalIgnoreCaseStringSet();
        instance.NotFoundItems ??= new OrdinalIgnoreCaseStringSet();
    }

    public OrdinalIgnoreCaseDictionary<(string downloadReference, double progress, long total)> DownloadingItems { get; set; }

    public OrdinalIgnoreCaseDictionary<string> DownloadedItems { get; set; }

    public OrdinalIgnoreCaseStringSet PreloadedItems { get; set; }

    public OrdinalIgnoreCaseStringSet NotFoundItems { get; set; }
}

using System.Xml.Serialization;

namespace Music;

/// <summary>
/// Where each podcast episode was left and when it was last played, keyed by the song's unique id.
/// </summary>
public class PodcastPlayingData
{
    public static readonly StorageInstance<PodcastPlayingData> Store = new StorageInstance<PodcastPlayingData>(OnLoaded);

    private static void OnLoaded(PodcastPlayingData instance)
    {
        instance.PlayingItems ??= new OrdinalIgnoreCaseDictionary<PodcastPlayingItem>();
    }

    public OrdinalIgnoreCaseDictionary<PodcastPlayingItem> PlayingItems { get; set; }

    /// <summary>
    /// Not saved here: the player reports the position every second, and the store is saved when
    /// playing stops.
    /// </summary>
    public void SetPosition(string songUniqueId, TimeSpan position, TimeSpan duration)
    {
        if (!PlayingItems.TryGetValue(songUniqueId, out var item))
        {
            item = new PodcastPlayingItem();
            PlayingItems[songUniqueId] = item;
        }

        item.PositionTicks = position.Ticks;
        item.DurationTicks = duration.Ticks;
        item.LastPlayedTimeUtcTicks = DateTimeOffset.UtcNow.UtcTicks;
    }

    /// <summary>
    /// A played episode starts again from the beginning.
    /// </summary>
    public TimeSpan GetResumePosition(string songUniqueId)
    {
        return PlayingItems.TryGetValue(songUniqueId, out var item) && !item.Played ? TimeSpan.FromTicks(item.PositionTicks) : TimeSpan.Zero;
    }

    /// <summary>
    /// "Played today" or "Played on (date)" for a played episode, "(time) left" for one left
    /// midway; false for an episode never played.
    /// </summary>
    public bool TryGetPlayingText(string songUniqueId, out string playingText)
    {
        if (!PlayingItems.TryGetValue(songUniqueId, out var item))
        {
            playingText = null;
            return false;
        }

        if (item.Played)
        {
            var (isToday, dateTimeString) = new DateTimeOffset(item.LastPlayedTimeUtcTicks, TimeSpan.Zero).ToReadableString();
            playingText = (isToday ? AppResource.String.text_played : AppResource.String.text_played_on).FormatUnicodeWrap(dateTimeString);
        }
        else
        {
            playingText = AppResource.String.text_left.FormatUnicodeWrap(TimeSpan.FromTicks(item.DurationTicks - item.PositionTicks).ToReadableString());
        }

        return true;
    }
}

public class PodcastPlayingItem
{
    public long LastPlayedTimeUtcTicks { get; set; }

    public long PositionTicks { get; set; }

    public long DurationTicks { get; set; }

    /// <summary>
    /// Within the last 10 seconds counts as played to the end.
    /// </summary>
    [XmlIgnore]
    public bool Played => DurationTicks - PositionTicks <= TimeSpan.TicksPerSecond * 10;
}

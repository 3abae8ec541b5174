/*
 * Wraps a library song as an entry in the media player's queue. Create copies the song's fields
 * and gives the entry a new GUID NowPlayingId and a new OrderingKey, so two entries for the same
 * song stay distinct. Entries sort by OrderingKey, either directly or through MediaFileComparer.
 * When the queue moves an entry, OnItemMoved recomputes its key and keeps the queue's current
 * index on it.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Plugin.MediaManager.Abstractions;
using Plugin.MediaManager.Abstractions.Enums;

namespace Music
{
	public class MediaFileComparer : IComparer<IMediaFile>
	{
		public static readonly MediaFileComparer Instance = new MediaFileComparer();

		public int Compare(IMediaFile x, IMediaFile y)
		{
			// The cast assumes x is a NowPlayingSongItem; any other IMediaFile throws
			// InvalidCastException.
			return ((NowPlayingSongItem) x).CompareTo(y);
		}
	}

	// note: all NowPlayingSongItems are unique, even if they have identical values for UniqueId.
	public sealed class NowPlayingSongItem : SongItem, IMediaFile, IComparable<IMediaFile>, IOrderingAware<IMediaFile>
	{
		private string url;

		public override string PodcastFeedUrl { get; set; }

		public string NowPlayingId { get; set; }

		public long OrderingKey { get; set; }

		[XmlIgnore]
		public string Url
		{
			get
			{
				// An explicitly set url wins, then LocalUri, then an empty string, so the getter
				// never returns null.
				if (!string.IsNullOrEmpty(url))
					return url;

				var localUri = LocalUri;
				if (!string.IsNullOrEmpty(localUri))
					return localUri;

				return string.Empty;
			}

			set
			{
				url = value;
			}
		}

		public static NowPlayingSongItem Create(SongItem other)
		{
			var song = new NowPlayingSongItem();
			song.CopyFrom(other);
			song.NowPlayingId = Guid.NewGuid().ToString();
			song.OrderingKey = OrderingAware.GetNextOrderingKey();
			song.PodcastFeedUrl = other.PodcastFeedUrl;
			return song;
		}

		public int CompareTo(IMediaFile other)
		{
			return OrderingKey.CompareTo(((IOrderingAware<IMediaFile>) other).OrderingKey);
		}

		public void OnItemMoved(int newPosition, IList<IMediaFile> items)
		{
			this.UpdateOrderingKey(newPosition, items);

			// Once the key is updated, if the moved entry is the current track, the queue's
			// current index follows it to newPosition; the cast requires items to be an
			// IMediaQueue.
			if (NowPlayingData.Store.Instance.IsCurrentTrack(items[newPosition]))
				((IMediaQueue) items).SetIndexAsCurrent(newPosition);
		}
	}
}

/*
 * A song entry inside a playlist. Create copies the song and records the owner's name and type
 * along with a new OrderingKey. The owner type picks the sort: artist and album playlists order by
 * name and unique id, Auto, AutoPodcast and Custom use ReverseOrderingKeyComparer, and other types
 * sort by ascending key. OnItemMoved recomputes the key after a manual move.
 */
using System;
using System.Collections.Generic;

namespace Music
{
	public sealed class PlaylistSongItem : SongItem, IComparable<PlaylistSongItem>, IOrderingAware<PlaylistSongItem>
	{
		public long OrderingKey { get; set; }
		public string OwnerPlaylistName { get; set; }
		public PlaylistType OwnerPlaylistType { get; set; }

		public static PlaylistSongItem Create(SongItem other, PlaylistItem owner)
		{
			var song = new PlaylistSongItem();
			song.CopyFrom(other);
			// The owner's name and type are copied at creation, so renaming the playlist later
			// does not update existing entries.
			song.OwnerPlaylistName = owner.Name;
			song.OwnerPlaylistType = owner.Type;
			song.OrderingKey = OrderingAware.GetNextOrderingKey();
			return song;
		}

		public int CompareTo(PlaylistSongItem other)
		{
			if (OwnerPlaylistType == PlaylistType.Artist || OwnerPlaylistType == PlaylistType.Album)
				return SongItemNameUniqueIdComparer.Instance.Compare(this, other);
			else if (OwnerPlaylistType == PlaylistType.Auto || OwnerPlaylistType == PlaylistType.AutoPodcast || OwnerPlaylistType == PlaylistType.Custom)
				return ReverseOrderingKeyComparer.Instance.Compare(this, other);
			return OrderingKey.CompareTo(other.OrderingKey);
		}

		public void OnItemMoved(int newPosition, IList<PlaylistSongItem> items)
		{
			this.UpdateOrderingKey(newPosition, items);
		}

		public override string PodcastFeedUrl { get; set; } = string.Empty;
	}
}

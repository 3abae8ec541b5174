/*
 * Syncs one cloud storage account into the song collection by walking a paged listing. Fetch gets
 * an access token, then calls the subclass's GetNextEndpointAndSongs_NullIfFails, starting at
 * FetchEndpoint and following each returned NextEndpoint until it is empty or a call fails. Each
 * page's songs are added to the collection without saving. Stored songs missing from a complete
 * listing are removed, and the collection is saved once at the end if anything changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Music
{
    public abstract class OnlineStorageProvider : StorageProvider
    {
        public abstract string FetchEndpoint { get; }
        protected abstract Task<QueryResult?> GetNextEndpointAndSongs_NullIfFails(string accessToken, string endpoint, OrdinalIgnoreCaseStringSet storageProviderSongUniqueIds, OrdinalIgnoreCaseStringSet allDiscoveredSongUniqueIds);
        protected abstract AuthManager AuthManager { get; }
        protected abstract void ShowNoMusicMessage();

        protected class QueryResult
        {
            public string NextEndpoint { get; set; }
            public List<SongItem> Songs { get; set; }
        }
        public override async Task Fetch(bool fromUser, OrdinalIgnoreCaseStringSet storageProviderSongUniqueIds)
        {
            // An empty or null token ends Fetch silently, with no toast, no listing and no
            // deletion.
            string accessToken = (await AuthManager.GetAccessToken(fromUser)).Result;
            if (!string.IsNullOrEmpty(accessToken))
            {
                UIManager.ShowRetailToast(AppResource.String.toast_syncing, true);

                var addToCollectionTasks = new List<Task<bool>>();
                // Only the subclass fills this set. DeleteTheNoLongerThere treats every stored id
                // missing from it as removed, so each song seen on any page must be added here.
                var allDiscoveredSongUniqueIds = new OrdinalIgnoreCaseStringSet();
                // With no stored ids for this provider the sync counts as a first sync, and the
                // add calls receive false as their second argument; later syncs pass true.
                bool isFirstSync = storageProviderSongUniqueIds.Count == 0;

                string endpoint = FetchEndpoint;
                do
                {
                    QueryResult? result = await GetNextEndpointAndSongs_NullIfFails(accessToken, endpoint, storageProviderSongUniqueIds, allDiscoveredSongUniqueIds);
                    if (result == null)
                    {
                        // On failure, endpoint still holds the page that failed, so it stays
                        // non-empty and the deletion below is skipped; songs on unread pages are
                        // therefore never removed.
                        break;
                    }

                    endpoint = result.NextEndpoint;
                    if (result.Songs.Count > 0)
                    {
                        addToCollectionTasks.Add(CollectionData.Store.Instance.AddToCollection_Notify_NotSave_NotSync(result.Songs, !isFirstSync));
                    }

                } while (!string.IsNullOrEmpty(endpoint));

                bool deleted = false;
                // Empty only when every page was read through to the last one.
                if (string.IsNullOrEmpty(endpoint))
                {
                    deleted = StorageProvider.DeleteTheNoLongerThere(storageProviderSongUniqueIds, allDiscoveredSongUniqueIds);
                }

                // Adds run while paging and are all awaited here, so one save covers both the adds
                // and any deletion.
                if ((await Task.WhenAll(addToCollectionTasks)).Any(k => k) || deleted)
                {
                    await CollectionData.Save(true, false);
                }
                
                // When nothing was discovered, an offline device gets the connectivity message and
                // an online one gets the provider's own empty-library message.
                if(allDiscoveredSongUniqueIds.Count == 0)
                {
                    if( await ConnectivityHelper.Instance.GetConnectivityState(true) != ConnectivityState.Online)
                    {
                        UIManager.CheckResultAndShowMessageIfNeeded(ResultCode.NoConnectivity, false);
                    }
                    else
                    {
                        ShowNoMusicMessage();
                    }
                }
            }
        }
    }
}

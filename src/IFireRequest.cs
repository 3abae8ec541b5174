/*
 * Base for suggestion providers, with a shared static helper that debounces query text changes
 * before passing the query to every provider given.
 */
using System;

namespace Music
{
    public abstract class IFireRequest
    {
        public abstract void FireRequest(string requestedQuery);

        /// <summary>
        /// Static, so one burst window is shared by all callers and provider sets.
        /// </summary>
        static readonly BurstManager TextChangeBurstManager = new BurstManager(600);

        public static async void DelayFireRequest(string requestedQuery, IFireRequest[] providers)
        {
            if (string.IsNullOrWhiteSpace(requestedQuery))
            {
                return;
            }

            // When the burst manager reports a burst, this call drops the query and fans out
            // nothing.
            if (await TextChangeBurstManager.IsBursting())
            {
                return;
            }

            foreach (var provider in providers)
            {
                provider.FireRequest(requestedQuery);
            }
        }
    }
}

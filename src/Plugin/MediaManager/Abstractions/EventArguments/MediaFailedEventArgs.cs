/*
 * Event data for a playback failure, pairing the media file that failed with the exception raised;
 * both are set in the constructor and are read-only afterwards.
 */
using System;

namespace Plugin.MediaManager.Abstractions.EventArguments
{
    /// <summary>
    /// Class MediaFailedEventArgs.
    /// </summary>
    public class MediaFailedEventArgs : EventArgs
    {
        public MediaFailedEventArgs(IMediaFile file, Exception exception)
        {
            File = file;
            Exception = exception;
        }

        public IMediaFile File { get; }
        public Exception Exception { get; }
    }
}

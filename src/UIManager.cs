namespace Music
{
    /// <summary>
    /// Runs work on the UI thread and tells the user about results; the dialogs, toasts and snackbars
    /// themselves are in UIManager.Android.cs.
    /// </summary>
    public static partial class UIManager
    {
        public static Task InvokeUIAsync(Action action)
        {
            return InvokeUIAsync(() =>
            {
                action();
                return Task.CompletedTask;
            });
        }

        /// <summary>
        /// Posts the work to the UI thread (or runs it here when there is none); the task ends when the
        /// work has. An exception is logged, not rethrown, since nobody may be waiting.
        /// </summary>
        public static Task InvokeUIAsync(Func<Task> func)
        {
            var tcs = new TaskCompletionSource<object>();
            async void Run(object? state)
            {
                try
                {
                    await func();
                }
                catch (Exception e)
                {
                    e.LogException();
                }

                tcs.TrySetResult(null);
            }

            var context = CommonUtilities.UIContext;
            if (context == null)
            {
                Run(null);
            }
            else
            {
                context.Post(Run, null);
            }

            return tcs.Task;
        }

        /// <summary>
        /// A box with an OK button; HTML is shown as its text.
        /// </summary>
        public static Task<bool?> ShowRetailMessageBox(string message, string title = "", bool isHtml = false, bool withCancel = true)
        {
            return isHtml
                ? ShowRetailMessageBox(message.NormalizeHtml(), title.NormalizeHtml(), AppResource.String.button_ok, withCancel: withCancel)
                : ShowRetailMessageBox(message, title, AppResource.String.button_ok, withCancel: withCancel);
        }

        public static void CheckResultAndShowMessageIfNeeded(ResultCode code, bool stillCurrent = true)
        {
            CheckResultAndShowMessageIfNeeded(new[] { code }, stillCurrent);
        }

        /// <summary>
        /// Tells the user about the first failure among the codes: in a box while the screen that asked is
        /// still current, otherwise in a toast.
        /// </summary>
        public static void CheckResultAndShowMessageIfNeeded(ResultCode[] codes, bool stillCurrent = true)
        {
            var message = codes.Select(GetMessage).FirstOrDefault(k => k != null);
            if (message == null)
            {
                return;
            }

            if (stillCurrent)
            {
                ShowRetailMessageBox(message).FireAndForget();
            }
            else
            {
                ShowRetailToast(message);
            }
        }

        public static void OpenYouTubePlaylistWebsite(string playlistId)
        {
            PlatformUtilities.LaunchUrl("https://www.youtube.com/playlist?list=" + Uri.EscapeDataString(playlistId));
        }

        private static string GetMessage(ResultCode code)
        {
            switch (code)
            {
                case ResultCode.Success:
                case ResultCode.NotModified_304:
                    return null;
                case ResultCode.NoConnectivity:
                    return AppResource.String.message_no_connectivity;
                case ResultCode.NotFound_404:
                case ResultCode.CloudPlaylistBlobNotFound:
                case ResultCode.YouTubeSongNotFound:
                    return AppResource.String.message_item_no_longer_available;
                case ResultCode.YouTubeScreenOff:
                    return AppResource.String.message_youtube_screen_off;
                default:
                    return AppResource.String.message_generic_error;
            }
        }
    }
}

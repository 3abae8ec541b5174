/*
 * Opens content or file URIs for reading and deletes them, running the blocking Android calls on
 * the thread pool. Opening never lets an exception escape. Each failure is logged with a shortened
 * message and mapped to a result code with a null stream. Deleting chooses File.Delete for
 * file-protocol paths and ContentResolver.Delete otherwise, and reports failure by throwing.
 */
namespace Music.D
{
    public class AndroidStorageManager : StorageManager
    {
        /// <summary>
        /// Blocks the calling thread. On success the caller receives the open stream; on failure it
        /// receives DeviceStorageFileNotFound or DeviceStorageOpenFileStreamException and a null
        /// stream.
        /// </summary>
        public static OperationResult<Stream> OpenFileStream_Blocking(string path)
        {
            try
            {
                var stream = App.Instance.AppContext.ContentResolver.OpenInputStream(path.ParseUriNullable());
                Logger.LogEvent("DeviceFileAccess", ("OpenFileStream_Blocking", "Success"));
                return new OperationResult<Stream>(ResultCode.Success, stream);
            }
            catch (Java.IO.FileNotFoundException ex)
            {
                string message = ex.Message;
                // The phrases are tried in order and the first recognized one supplies the
                // shortened message. If none matches, the raw exception message is logged.
                if (message.TrySimplifyExceptionMessage("Can't access", out string newMessage) ||
                    message.TrySimplifyExceptionMessage("No item at content", out newMessage) ||
                    message.TrySimplifyExceptionMessage("No entry for content", out newMessage) ||
                    message.TrySimplifyExceptionMessage("Null path for content", out newMessage) ||
                    message.TrySimplifyExceptionMessage("Missing cursor for content", out newMessage) ||
                    message.TrySimplifyExceptionMessage("No content provider", out newMessage) ||
                    message.TrySimplifyExceptionMessage("No such file or directory", out newMessage))
                {
                    message = newMessage;
                }
                Logger.LogEvent("DeviceFileAccess", ("OpenFileStream_Blocking", $"{ex.GetType().Name} File({path.IsFileProtocol()}) {message}"));
                return new OperationResult<Stream>(ResultCode.DeviceStorageFileNotFound, null);
            }
            catch (Exception ex)
            {
                // Every other exception lands here, including permission denials, whose message is
                // shortened the same way.
                string message = ex.Message;
                if (message.TrySimplifyExceptionMessage("Permission Denial", out string newMessage))
                {
                    message = newMessage;
                }
                Logger.LogEvent("DeviceFileAccess", ("OpenFileStream_Blocking", $"{ex.GetType().Name} File({path.IsFileProtocol()}) {message}"));
                return new OperationResult<Stream>(ResultCode.DeviceStorageOpenFileStreamException, null);
            }
        }

        public override Task<OperationResult<Stream>> OpenFileStream(string path)
        {
            // Moves the blocking open off the caller's thread.
            return Task.Run(() => OpenFileStream_Blocking(path));
        }

        protected override Task ContentDeleteThrowableInternal(string localUri)
        {
            return Task.Run(() =>
            {
                var possiblyFilePath = localUri.RemoveFileProtocol();
                // The string gets shorter only when a file-protocol prefix was stripped. A file
                // URI becomes a plain path for File.Delete; anything else is passed to the
                // ContentResolver unchanged.
                if (possiblyFilePath.Length < localUri.Length)
                {
                    File.Delete(possiblyFilePath);
                }
                else
                {
                    var result = App.Instance.AppContext.ContentResolver.Delete(localUri.ParseUriNullable(), null, null);
                    // Zero deleted rows is treated as failure and thrown, so the returned task
                    // faults with the URI in the message.
                    if (result == 0)
                    {
                        throw new Exception("ContentResolverDeleteFailed: " + localUri);
                    }
                }
            });
        }
    }
}

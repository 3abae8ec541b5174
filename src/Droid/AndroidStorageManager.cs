/*
 * Android file access through the content resolver: opens a content or file URI as a stream, and
 * deletes either a plain file path or a content URI.
 */
using System;
using System.IO;
using System.Threading.Tasks;


namespace Music.Droid
{
    public class AndroidStorageManager : StorageManager
    {
        /// <summary>
        /// Never throws. A missing file becomes DeviceStorageFileNotFound, any other exception
        /// becomes DeviceStorageOpenFileStreamException, and both carry a null stream. On success
        /// the caller owns the stream.
        /// </summary>
        public static OperationResult<Stream> OpenFileStream_Blocking(string path)
        {
            try
            {
                Stream s = Android.App.Application.Context.ContentResolver.OpenInputStream(AndroidHelper.ParseUriNullable(path));
                Logger.LogExpectedError("OpenFileStream", "Success");
                return new OperationResult<Stream>(ResultCode.Success, s);
            }
            catch (Java.IO.FileNotFoundException)
            {
                Logger.LogExpectedError("OpenFileStream", "FileNotFound");
                return new OperationResult<Stream>(ResultCode.DeviceStorageFileNotFound, null);
            }
            catch (Exception ex)
            {
                Logger.LogExpectedError("OpenFileStream", ex.Message);
                return new OperationResult<Stream>(ResultCode.DeviceStorageOpenFileStreamException, null);
            }
        }
        public override Task<OperationResult<Stream>> OpenFileStream(string path)
        {
            // Runs the blocking open on the thread pool.
            return Task.Run(() => OpenFileStream_Blocking(path));
        }

        protected override Task ContentDeleteThrowableInternal(string contentUri)
        {
            return Task.Run(() =>
            {
                string contentPath = CommonUtilities.RemoveFileProtocol(contentUri);
                // If removing the file protocol shortened the string, the input was a file URI and
                // the file is deleted directly. Otherwise it is deleted through the content
                // resolver, and zero deleted rows throws IOException.
                if (contentPath.Length < contentUri.Length)
                {
                    File.Delete(contentPath);
                }
                else if (App.Instance.CurrentActivity.ContentResolver.Delete(AndroidHelper.ParseUriNullable(contentUri), null, null) == 0)
                {
                    throw new IOException($"contentResolver.Delete failed {contentUri}");
                }
            });
        }
    }
}

/*
 * Persists data in the application's isolated storage: XML objects are read and written with
 * retries, and raw bytes, file listing, existence checks and deletes go through catch-and-log
 * wrappers. Failures are logged and never thrown. Callers get a default value, a bool or the final
 * exception instead. Retried work goes through RetryNoThrow, and one-shot storage queries go
 * through ExecuteNoThrow. XML writes go to a temporary file first and then rotate the current main
 * file into the backup slot, so a reader can fall back from the main file to the backup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Xml.Serialization;
using System.Threading;

namespace Music
{
    public static class StorageFileManager
    {
        /// <summary>
        /// Counts total attempts, not extra retries, so an action runs at most three times.
        /// </summary>
        private const int MaxRetry = 3;
        private static readonly TimeSpan WaitTimeBetweenRetry = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Returns default(T) when the file does not exist, because no exception is raised in that
        /// case. It also returns default(T) when every attempt failed before assignment. Callers
        /// chain this with the backup file name to fall back.
        /// </summary>
        public static T ReadXml_RetryNoThrow<T>(string fileName)
        {
            T instance = default;
            var exception = RetryNoThrow(() =>
            {
                using (var isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (isolatedStorage.FileExists(fileName))
                    {
                        using (var isolatedStream = isolatedStorage.OpenFile(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            // Each retry reassigns instance, so only the last successful attempt's
                            // result is returned.
                            instance = CommonUtilities.Deserialize_Throwable<T>(isolatedStream);
                        }
                    }
                }
            });

            // Only reached after every attempt failed. The log records the message, whether the
            // file name looks like a backup, and the file's raw bytes, read again without retry.
            if (exception != null)
            {
                string exceptionMessage = exception.Message;
                // A matching known prefix replaces the full parser message with a shorter form, so
                // that similar failures log alike.
                if (CommonUtilities.TrySimplifyExceptionMessage(exceptionMessage, "Unexpected end of file has occurred. The following elements are not closed:", out var simpleMessage)
                    || CommonUtilities.TrySimplifyExceptionMessage(exceptionMessage, "There was an error reflecting type", out simpleMessage)
                    || CommonUtilities.TrySimplifyExceptionMessage(exceptionMessage, "is an invalid character. Line 1, position", out simpleMessage)
                    || CommonUtilities.TrySimplifyExceptionMessage(exceptionMessage, "Unexpected end of file while parsing Name has occurred. Line", out simpleMessage)
                    )
                {
                    exceptionMessage = simpleMessage;
                }

                bool isBackup = CommonUtilities.ContainsIgnoreCase(fileName, ".back");
                Logger.LogException_Event(exception, (fileName, ReadAllBytes_NoThrow(fileName)), ($"{nameof(ReadXml_RetryNoThrow)} Backup({isBackup})", exceptionMessage));
            }

            return instance;
        }

        /// <summary>
        /// Writes value to mainFileName and keeps the previous main file as backupFileName. A retry
        /// reruns all the steps, recreating the temporary file from scratch.
        /// </summary>
        public static void WriteXml_RetryNoThrow<T>(T value, string mainFileName, string backupFileName)
        {
            var exception = RetryNoThrow(() =>
            {
                using (var isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    string tempFileName = mainFileName + ".tmp";
                    // FileMode.Create truncates any temporary file left behind by an earlier
                    // failed attempt.
                    using (var isolatedStream = isolatedStorage.OpenFile(tempFileName, FileMode.Create, FileAccess.Write, FileShare.Read))
                    {
                        CommonUtilities.Serialize_Throwable(value, typeof(T), isolatedStream);
                    }

                    if (isolatedStorage.FileExists(mainFileName))
                    {
                        // The old backup is deleted first because MoveFile will not overwrite an
                        // existing destination.
                        if (isolatedStorage.FileExists(backupFileName))
                        {
                            isolatedStorage.DeleteFile(backupFileName);
                        }

                        isolatedStorage.MoveFile(mainFileName, backupFileName);
                    }

                    // The temporary file only replaces the main file after serialization has
                    // finished. A failure during serialization leaves the main and backup files
                    // untouched.
                    isolatedStorage.MoveFile(tempFileName, mainFileName);
                }
            });

            if (exception != null)
            {
                string exceptionMessage = exception.Message;
                if (CommonUtilities.TrySimplifyExceptionMessage(exceptionMessage, "Disk full. Path", out var simpleMessage)
                    || CommonUtilities.TrySimplifyExceptionMessage(exceptionMessage, ".xml.back' already exists.", out simpleMessage)
                    || CommonUtilities.TrySimplifyExceptionMessage(exceptionMessage, ".xml' already exists.", out simpleMessage)
                    )
                {
                    exceptionMessage = simpleMessage;
                }

                Logger.LogException_Event(exception, (nameof(WriteXml_RetryNoThrow), exceptionMessage));
            }
        }

        /// <summary>
        /// Returns an empty array, never null, both when the file is missing and when reading
        /// fails.
        /// </summary>
        public static byte[] ReadAllBytes_NoThrow(string fileName)
        {
            try
            {
                using (var isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (isolatedStorage.FileExists(fileName))
                    {
                        using (var isolatedStream = isolatedStorage.OpenFile(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            using (var memoryStream = new MemoryStream())
                            {
                                isolatedStream.CopyTo(memoryStream);
                                return memoryStream.ToArray();
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.LogException(exception, (nameof(fileName), fileName));
            }

            return Array.Empty<byte>();
        }

        public static void WriteAllBytes_NoThrow(string fileName, byte[] value)
        {
            try
            {
                using (var isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // FileMode.Create truncates an existing file, so the result holds exactly
                    // these bytes. BinaryWriter.Write of a byte array adds no length prefix. A
                    // null value throws inside the try and is only logged.
                    using (var isolatedStream = isolatedStorage.OpenFile(fileName, FileMode.Create, FileAccess.Write, FileShare.Read))
                    {
                        using (var binaryWriter = new BinaryWriter(isolatedStream))
                        {
                            binaryWriter.Write(value);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.LogException(exception, (nameof(fileName), fileName));
            }
        }

        public static string[] GetFileNames_NoThrow(string searchPattern)
        {
            // Storage errors yield an empty array rather than null.
            return ExecuteNoThrow<string[]>(s => s.GetFileNames(searchPattern), Array.Empty<string>());
        }

        public static bool FileExists_NoThrow(string fileName)
        {
            return ExecuteNoThrow<bool>(s => s.FileExists(fileName), false);
        }

        public static bool Delete_NoThrow(string fileName)
        {
            // The result is true only when DeleteFile returned without throwing. Any exception is
            // logged and gives false.
            return ExecuteNoThrow<bool>(s => { s.DeleteFile(fileName); return true; }, false);
        }

        /// <summary>
        /// Moves a regular file-system file, not an isolated-storage one, after removing the
        /// protocol prefix from the source. succeededTry is the number of attempts made. It is 1 on
        /// a first-try success, and 3 when all attempts fail, in which case the return value is
        /// false and exception is set.
        /// </summary>
        public static bool MoveFile_RetryNoThrow(string localUriWithProtocol, string destinationPath, out int succeededTry, out Exception exception)
        {
            int tryCount = 0;
            exception = RetryNoThrow(() =>
            {
                tryCount++;
                File.Move(CommonUtilities.RemoveFileProtocol(localUriWithProtocol), destinationPath);
            });

            succeededTry = tryCount;
            return exception == null;
        }

        /// <summary>
        /// Opens a fresh store for each call and disposes it once func returns. Any exception is
        /// logged and replaced by defaultValue.
        /// </summary>
        private static T ExecuteNoThrow<T>(Func<IsolatedStorageFile, T> func, T defaultValue)
        {
            try
            {
                using (var isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    return func(isolatedStorage);
                }
            }
            catch (Exception exception)
            {
                Logger.LogException(exception);
            }

            return defaultValue;
        }

        /// <summary>
        /// Runs action until it succeeds or MaxRetry attempts have failed, returning null on
        /// success and the last exception otherwise. With MaxRetry 3 and a one-second wait, an
        /// action that always fails runs three times, sleeps twice, and blocks the calling thread
        /// about two seconds.
        /// </summary>
        private static Exception RetryNoThrow(Action action)
        {
            int tryCount = 0;
            while (true)
            {
                try
                {
                    action();
                    return null;
                }
                catch (Exception exception)
                {
                    if (++tryCount >= MaxRetry)
                    {
                        return exception;
                    }

                    // A failure while sleeping is logged but does not stop the retry loop.
                    try
                    {
                        if (WaitTimeBetweenRetry > TimeSpan.Zero)
                        {
                            Thread.Sleep(WaitTimeBetweenRetry);
                        }
                    }
                    catch (Exception innerException)
                    {
                        Logger.LogException(innerException);
                    }
                }
            }
        }
    }
}

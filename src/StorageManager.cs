/*
 * Abstract storage access behind a single static instance: subclasses open streams and delete
 * content, while the base class checks existence by opening a stream and logs delete failures.
 */
namespace Music;

public abstract class StorageManager
{
    public static StorageManager Instance { get; } = new D.AndroidStorageManager();

    public abstract Task<OperationResult<Stream>> OpenFileStream(string path);

    /// <summary>
    /// Content exists when OpenFileStream reports Success; the opened stream is disposed at once.
    /// </summary>
    public virtual async Task<ResultCode> ContentExists(string path)
    {
        var r = await OpenFileStream(path);
        using (r.Result)
        {
            return r.Code;
        }
    }

    /// <summary>
    /// Failures are logged and swallowed, so callers continue as if the delete succeeded.
    /// </summary>
    public async Task ContentDelete(string localUri)
    {
        Logger.ShowDebugToast($"Delete: {localUri}");

        try
        {
            await ContentDeleteThrowableInternal(localUri);
        }
        catch (Exception e)
        {
            Logger.LogException_Event(e, (nameof(ContentDelete), e.Message));
            // ignored
        }
    }

    protected abstract Task ContentDeleteThrowableInternal(string localUri);
}

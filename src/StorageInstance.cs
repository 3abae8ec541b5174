/*
 * Holds one lazily loaded, XML-persisted object of type T, stored under a file name derived from
 * the type name with a backup beside it. The first read goes through LoadInstance under a lock and
 * tries the main file, then the backup, then a new T. onLoaded runs at that point, and onPrepared
 * runs once on the first access through Instance or GetInstanceAsync. SaveAsync writes the current
 * object through StorageFileManager under the same lock.
 */
using System;
using System.Threading.Tasks;

namespace Music
{
    public class StorageInstance<T> where T : new()
    {
        private readonly string name;
        private readonly string xmlFileName;
        private readonly string xmlFileNameBackup;
        private readonly Action<T> onLoaded;
        private readonly Action<T> onPrepared;

        private readonly BurstManager saveBurst = new BurstManager(1200);

        private T instance;
        private Task<T> loadInstanceTask;
        private bool prepared;

        public StorageInstance(Action<T> onLoaded, Action<T> onPrepared = null)
        {
            name = typeof(T).Name;
            // For a type named Settings this gives "Settings.v0.xml" and "Settings.v0.xml.back".
            xmlFileName = name + ".v0.xml";
            xmlFileNameBackup = xmlFileName + ".back";
            this.onLoaded = onLoaded;
            this.onPrepared = onPrepared;
        }

        public bool IsLoaded => instance != null;

        //
        // LIFECYCLE
        //

        public T Instance
        {
            get
            {
                var instance = LoadInstance();

                if (!prepared)
                {
                    prepared = true;
                    onPrepared?.Invoke(instance);
                }
                return instance;
            }
        }

        public async Task<T> GetInstanceAsync()
        {
            if (loadInstanceTask == null)
            {
                // The task is cached, so later calls await the same load instead of starting a new
                // one.
                loadInstanceTask = Task.Run(LoadInstance);
            }

            var instance = await loadInstanceTask;

            if (!prepared)
            {
                prepared = true;
                onPrepared?.Invoke(instance);
            }
            return instance;
        }

        public async Task SaveAsync()
        {
            // Saving is skipped when nothing was loaded, so an empty T never overwrites the stored
            // file.
            if (instance == null)
            {
                return;
            }

            // The write is dropped entirely when IsBursting returns true.
            if (await saveBurst.IsBursting().ConfigureAwait(false))
            {
                return;
            }

            await Task.Run(() =>
            {
                // Shares the lock with LoadInstance, so a save cannot run alongside the first
                // load.
                lock (this)
                {
                    StorageFileManager.WriteXml_RetryNoThrow(instance, xmlFileName, xmlFileNameBackup);
                }
            }).ConfigureAwait(false);
        }

        private T LoadInstance()
        {
            if (instance == null)
            {
                DateTimeOffset? loadStart = null;
                TimeSpan elapsed = TimeSpan.Zero;

                lock (this)
                {
                    // Checked again under the lock so that callers who raced past the outer check
                    // load only once.
                    if (instance == null)
                    {
                        loadStart = DateTimeOffset.UtcNow;
                        var instance = StorageFileManager.ReadXml_RetryNoThrow<T>(xmlFileName) ?? StorageFileManager.ReadXml_RetryNoThrow<T>(xmlFileNameBackup) ?? new T();
                        // onLoaded runs before the object is published in the field, so unlocked
                        // readers never see it before the callback finishes.
                        onLoaded?.Invoke(instance);

                        elapsed = DateTimeOffset.UtcNow - loadStart.Value;
                        this.instance = instance;
                    }
                }

                // Set only by the call that actually performed the load, so the timing is logged
                // once per load.
                if (loadStart.HasValue)
                {
                    Logger.LogEvent_Silence(
                          "Storage_LoadTime"
                        , (name, CommonUtilities.GetNumberBucket(elapsed.TotalMilliseconds, 50))
                        );

                    if (CommonUtilities.IsOnUIThread())
                    {
                        Logger.LogDebug_Message("UIThreadLoad", name);
                    }
                }
            }

            return instance;
        }
    }
}

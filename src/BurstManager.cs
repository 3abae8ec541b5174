namespace Music
{
    /// <summary>
    /// Debounces a burst of calls: each call waits the given milliseconds, and only the last call of the
    /// burst gets false and goes on; the earlier ones get true and should stop.
    /// </summary>
    public class BurstManager
    {
        private readonly int milliseconds;
        private long lastCall;

        public BurstManager(int milliseconds)
        {
            this.milliseconds = milliseconds;
        }

        public async Task<bool> IsBursting()
        {
            var call = Interlocked.Increment(ref lastCall);
            await Task.Delay(milliseconds).ConfigureAwait(false);
            return call != Interlocked.Read(ref lastCall);
        }
    }
}

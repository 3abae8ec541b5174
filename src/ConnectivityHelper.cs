/*
 * Keeps one shared online/offline state. A probe first opens a TCP connection with a short
 * timeout, then a longer one, and each attempt falls back to an HTTP GET. GetConnectivityState
 * runs a probe when forced or when the last state change is older than the refresh constant, and
 * concurrent callers share the probe in flight. Every change goes through SetLastKnownState, which
 * raises ConnectivityChanged on the UI thread. EnsureConnectivity waits on that event.
 */
using System;
using System.Net;
using System.Threading.Tasks;

namespace Music
{
    public class ConnectivityHelper
    {
        public static readonly ConnectivityHelper Instance = new ConnectivityHelper();

        private volatile Task updateTask = null;
        private volatile ConnectivityState lastKnownState;
        /// <summary>
        /// Updated only when the state changes, so once a state has held for the refresh interval,
        /// every later call probes again.
        /// </summary>
        private DateTimeOffset lastUpdateTimeUtc;

        public event EventHandler<ConnectivityState> ConnectivityChanged;

        public async Task EnsureConnectivity()
        {
            var state = await GetConnectivityState(true);
            if (state != ConnectivityState.Online)
            {
                var tcs = new TaskCompletionSource<object>();
                EventHandler<ConnectivityState> handler = null;
                // The handler removes itself on the first Online event. There is no timeout, so
                // the wait lasts until such an event arrives.
                handler = (s, e) =>
                {
                    if (e == ConnectivityState.Online)
                    {
                        tcs.TrySetResult(null);
                        this.ConnectivityChanged -= handler;
                    }
                };
                this.ConnectivityChanged += handler;

                await tcs.Task;
            }
        }

        public void SetPossibleState(ConnectivityState state, bool doBackupCheck)
        {
            bool didStateChange = this.SetLastKnownState(state);

            // A backup probe runs only when the state actually changed and one was requested.
            // CheckIfReachable_Blocking passes false here, so its own success never starts another
            // probe.
            if ((didStateChange == true) & (doBackupCheck == true))
            {
                CommonUtilities.FireAndForget(this.GetConnectivityState(false));
            }
        }

        public bool IsLastKnownOffline_UI()
        {
            // Returns the cached state at once; the background refresh only affects later calls.
            CommonUtilities.FireAndForget(this.GetConnectivityState(false));
            return (this.lastKnownState == ConnectivityState.Offline);
        }

        public async Task<ConnectivityState> GetConnectivityState(bool forceRefresh)
        {
            bool doUpdate = false;

            if ((forceRefresh == true) || ((DateTimeOffset.UtcNow - this.lastUpdateTimeUtc) >= Constants.FifteenSecConnectivityCheckRefresh))
            {
                doUpdate = true;
            }

            if (doUpdate == true)
            {
                // The first caller starts the probe and later callers await the same task. The
                // field is then cleared, so the next refresh starts a new probe.
                var task = this.updateTask;
                if (task == null)
                {
                    task = this.updateTask = Task.Run(() => { return this.GetConnectivityState_Blocking(retry: true); });
                }

                await task.ConfigureAwait(false);
                this.updateTask = null;
            }

            return this.lastKnownState;
        }

        public async Task<ConnectivityState> GetConnectivityState_Blocking(bool retry)
        {
            // The first attempt uses a 500 ms connect timeout; if that is not Online and retry is
            // set, a second attempt uses 2000 ms.
            ConnectivityState result = await GetConnectivityState_Blocking(500).ConfigureAwait(false);
            if (result == ConnectivityState.Online)
            {
            }
            else
            if (retry == true)
            {
                result = await GetConnectivityState_Blocking(2000).ConfigureAwait(false);
            }

            this.SetLastKnownState(result);

            return result;
        }

        public async Task<bool> CheckIfReachable_Blocking(string url = "")
        {
            if (string.IsNullOrEmpty(url))
            {
                // With no URL given, a well-known public site is used.
                url = "https://www.google.com";
            }

            try
            {
                using (var client = new System.Net.Http.HttpClient(new Xamarin.Android.Net.AndroidMessageHandler()))
                {
                    // The stream is opened and closed without being read; reaching the next line
                    // is the proof of reachability.
                    using (System.IO.Stream stream = await client.GetStreamAsync(url).ConfigureAwait(false))
                    {
                    }
                }

                this.SetPossibleState(ConnectivityState.Online, doBackupCheck: false);
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogIfDebugEnabled(url + " " + ex.Message);
                return false;
            }
        }

        private static async Task<ConnectivityState> GetConnectivityState_Blocking(int timeoutMs)
        {
            ConnectivityState result = ConnectivityState.Unknown;

            try
            {
                using (Java.Net.Socket socket = new Java.Net.Socket())
                {
                    // Connects over TCP to port 53 of this address. Success means Online, and any
                    // exception means Offline until the HTTP fallback below has run.
                    Java.Net.InetSocketAddress address = new Java.Net.InetSocketAddress("8.8.8.8", 53);
                    socket.Connect(address, timeoutMs);
                    socket.Close();
                }

                result = ConnectivityState.Online;
            }
            catch (Exception ex)
            {
                Logger.LogIfDebugEnabled(ex.Message);
                result = ConnectivityState.Offline;
            }

            if (result != ConnectivityState.Online)
            {
                // If the HTTP fallback succeeds, it also records Online through SetPossibleState.
                bool isReachable = await ConnectivityHelper.Instance.CheckIfReachable_Blocking().ConfigureAwait(false);
                result = isReachable ? ConnectivityState.Online : ConnectivityState.Offline;
            }

            return result;
        }

        private bool SetLastKnownState(ConnectivityState value)
        {
            bool didStateChange = false;

            if (value != this.lastKnownState)
            {
                this.lastKnownState = value;
                this.lastUpdateTimeUtc = DateTimeOffset.UtcNow;
                // The event is queued on the UI thread with the captured value, so handlers see
                // the state from the moment of the change.
                UIManager.InvokeUIAsync(() => { this.ConnectivityChanged?.Invoke(this, value); });
                didStateChange = true;
            }

            return didStateChange;
        }
    }
}

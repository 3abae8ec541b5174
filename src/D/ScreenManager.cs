using System.Threading.Tasks;

namespace Music.D
{
    /// <summary>
    /// Whether the screen is on, for the YouTube player, which plays only with the screen on
    /// unless screen-off playing is allowed.
    /// </summary>
    public abstract class ScreenManager
    {
        public static ScreenManager Instance { get; } = new AndroidScreenManager();

        protected abstract Task<bool> IsScreenOn(bool tryUnlockScreen);

        public async Task<bool> IsScreenOnOrAllowScreenOff(bool tryUnlockScreen)
        {
            return AppSettingsData.Store.Instance.AllowYouTubeScreenOff() || await IsScreenOn(tryUnlockScreen);
        }
    }
}

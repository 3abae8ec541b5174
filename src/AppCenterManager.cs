// The analytics, crash and push services behind these calls are not rebuilt: errors and events go to the trace output, starting them and push registration do nothing.
using System.Diagnostics;

namespace Music
{
    public static class AppCenterManager
    {
        private const string InstallIdFileName = "InstallId";
        private static readonly object InstallIdLock = new object();
        private static Guid? installId;

        public static void Start()
        {
        }

        /// <summary>
        /// An id made on first use and kept in the app's storage, so it stays the same for this install.
        /// </summary>
        public static Task<Guid?> GetInstallId()
        {
            lock (InstallIdLock)
            {
                if (installId == null)
                {
                    var bytes = StorageFileManager.ReadAllBytes_NoThrow(InstallIdFileName);
                    installId = bytes.Length == 16 ? new Guid(bytes) : Guid.NewGuid();
                    if (bytes.Length != 16)
                    {
                        StorageFileManager.WriteAllBytes_NoThrow(InstallIdFileName, installId.Value.ToByteArray());
                    }
                }

                return Task.FromResult(installId);
            }
        }

        public static void LogError(Exception e, (string Name, byte[]? Value)? binary, Dictionary<string, string> properties)
        {
            var attachment = binary.HasValue ? $" [{binary.Value.Name}: {binary.Value.Value?.Length ?? 0} bytes]" : string.Empty;
            Trace.WriteLine($"Error: {e.GetType().Name}: {e.Message}{attachment} {Format(properties)}");
        }

        public static void LogEvent(string title, Dictionary<string, string> properties)
        {
            Trace.WriteLine($"Event: {title} {Format(properties)}");
        }

        public static void RegisterPushNotificationIfNeeded()
        {
        }

        public static string Sentry_DiagnosticInfo() => $"InstallId: {GetInstallId().Result}";

        public static void Sentry_CaptureVerificationEvent(string source)
        {
            LogEvent("VerificationEvent", new Dictionary<string, string> { ["Source"] = source });
        }

        private static string Format(Dictionary<string, string> properties) => string.Join(", ", properties.Select(k => $"{k.Key}: {k.Value}"));
    }
}

/*
 * Android Binder exposing the MediaServiceBase it was constructed with, read-only, via Service.
 */
using Android.OS;

namespace Plugin.MediaManager
{
    public class MediaServiceBinder : Binder
    {
        public MediaServiceBinder(MediaServiceBase service)
        {
            Service = service;
        }

        public MediaServiceBase Service { get; }
    }
}

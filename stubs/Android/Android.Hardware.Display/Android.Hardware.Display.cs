// Stand-in for Android.Hardware.Display: the device has one display, on while its screen is on.
using System.Runtime.CompilerServices;
using Android.Content;

namespace Android.Hardware.Display
{
	public sealed class DisplayManager : Java.Lang.Object
	{
		[ModuleInitializer]
		internal static void Register() => Context.SystemServices[Context.DisplayService] = c => new DisplayManager();

		public Android.Views.Display[] GetDisplays() => [Android.Views.Display.Default];
	}
}

// Stand-in for the phone, the start: boots the app's Application class, which opens the MainLauncher activity, prints
// the screen as text and runs the commands read from standard input (see Music.Device.DeviceConsole).
using System.Reflection;
using Music.Device;

var application = DeviceConsole.FindApplication(Assembly.Load("Music"));
if (application == null)
{
	Console.WriteLine("The app's UI is not in the build (no Application class in Music.dll): nothing to start.");
	return;
}

DeviceConsole.Boot(application).Run(Console.In, Console.Out);

// The start: does the phone's part. It will boot the app's Application class, open the
// MainLauncher activity, print the screen as text and take commands from standard input.
// Until the app's UI builds (issues 4 and 5) it only reports that.
Console.WriteLine("Music device: the app's UI does not build yet; nothing to start.");

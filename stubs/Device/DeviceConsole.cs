// Stand-in for the phone's screen and finger: prints the app's current screen as text and carries out the commands typed at it.
using System.Reflection;
using System.Text;
using Android.App;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.CoordinatorLayout.Widget;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.BottomSheet;
using Google.Android.Material.Snackbar;
using Google.Android.Material.Tabs;
using Google.Android.Material.TextField;
using ActionMode = AndroidX.AppCompat.View.ActionMode;
using Phone = Android.StandIn.Device;
using Resources = Android.Content.Res.Resources;

namespace Music.Device
{
	/// <summary>
	/// The screen as text and the commands of the start: tap, long, drag, type, submit, back, up, menu, notify, broadcast, wait, screen.
	/// Parts that come and go (messages, notifications, external intents, errors) are printed once, when new.
	/// </summary>
	public class DeviceConsole
	{
		const int QuietMillis = 100;
		static readonly Dictionary<int, string> frameworkIds = typeof(Android.Resource.Id).GetFields().ToDictionary(f => (int)f.GetValue(null)!, f => f.Name.ToLowerInvariant());
		int messagesSeen;
		int errorsSeen;
		int intentsSeen;
		string notificationsSeen = string.Empty;
		bool menuOpen;

		/// <summary>A part of the screen, bottom to top: the activity, expanded toolbar views, floating windows (shown with the app closed too), overlays, the opened menu.</summary>
		sealed record Layer(string Heading, View? View, IReadOnlyList<IMenuItem> Items, bool Modal);

		/// <summary>The class of the assembly deriving Application that carries [Application], or null if it has none.</summary>
		public static Type? FindApplication(Assembly assembly) =>
			assembly.GetTypes().FirstOrDefault(t => typeof(Application).IsAssignableFrom(t) && t.IsDefined(typeof(ApplicationAttribute), false));

		/// <summary>Creates the application, runs its OnCreate and opens the MainLauncher activity.</summary>
		public static DeviceConsole Boot(Type applicationType)
		{
			Phone.Boot(applicationType);
			Phone.Idle(10000, QuietMillis);
			return new DeviceConsole();
		}

		/// <summary>Prints the screen, then runs each line read as a command and prints the screen after it, until "quit" or the end of the input; piped commands are echoed.</summary>
		public void Run(TextReader input, TextWriter output)
		{
			output.Write(this.Screen());
			for (string? line; (line = input.ReadLine()) != null && line.Trim() != "quit";)
			{
				output.Write((Console.IsInputRedirected ? $"> {line}\n" : string.Empty) + this.Execute(line));
			}
		}

		/// <summary>Runs one command, waits until the device is idle and returns what the command says followed by the screen.</summary>
		public string Execute(string line)
		{
			var (verb, rest) = Split(line.Trim());
			var menu = this.menuOpen;
			this.menuOpen = false;
			var note = verb switch
			{
				"" or "screen" => null,
				"tap" => Touch(rest, false, menu),
				"long" => Touch(rest, true, menu),
				"drag" => Drag(rest),
				"type" => TypeText(rest),
				"submit" => Submit(rest),
				"back" => menu ? null : Done(Phone.Back),
				"up" => Done(Phone.Up),
				"menu" => this.OpenMenu(),
				"notify" => Notify(rest),
				"broadcast" => rest.Length == 0 ? "broadcast <action>" : Done(() => Phone.SendBroadcast(new Android.Content.Intent(rest))),
				"wait" => Done(() => Thread.Sleep(int.TryParse(rest, out var ms) ? ms : 1000)),
				_ => $"unknown command '{verb}': tap, long, drag, type, submit, back, up, menu, notify, broadcast, wait, screen, quit",
			};
			Phone.Idle(10000, QuietMillis);
			return (note == null ? string.Empty : note + "\n") + this.Screen();
		}

		/// <summary>The current screen: the activity's views as an indented tree, then what is on top of it and what is new.</summary>
		public string Screen() => Phone.Invoke(() =>
		{
			var s = new StringBuilder();
			var layers = Layers(this.menuOpen);
			foreach (var layer in layers)
			{
				s.AppendLine(layer.Heading);
				if (layer.View == null)
				{
					foreach (var item in layer.Items)
					{
						s.AppendLine("  " + Describe(item));
					}
				}
				else
				{
					if (layer.Items.Count > 0)
					{
						s.AppendLine("actions: " + string.Join(" | ", layer.Items.Select(Describe)));
					}

					Tree(s, layer.View, layer == layers[0] ? 0 : 1, null);
				}
			}

			var snackbars = Phone.Overlays.OfType<Snackbar>().Select(b => b.ToString()).ToList();
			var messages = Phone.Messages;
			foreach (var message in messages.Skip(this.messagesSeen).Where(m => !snackbars.Contains(m)))
			{
				s.AppendLine($"message {Quote(message)}");
			}

			this.messagesSeen = messages.Count;
			var notifications = NotificationLines();
			if (notifications != this.notificationsSeen)
			{
				s.Append(notifications.Length == 0 ? "notifications: none\n" : notifications);
				this.notificationsSeen = notifications;
			}

			var intents = Phone.ExternalIntents;
			foreach (var intent in intents.Skip(this.intentsSeen))
			{
				var sent = intent.Extras?.Get(Android.Content.Intent.ExtraIntent) as Android.Content.Intent ?? intent;
				s.AppendLine($"external intent: {intent.Action} {intent.Data} {Quote(sent.GetStringExtra(Android.Content.Intent.ExtraText))}".TrimEnd());
			}

			this.intentsSeen = intents.Count;
			var errors = Phone.Errors;
			foreach (var error in errors.Skip(this.errorsSeen))
			{
				s.AppendLine($"error: {error.GetType().Name}: {error.Message}");
			}

			this.errorsSeen = errors.Count;
			return s.ToString();
		});

		static List<Layer> Layers(bool menuOpen)
		{
			var layers = new List<Layer>();
			var activity = Phone.CurrentActivity;
			if (activity == null)
			{
				layers.Add(new Layer("== no activity: the app is closed ==", null, Array.Empty<IMenuItem>(), false));
				layers.AddRange(Android.StandIn.WindowManager.Views.Select(w => new Layer("floating window:", w, Array.Empty<IMenuItem>(), false)));
				return layers;
			}

			var menu = activity.OptionsMenu;
			var visible = menu?.Items.Where(i => i.IsVisible).ToList() ?? new List<IMenuItem>();
			layers.Add(new Layer($"== {Heading(activity.GetType().Name, activity.Title)} ==", activity.Window.DecorView, visible.Where(i => ((MenuItemImpl)i).ShowAsAction).ToList(), false));
			foreach (var item in visible.Where(i => i.IsActionViewExpanded))
			{
				layers.Add(new Layer($"expanded {Describe(item)}:", item.ActionView, Array.Empty<IMenuItem>(), false));
			}

			foreach (var window in Android.StandIn.WindowManager.Views)
			{
				layers.Add(new Layer("floating window:", window, Array.Empty<IMenuItem>(), false));
			}

			foreach (var overlay in Phone.Overlays)
			{
				var layer = overlay switch
				{
					Dialog dialog => new Layer(Heading("dialog", Texts(dialog.Window!.DecorView).Contains(dialog.Title) ? null : dialog.Title) + ":", dialog.Window.DecorView, Array.Empty<IMenuItem>(), true),
					PopupMenu popup => new Layer("popup menu:", null, Visible(popup.Menu), true),
					MenuBuilder context => new Layer("context menu:", null, Visible(context), true),
					ActionMode mode => new Layer(Heading("action mode", mode.Title) + ":", null, Visible(mode.Menu), false),
					Snackbar bar => new Layer("snackbar:", bar.View, Array.Empty<IMenuItem>(), false),
					_ => null,
				};
				if (layer != null)
				{
					layers.Add(layer);
				}
			}

			if (menuOpen && menu != null)
			{
				layers.Add(new Layer("menu:", null, visible, true));
			}

			return layers;
		}

		static IReadOnlyList<IMenuItem> Visible(IMenu menu) => ((MenuBuilder)menu).Items.Where(i => i.IsVisible).ToList();

		#region printing
		static void Tree(StringBuilder s, View view, int depth, string? row)
		{
			if (!Shown(view))
			{
				return;
			}

			var id = IdName(view.Id);
			var text = Text(view);
			var group = view as ViewGroup;
			var printed = row != null || id != null || !string.IsNullOrEmpty(text) || view.Clickable || view.LongClickable || view is RecyclerView or TabLayout or AndroidYouTubePlayer.YouTubePlayerView;
			if (printed)
			{
				var line = new StringBuilder(new string(' ', depth * 2)).Append(row);
				line.Append(id == null ? string.Empty : $"#{id} ").Append(view.GetType().Name);
				if (view is TabLayout tabs)
				{
					line.Append(": ").Append(string.Join(" | ", Children(tabs).Where(Shown).Select((t, i) => Quote(Text(t)) + (i == tabs.SelectedTabPosition ? " [selected]" : string.Empty))));
					group = null;
				}
				else if (!string.IsNullOrEmpty(text))
				{
					line.Append(' ').Append(Quote(text));
				}

				line.Append(view is CompoundButton { Checked: true } ? " [checked]" : string.Empty)
					.Append(view is RatingBar rating ? $" [rating {rating.Rating}]" : string.Empty)
					.Append(view.Enabled ? string.Empty : " [disabled]");
				s.AppendLine(line.ToString());
				depth++;
			}

			if (group != null)
			{
				var index = 0;
				foreach (var child in Children(group))
				{
					Tree(s, child, depth, view is RecyclerView ? $"[{++index}] " : null);
				}
			}
		}

		static IEnumerable<View> Children(ViewGroup group) => Enumerable.Range(0, group.ChildCount).Select(i => group.GetChildAt(i)!);

		/// <summary>Visible, and not a bottom sheet hidden below the screen.</summary>
		static bool Shown(View view) =>
			view.Visibility == ViewStates.Visible && view.LayoutParameters is not CoordinatorLayout.LayoutParams { Behavior: BottomSheetBehavior { State: BottomSheetBehavior.StateHidden } };

		static IEnumerable<View> Descendants(View view) =>
			!Shown(view) ? Enumerable.Empty<View>() : new[] { view }.Concat(view is ViewGroup group ? Children(group).SelectMany(Descendants) : Enumerable.Empty<View>());

		static IEnumerable<string?> Texts(View view) => Descendants(view).Select(Text);

		static string? Text(View view) => view switch
		{
			TextView text => text.Text,
			Toolbar toolbar => toolbar.Title,
			_ => null,
		};

		/// <summary>The entry name of an id: the app's resources, else android.R.id.</summary>
		static string? IdName(int id)
		{
			if (id is View.NoId or 0)
			{
				return null;
			}

			try
			{
				return Resources.System.GetResourceEntryName(id);
			}
			catch (Resources.NotFoundException)
			{
				return frameworkIds.GetValueOrDefault(id);
			}
		}

		static string Describe(IMenuItem item) => ((IdName(item.ItemId) is { } id ? $"#{id} " : string.Empty) + Quote(item.ToString())).Trim();

		static string Heading(string kind, string? title) => (kind + " " + Quote(title)).TrimEnd();

		static string Quote(string? text) => string.IsNullOrEmpty(text) ? string.Empty : '"' + text.Replace("\n", "\\n") + '"';

		static string NotificationLines() => string.Concat(Phone.Notifications.Select((n, i) =>
		{
			var extras = n.Notification.Extras;
			var actions = n.Notification.Actions.Length == 0 ? string.Empty : " actions: " + string.Join(" | ", n.Notification.Actions.Select(a => a.Title));
			return $"notification [{i + 1}] {Quote(extras.GetString(Notification.ExtraTitle))} {Quote(extras.GetString(Notification.ExtraText))}{actions}\n";
		}));
		#endregion

		#region commands
		static (string Head, string Tail) Split(string text) => text.IndexOf(' ') is var space and > 0 ? (text[..space], text[(space + 1)..].Trim()) : (text, string.Empty);

		static string? Done(Action action)
		{
			action();
			return null;
		}

		/// <summary>
		/// The views and menu items named by an id name or a text (exact, else contained; case ignored), topmost layer first;
		/// a modal layer (dialog, popup, opened menu) hides those below it.
		/// </summary>
		static (List<object> Matches, string? Modal) Find(string name, bool menu)
		{
			string? modal = null;
			var layers = Phone.Invoke(() => Layers(menu));
			var candidates = new List<(object Target, string? Id, string? Text)>();
			foreach (var layer in Enumerable.Reverse(layers))
			{
				candidates.AddRange(layer.Items.Select(i => ((object)i, IdName(i.ItemId), i.ToString())));
				if (layer.View != null)
				{
					candidates.AddRange(Phone.Invoke(() => Descendants(layer.View).Select(v => ((object)v, IdName(v.Id), Text(v))).ToList()));
				}

				if (layer.Modal)
				{
					modal = layer.Heading.TrimEnd(':');
					break;
				}
			}

			var matches = candidates.Where(c => string.Equals(c.Id, name, StringComparison.OrdinalIgnoreCase) || string.Equals(c.Text, name, StringComparison.OrdinalIgnoreCase)).ToList();
			if (matches.Count == 0)
			{
				matches = candidates.Where(c => c.Text?.Contains(name, StringComparison.OrdinalIgnoreCase) == true).ToList();
			}

			return (matches.Select(m => m.Target).ToList(), modal);
		}

		/// <summary>
		/// "name [n]": the n-th match (from 1), or row n of a list (tab n of tabs, star n of a rating bar) when the name finds one. A trailing number
		/// is an index only when the name before it finds something.
		/// </summary>
		static (object? Target, string? Error) Pick(string argument, bool menu)
		{
			var (name, index) = (argument, 0);
			if (argument.LastIndexOf(' ') is var space and > 0 && int.TryParse(argument[(space + 1)..], out var n) && Find(argument[..space], menu).Matches.Count > 0)
			{
				(name, index) = (argument[..space].Trim(), n);
			}

			var (matches, modal) = Find(name, menu);
			if (matches.Count == 0)
			{
				return (null, modal == null ? $"nothing on the screen is named '{name}'" : $"nothing named '{name}' on the {modal} on top (back closes it)");
			}

			if (index > 0 && matches[0] is RecyclerView or TabLayout)
			{
				var group = (ViewGroup)matches[0];
				var shown = Phone.Invoke(() => Children(group).Where(Shown).ToList());
				return index <= shown.Count ? (shown[index - 1], null) : (null, $"'{name}' has {shown.Count} rows");
			}

			if (index > 0 && matches[0] is RatingBar stars)
			{
				return index <= stars.NumStars ? ((stars, index), null) : (null, $"'{name}' has {stars.NumStars} stars");
			}

			return index <= matches.Count ? (matches[Math.Max(index, 1) - 1], null) : (null, $"'{name}' matches {matches.Count} times");
		}

		static string? Touch(string argument, bool hold, bool menu)
		{
			var (target, error) = Pick(argument, menu);
			if (target is IMenuItem item)
			{
				if (hold)
				{
					return "a menu item takes taps only";
				}

				Phone.SelectMenuItem(item);
			}
			else if (target is View view)
			{
				Press(view, hold);
			}
			else if (target is (RatingBar stars, int star))
			{
				Press(stars, hold, star);
			}

			return error;
		}

		/// <summary>
		/// A finger on the view: Down then Up (held past the long-press timeout for a long press) at a point of the view where no
		/// clickable view inside it lies (on a rating bar's star n, its middle); when the view does not take the Down, its parents get it in turn, as on a phone.
		/// </summary>
		static void Press(View view, bool hold, int star = 0)
		{
			var time = Environment.TickCount64;
			var (target, x, y) = Phone.Invoke(() =>
			{
				var (px, py) = star > 0 ? ((star - 0.5f) * view.Width / ((RatingBar)view).NumStars, view.Height / 2f) : Aim(view);
				for (var v = view; ;)
				{
					if (v.DispatchTouchEvent(MotionEvent.Obtain(time, time, MotionEventActions.Down, px, py, 0)) || v.Parent is not View parent)
					{
						return (v, px, py);
					}

					(px, py, v) = (px + v.GetX(), py + v.GetY(), parent);
				}
			});
			if (hold)
			{
				Thread.Sleep(700);
			}

			Phone.Idle(10000, QuietMillis);
			Phone.Do(() => target.DispatchTouchEvent(MotionEvent.Obtain(time, Environment.TickCount64, MotionEventActions.Up, x, y, 0)));
		}

		/// <summary>
		/// "drag name [n] to name [m]": a finger down on the first view, moved in steps onto the middle of the second, then lifted
		/// (e.g. a row's drag handle onto another row); the nearest view holding both gets the events, and may intercept them.
		/// </summary>
		static string? Drag(string argument)
		{
			var to = argument.IndexOf(" to ", StringComparison.Ordinal);
			var (from, fromError) = to > 0 ? Pick(argument[..to], false) : (null, "drag <name> [n] to <name> [m]");
			var (onto, ontoError) = to > 0 ? Pick(argument[(to + 4)..], false) : (null, null);
			if (from is not View start || onto is not View end)
			{
				return fromError ?? ontoError ?? "only views can be dragged";
			}

			var time = Environment.TickCount64;
			var (group, x, y, x2, y2) = Phone.Invoke(() =>
			{
				var group = start.Parent as View;
				while (group != null && Within(end, group) == null)
				{
					group = group.Parent as View;
				}

				var (ax, ay) = Aim(start);
				var (sx, sy) = Within(start, group)!.Value;
				var (ex, ey) = Within(end, group)!.Value;
				return (group!, sx + ax, sy + ay, ex + end.Width / 2f, ey + end.Height / 2f);
			});
			Phone.Do(() => group.DispatchTouchEvent(MotionEvent.Obtain(time, time, MotionEventActions.Down, x, y, 0)));
			for (var step = 1; step <= 10; step++)
			{
				Phone.Do(() => group.DispatchTouchEvent(MotionEvent.Obtain(time, Environment.TickCount64, MotionEventActions.Move, x + (x2 - x) * step / 10, y + (y2 - y) * step / 10, 0)));
			}

			Phone.Do(() => group.DispatchTouchEvent(MotionEvent.Obtain(time, Environment.TickCount64, MotionEventActions.Up, x2, y2, 0)));
			return null;
		}

		/// <summary>The view's position in the group, or null when the group does not hold it.</summary>
		static (float X, float Y)? Within(View view, View? group) =>
			view == group ? (0, 0) : view.Parent is View parent && Within(parent, group) is var (x, y) ? (x + view.GetX(), y + view.GetY()) : null;

		static (float X, float Y) Aim(View view)
		{
			var points = from fy in new[] { 0.5f, 0.1f, 0.9f } from fx in new[] { 0.5f, 0.1f, 0.3f, 0.7f, 0.9f } select (X: fx * view.Width, Y: fy * view.Height);
			return points.FirstOrDefault(p => !Covered(view, p.X, p.Y), (X: view.Width / 2f, Y: view.Height / 2f));
		}

		static bool Covered(View view, float x, float y) => view is ViewGroup group && Children(group).Any(c => Shown(c)
			&& c.GetX() <= x && x < c.GetX() + c.Width && c.GetY() <= y && y < c.GetY() + c.Height
			&& (c.Clickable || c.LongClickable || Covered(c, x - c.GetX(), y - c.GetY())));

		/// <summary>"type name text": the text into an EditText (a text input layout's own), or as the query of a SearchView (a toolbar one is expanded first).</summary>
		static string? TypeText(string argument)
		{
			var (name, text) = Split(argument);
			var (target, error) = Pick(name, false);
			if (target is Google.Android.Material.TextField.TextInputLayout box)
			{
				target = box.EditText;
			}

			if (target is IMenuItem { ActionView: SearchView } item)
			{
				return Query(item, text, false);
			}

			switch (target)
			{
				case SearchView search:
					Phone.Do(() => search.SetQuery(text, false));
					break;
				case EditText edit:
					Phone.Do(() =>
					{
						edit.RequestFocus();
						edit.Text = text;
					});
					break;
				case not null:
					return $"'{name}' is no text field";
			}

			return error;
		}

		/// <summary>"submit text": the query into the toolbar's SearchView (else the screen's), submitted as the keyboard's search key does.</summary>
		static string? Submit(string text)
		{
			var item = Phone.Invoke(() => Phone.OptionsMenu?.Items.FirstOrDefault(i => i.IsVisible && i.ActionView is SearchView));
			if (item != null)
			{
				return Query(item, text, true);
			}

			var search = Phone.Invoke(() => Layers(false).Where(l => l.View != null).SelectMany(l => Descendants(l.View!)).OfType<SearchView>().LastOrDefault());
			if (search == null)
			{
				return "no search field on the screen";
			}

			Phone.Do(() => search.SetQuery(text, true));
			return null;
		}

		static string? Query(IMenuItem item, string text, bool submit)
		{
			if (!item.IsActionViewExpanded)
			{
				Phone.SelectMenuItem(item);
			}

			Phone.Do(() => ((SearchView)item.ActionView!).SetQuery(text, submit));
			return null;
		}

		/// <summary>"menu": the options menu opens, prepared again as a phone does; the next command closes it (back only closes it).</summary>
		string? OpenMenu()
		{
			var activity = Phone.CurrentActivity;
			var menu = Phone.OptionsMenu;
			if (activity == null || menu == null)
			{
				return "no options menu";
			}

			Phone.Do(() => activity.OnPrepareOptionsMenu(menu));
			this.menuOpen = true;
			return null;
		}

		/// <summary>"notify": lists the notifications; "notify tap text": taps the action of that title, else the notification of that title.</summary>
		static string? Notify(string argument)
		{
			var (verb, name) = Split(argument);
			var notifications = Phone.Notifications;
			if (verb != "tap")
			{
				return notifications.Count == 0 ? "notifications: none" : NotificationLines().TrimEnd();
			}

			var intent = notifications.SelectMany(n => n.Notification.Actions).FirstOrDefault(a => string.Equals(a.Title, name, StringComparison.OrdinalIgnoreCase))?.ActionIntent
				?? notifications.FirstOrDefault(n => name.Length == 0 || string.Equals(n.Notification.Extras.GetString(Notification.ExtraTitle), name, StringComparison.OrdinalIgnoreCase)).Notification?.ContentIntent;
			if (intent == null)
			{
				return $"no notification action '{name}'";
			}

			Phone.Do(intent.Send);
			return null;
		}
		#endregion
	}
}

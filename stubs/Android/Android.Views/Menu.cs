// Stand-in for the menus of Android.Views: IMenu/IMenuItem and MenuInflater reading src/Resources/menu XML.
using System.Xml.Linq;
using Android.Content;

namespace Android.Views
{
	public interface IMenu : Java.Lang.IJavaObject
	{
		int Size();
		IMenuItem? FindItem(int id);
		IMenuItem Add(string title);
		void Clear();
	}

	public interface IContextMenu : IMenu
	{
	}

	public interface IContextMenuContextMenuInfo : Java.Lang.IJavaObject
	{
	}

	public interface IMenuItem : Java.Lang.IJavaObject
	{
		int ItemId { get; }
		bool IsVisible { get; }
		bool IsActionViewExpanded { get; }
		View? ActionView { get; }
		IMenuItem SetVisible(bool visible);
		IMenuItem SetOnMenuItemClickListener(IMenuItemOnMenuItemClickListener? listener);
		IMenuItem SetOnActionExpandListener(IMenuItemOnActionExpandListener? listener);
		bool ExpandActionView();
		bool CollapseActionView();
	}

	public interface IMenuItemOnMenuItemClickListener : Java.Lang.IJavaObject
	{
		bool OnMenuItemClick(IMenuItem item);
	}

	public interface IMenuItemOnActionExpandListener : Java.Lang.IJavaObject
	{
		bool OnMenuItemActionExpand(IMenuItem item);
		bool OnMenuItemActionCollapse(IMenuItem item);
	}

	/// <summary>A menu of the stand-in: the options menu, a popup, an action mode's or a context menu.</summary>
	public sealed class MenuBuilder : Java.Lang.Object, IContextMenu, Android.StandIn.IDismissible
	{
		readonly List<MenuItemImpl> items = new();

		internal MenuBuilder(Context context) => this.Context = context;

		internal Context Context { get; }
		/// <summary>Runs when an item is selected and its own click listener did not handle it.</summary>
		internal Func<IMenuItem, bool>? Fallback { get; set; }
		/// <summary>Runs after an item was selected (a popup closes).</summary>
		internal Action? Selected { get; set; }
		public IReadOnlyList<IMenuItem> Items => this.items;
		public int Size() => this.items.Count;
		public IMenuItem? FindItem(int id) => this.items.FirstOrDefault(i => i.ItemId == id);
		public IMenuItem Add(string title) => this.Add(new MenuItemImpl(this, 0) { Title = title });
		public void Clear() => this.items.Clear();

		/// <summary>A long press on a view: its and its parents' context-menu listeners fill the menu, which shows if it has items.</summary>
		[System.Runtime.CompilerServices.ModuleInitializer]
		internal static void Register() => View.ContextMenuShower = view =>
		{
			var menu = new MenuBuilder(view.Context!);
			view.CreateContextMenu(menu);
			if (menu.Size() == 0)
			{
				return false;
			}
			menu.Selected = () => Android.StandIn.Device.RemoveOverlay(menu);
			Android.StandIn.Device.AddOverlay(menu);
			return true;
		};

		Android.App.Activity? Android.StandIn.IDismissible.Owner => this.Context as Android.App.Activity;
		void Android.StandIn.IDismissible.DismissByBack() => Android.StandIn.Device.RemoveOverlay(this);

		internal MenuItemImpl Add(MenuItemImpl item)
		{
			this.items.Add(item);
			return item;
		}

		/// <summary>Selects the item as a tap does: its listener, else the owner's handler; a collapsible action view expands.</summary>
		public bool PerformIdentifierAction(IMenuItem item)
		{
			var menuItem = (MenuItemImpl)item;
			var handled = menuItem.ClickListener?.OnMenuItemClick(item) == true
				|| this.Fallback?.Invoke(item) == true;
			if (menuItem.CollapsibleActionView)
			{
				handled |= menuItem.ExpandActionView();
			}
			this.Selected?.Invoke();
			return handled;
		}
	}

	public sealed class MenuItemImpl : Java.Lang.Object, IMenuItem
	{
		IMenuItemOnActionExpandListener? expandListener;

		internal MenuItemImpl(MenuBuilder menu, int id)
		{
			this.Menu = menu;
			this.ItemId = id;
		}

		internal MenuBuilder Menu { get; }
		public int ItemId { get; }
		public string? Title { get; internal set; }
		public bool IsVisible { get; private set; } = true;
		/// <summary>Shown in the toolbar (showAsAction always/ifRoom) rather than in the overflow.</summary>
		public bool ShowAsAction { get; internal set; }
		internal bool CollapsibleActionView { get; set; }
		public bool IsActionViewExpanded { get; private set; }
		public View? ActionView { get; internal set; }
		internal IMenuItemOnMenuItemClickListener? ClickListener { get; private set; }

		public IMenuItem SetVisible(bool visible)
		{
			this.IsVisible = visible;
			return this;
		}
		public IMenuItem SetOnMenuItemClickListener(IMenuItemOnMenuItemClickListener? listener)
		{
			this.ClickListener = listener;
			return this;
		}
		public IMenuItem SetOnActionExpandListener(IMenuItemOnActionExpandListener? listener)
		{
			this.expandListener = listener;
			return this;
		}

		public bool ExpandActionView()
		{
			if (this.ActionView == null || this.IsActionViewExpanded || this.expandListener?.OnMenuItemActionExpand(this) == false)
			{
				return false;
			}
			// Only a SearchView is told of the expansion here; Android calls OnActionViewExpanded
			// on any action view that implements the collapsible action view interface.
			this.IsActionViewExpanded = true;
			(this.ActionView as AndroidX.AppCompat.Widget.SearchView)?.OnActionViewExpanded();
			return true;
		}

		public bool CollapseActionView()
		{
			if (!this.IsActionViewExpanded || this.expandListener?.OnMenuItemActionCollapse(this) == false)
			{
				return false;
			}
			// Android also tells a collapsible action view of the collapse (OnActionViewCollapsed
			// for a SearchView); this stub only clears the flag.
			this.IsActionViewExpanded = false;
			return true;
		}

		public override string ToString() => this.Title ?? string.Empty;
	}

	public class MenuInflater : Java.Lang.Object
	{
		static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
		static readonly XNamespace AppNs = "http://schemas.android.com/apk/res-auto";
		readonly Context context;

		public MenuInflater(Context context) => this.context = context;

		/// <summary>Adds the items of res/menu/&lt;name&gt;.xml (the name found from the id) to the menu.</summary>
		public void Inflate(int menuRes, IMenu menu)
		{
			// Items inside a nested <menu> are added to this menu itself, where Android would put
			// them in a SubMenu of their parent item.
			foreach (var element in XDocument.Load(Android.Content.Res.Resources.XmlFile(menuRes)).Root!.Descendants("item"))
			{
				var item = new MenuItemImpl((MenuBuilder)menu, ResourceFiles.Identifier(this.context, element.Attribute(AndroidNs + "id")?.Value, "id"))
				{
					Title = ResourceFiles.Text(this.context, element.Attribute(AndroidNs + "title")?.Value),
				};
				// Only id, title, visible, showAsAction and actionViewClass are read; Android also
				// applies attributes such as enabled, icon and orderInCategory.
				item.SetVisible(element.Attribute(AndroidNs + "visible")?.Value != "false");
				var show = (element.Attribute(AppNs + "showAsAction") ?? element.Attribute(AndroidNs + "showAsAction"))?.Value ?? "never";
				// ifRoom counts as always here, with no check of the toolbar's room as Android
				// makes; other flags such as withText have no effect.
				item.ShowAsAction = show.Contains("always") || show.Contains("ifRoom");
				item.CollapsibleActionView = show.Contains("collapseActionView");
				if ((element.Attribute(AppNs + "actionViewClass") ?? element.Attribute(AndroidNs + "actionViewClass"))?.Value is { } viewClass)
				{
					item.ActionView = LayoutInflater.From(this.context).CreateView(viewClass, null, null);
				}
				((MenuBuilder)menu).Add(item);
			}
		}
	}
}

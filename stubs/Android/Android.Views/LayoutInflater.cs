// Stand-in for Android.Views.LayoutInflater: builds view trees from the app's layout XML (src/Resources/layout, copied next to the app).
using System.Collections.Concurrent;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Util;

namespace Android.Views
{
	public class LayoutInflater : Java.Lang.Object
	{
		static readonly ConcurrentDictionary<string, XDocument> documents = new();
		static readonly ConcurrentDictionary<string, Type> types = new();
		static readonly string[] frameworkPrefixes = { "android.widget.", "android.views.", "android.webkit." };

		protected LayoutInflater(Context context) => this.Context = context;

		public Context Context { get; }

		public static LayoutInflater From(Context context) => new(context);

		public View? Inflate(int resource, ViewGroup? root) => this.Inflate(resource, root, root != null);

		/// <summary>A merge root adds its children to root; otherwise the new view is added to root when attachToRoot and root is returned.</summary>
		public View? Inflate(int resource, ViewGroup? root, bool attachToRoot)
		{
			var element = this.Load(resource);
			if (element.Name.LocalName == "merge")
			{
				this.InflateChildren(element, root ?? throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true"));
				return root;
			}

			var view = this.Create(element);
			var @params = root?.GenerateLayoutParams(new XmlAttributeSet(element));
			if (root != null && attachToRoot)
			{
				root.AddView(view, @params);
				return root;
			}

			if (@params != null)
			{
				view.LayoutParameters = @params;
			}

			return view;
		}

		/// <summary>The view named by a layout element: a framework view by its plain name, a library or app view by its Java name.</summary>
		public View CreateView(string name, string? prefix, IAttributeSet? attrs)
		{
			var type = FindType((prefix ?? string.Empty) + name) ?? throw new InflateException($"Binary XML: Error inflating class {name}");
			return (View)Create(type, this.Context, attrs);
		}

		XElement Load(int resource)
		{
			var file = ResourceFiles.Find(this.Context, resource) ?? throw new InflateException($"Resource ID #0x{resource:x} is not a layout");
			return documents.GetOrAdd(file, XDocument.Load).Root!;
		}

		View Create(XElement element)
		{
			var name = element.Name.LocalName == "view" ? (string)element.Attribute("class")! : element.Name.LocalName;
			var view = this.CreateView(name, null, new XmlAttributeSet(element));
			if (view is ViewGroup group)
			{
				this.InflateChildren(element, group);
			}

			view.FinishInflate();
			return view;
		}

		void InflateChildren(XElement element, ViewGroup parent)
		{
			foreach (var child in element.Elements())
			{
				switch (child.Name.LocalName)
				{
					case "requestFocus":
						parent.RequestFocus();
						break;
					case "include":
						var included = this.Load(ResourceFiles.Identifier(this.Context, (string?)child.Attribute("layout"), "layout"));
						if (included.Name.LocalName == "merge")
						{
							this.InflateChildren(included, parent);
							break;
						}

						var view = this.Create(included);
						var attrs = new XmlAttributeSet(child);
						if (ResourceFiles.Identifier(this.Context, attrs.GetAttributeValue(null, "id"), "id") is var id and not 0)
						{
							view.Id = id;
						}

						parent.AddView(view, parent.GenerateLayoutParams(attrs.GetAttributeValue(null, "layout_width") != null ? attrs : new XmlAttributeSet(included)));
						break;
					default:
						parent.AddView(this.Create(child), parent.GenerateLayoutParams(new XmlAttributeSet(child)));
						break;
				}
			}
		}

		/// <summary>Creates a view or behaviour through its (Context, IAttributeSet) constructor, else its (Context) one.</summary>
		internal static object Create(Type type, Context context, IAttributeSet? attrs) =>
			type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) }) is { } withAttrs
				? withAttrs.Invoke(new object?[] { context, attrs })
				: Activator.CreateInstance(type, context)!;

		/// <summary>
		/// Finds a class by the name a layout gives it: a plain name in the framework packages, else the Java name
		/// (the C# namespace in lower case, without a leading "com." where the binding drops it), a [Register] or
		/// [Activity(Name = ...)] name, or the app's own class name.
		/// </summary>
		internal static Type? FindType(string name)
		{
			var key = name.Replace('$', '.').ToLowerInvariant();
			var candidates = key.Contains('.')
				? new[] { key, key.StartsWith("com.") ? key.Substring(4) : key }
				: frameworkPrefixes.Select(p => p + key).Append(key).ToArray();
			foreach (var pass in new[] { false, true })
			{
				foreach (var candidate in candidates)
				{
					if (types.TryGetValue(candidate, out var type))
					{
						return type;
					}
				}

				if (!pass)
				{
					Scan();
				}
			}

			return null;
		}

		static void Scan()
		{
			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
			{
				Type?[] all;
				try
				{
					all = assembly.GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					all = e.Types;
				}

				foreach (var type in all)
				{
					if (type == null || type.IsAbstract || !typeof(Java.Lang.Object).IsAssignableFrom(type))
					{
						continue;
					}

					types.TryAdd(type.FullName!.Replace('+', '.').ToLowerInvariant(), type);
					if (type.Namespace is { } ns && !ns.StartsWith("Android") && !ns.StartsWith("Google") && !ns.StartsWith("Com") && !ns.StartsWith("Java"))
					{
						types.TryAdd(type.Name.ToLowerInvariant(), type);
					}

					foreach (var attribute in type.GetCustomAttributesData().Where(a => a.AttributeType.Name is "RegisterAttribute" or "ActivityAttribute"))
					{
						var javaName = attribute.NamedArguments.Where(a => a.MemberName == "Name").Select(a => a.TypedValue.Value)
							.Concat(attribute.ConstructorArguments.Take(1).Select(a => a.Value)).OfType<string>().FirstOrDefault();
						if (javaName != null)
						{
							types.TryAdd(javaName.Replace('/', '.').Replace('$', '.').ToLowerInvariant(), type);
						}
					}
				}
			}
		}
	}

	public class InflateException : Java.Lang.RuntimeException
	{
		public InflateException(string? message) : base(message) { }
	}

	/// <summary>The app's resources as layouts name them: references, texts, sizes and files.</summary>
	internal static class ResourceFiles
	{
		/// <summary>The XML file of a layout, drawable, menu... resource, or null if it has none.</summary>
		public static string? Find(Context context, int id)
		{
			try
			{
				return Resources.XmlFile(id) is var file && File.Exists(file) ? file : null;
			}
			catch (Resources.NotFoundException)
			{
				return null;
			}
		}

		/// <summary>The id of a reference such as "@+id/name", "@string/name" or "@android:id/name"; 0 for no reference.</summary>
		public static int Identifier(Context context, string? reference, string defType)
		{
			if (reference == null || !reference.StartsWith('@'))
			{
				return 0;
			}

			var value = reference.TrimStart('@', '+');
			var package = context.PackageName;
			if (value.IndexOf(':') is var colon and > 0)
			{
				package = value.Substring(0, colon);
				value = value.Substring(colon + 1);
			}

			var slash = value.IndexOf('/');
			return context.Resources.GetIdentifier(value.Substring(slash + 1), slash > 0 ? value.Substring(0, slash) : defType, package);
		}

		/// <summary>Text of an attribute: a string resource's value, else the literal.</summary>
		public static string? Text(Context context, string? value) =>
			value != null && value.StartsWith("@string/") ? context.Resources.GetString(Identifier(context, value, "string")) : value;

		/// <summary>A size in pixels: match_parent/wrap_content as their constants, dp/sp by the density, a dimension resource's value.</summary>
		public static int Dimension(Context context, string? value, int fallback)
		{
			switch (value)
			{
				case null:
					return fallback;
				case "match_parent" or "fill_parent":
					return ViewGroup.LayoutParams.MatchParent;
				case "wrap_content":
					return ViewGroup.LayoutParams.WrapContent;
			}

			if (value.StartsWith('@'))
			{
				return context.Resources.GetDimensionPixelSize(Identifier(context, value, "dimen"));
			}

			var number = new string(value.TakeWhile(c => char.IsDigit(c) || c is '.' or '-').ToArray());
			var scale = value.EndsWith("px") ? 1 : context.Resources.DisplayMetrics.Density;
			return float.TryParse(number, System.Globalization.CultureInfo.InvariantCulture, out var size) ? (int)(size * scale) : fallback;
		}
	}
}

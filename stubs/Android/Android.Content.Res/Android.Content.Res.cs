// Stand-in for Android.Content.Res: the app's resources, read from the Resources folder copied next to the app and the constants aapt generated.
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Android.Graphics;
using Android.Util;

namespace Android.Content.Res
{
	public class Resources : Java.Lang.Object
	{
		static readonly object gate = new();
		static Dictionary<int, (string Type, string Name)>? names;
		static Dictionary<(string Type, string Name), int>? ids;
		static Dictionary<(string Type, string Name), string>? values;

		/// <summary>The app's resources (the stand-in has no separate framework table).</summary>
		public static Resources System { get; } = new();

		/// <summary>The Resources folder copied to the output of the app.</summary>
		internal static string Directory => Path.Combine(AppContext.BaseDirectory, "Resources");

		public DisplayMetrics DisplayMetrics { get; } = new();
		public AssetManager Assets { get; } = new();

		public string GetString(int id) => Regex.Replace(this.Value(id, "string"), @"\\(.)", m => m.Groups[1].Value == "n" ? "\n" : m.Groups[1].Value);

		/// <summary>A color written #RGB, #ARGB, #RRGGBB or #AARRGGBB.</summary>
		public Color GetColor(int id)
		{
			var hex = this.Value(id, "color").TrimStart('#');
			hex = hex.Length <= 4 ? string.Concat(hex.Select(c => $"{c}{c}")) : hex;
			return new Color(Convert.ToInt32(hex.Length == 6 ? "FF" + hex : hex, 16));
		}

		public bool GetBoolean(int id) => bool.Parse(this.Value(id, "bool"));

		/// <summary>A dimension in pixels: dp and sp scale by the screen density.</summary>
		public float GetDimension(int id)
		{
			var match = Regex.Match(this.Value(id, "dimen"), @"^(-?[\d.]+)(dp|dip|sp|px)$");
			float value = float.Parse(match.Groups[1].Value, global::System.Globalization.CultureInfo.InvariantCulture);
			return match.Groups[2].Value == "px" ? value : value * this.DisplayMetrics.Density;
		}

		public int GetDimensionPixelSize(int id) => (int)(this.GetDimension(id) + 0.5f);

		/// <summary>The id of a resource named "entry" (of defType), "type/entry" or "@type/entry"; 0 if there is none.</summary>
		public int GetIdentifier(string name, string? defType, string? defPackage)
		{
			var parts = name.TrimStart('@').Split('/');
			return Ids().GetValueOrDefault((parts.Length > 1 ? parts[0].Split(':')[^1] : defType ?? string.Empty, parts[^1]));
		}

		public string GetResourceEntryName(int id) => Entry(id).Name;

		/// <summary>The XML file of a layout or menu resource, e.g. Resources/layout/ActivityList.xml.</summary>
		internal static string XmlFile(int id) => Path.Combine(Directory, Entry(id).Type, Entry(id).Name + ".xml");

		static (string Type, string Name) Entry(int id) => Names().TryGetValue(id, out var entry) ? entry : throw new NotFoundException($"Resource ID #0x{id:x}");

		string Value(int id, string type)
		{
			var entry = Entry(id);
			return entry.Type == type && Values().TryGetValue(entry, out var value) ? value : throw new NotFoundException($"{type} resource ID #0x{id:x}");
		}

		/// <summary>Resource ids by name, from the ResourceConstant class of the loaded app (nested Id, Layout, String, ...).</summary>
		static Dictionary<int, (string Type, string Name)> Names()
		{
			lock (gate)
			{
				if (names == null)
				{
					var constants = AppDomain.CurrentDomain.GetAssemblies()
						.Select(a => a.GetType("_Microsoft.Android.Resource.Designer.ResourceConstant"))
						.FirstOrDefault(t => t != null);
					if (constants == null)
					{
						return new();
					}
					names = constants.GetNestedTypes()
						.SelectMany(kind => kind.GetFields(BindingFlags.Public | BindingFlags.Static)
							.Where(f => f.IsLiteral && f.FieldType == typeof(int))
							.Select(f => (Id: (int)f.GetRawConstantValue()!, Type: TypeName(kind.Name), f.Name)))
						.GroupBy(e => e.Id)
						.ToDictionary(g => g.Key, g => (g.First().Type, g.First().Name));
					ids = names.ToDictionary(e => e.Value, e => e.Key);
				}
				return names;
			}
		}

		static Dictionary<(string Type, string Name), int> Ids() => Names().Count == 0 ? new() : ids!;

		static string TypeName(string kind) => kind switch
		{
			"Animation" => "anim",
			"Attribute" => "attr",
			"Boolean" => "bool",
			"Dimension" => "dimen",
			_ => kind.ToLowerInvariant(),
		};

		/// <summary>The values of Resources/values/*.xml (the default configuration), by type and name.</summary>
		static Dictionary<(string Type, string Name), string> Values()
		{
			lock (gate)
			{
				return values ??= global::System.IO.Directory.GetFiles(Path.Combine(Directory, "values"), "*.xml")
					.SelectMany(file => XDocument.Load(file).Root!.Elements())
					.Where(e => e.Name.LocalName != "public" && e.Attribute("name") != null)
					.ToDictionary(e => ((string?)e.Attribute("type") ?? e.Name.LocalName, (string)e.Attribute("name")!), e => e.Value);
			}
		}

		public class NotFoundException : Java.Lang.RuntimeException
		{
			public NotFoundException(string? message) : base(message) { }
		}
	}

	public class ColorStateList : Java.Lang.Object
	{
		public static ColorStateList ValueOf(Color color) => new() { DefaultColor = color };

		public int DefaultColor { get; private set; }
	}

	public class Configuration : Java.Lang.Object
	{
	}

	/// <summary>The app's assets: files of an Assets folder next to the app.</summary>
	public sealed class AssetManager : Java.Lang.Object
	{
		public AssetFileDescriptor OpenFd(string fileName)
		{
			var path = Path.Combine(AppContext.BaseDirectory, "Assets", fileName);
			return File.Exists(path) ? new AssetFileDescriptor(path) : throw new Java.IO.FileNotFoundException(fileName);
		}
	}

	/// <summary>A whole file opened for reading.</summary>
	public sealed class AssetFileDescriptor : Java.Lang.Object
	{
		internal AssetFileDescriptor(string path)
		{
			this.FileDescriptor = new Java.IO.FileDescriptor(path);
			this.Length = new FileInfo(path).Length;
		}

		public Java.IO.FileDescriptor FileDescriptor { get; }
		public long StartOffset => 0;
		public long Length { get; }
	}
}

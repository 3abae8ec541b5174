// Stand-in for Android.Util: the attribute set of an inflated layout element and the screen metrics.
using System.Xml.Linq;

namespace Android.Util
{
	public interface IAttributeSet : Java.Lang.IJavaObject
	{
		string? GetAttributeValue(string? namespaceUri, string name);
	}

	/// <summary>The attributes of one layout XML element.</summary>
	internal sealed class XmlAttributeSet : Java.Lang.Object, IAttributeSet
	{
		readonly XAttribute[] attributes;

		public XmlAttributeSet(XElement element) => this.attributes = element.Attributes().Where(a => !a.IsNamespaceDeclaration).ToArray();

		/// <summary>A null namespace matches the name in any namespace (android: or app:).</summary>
		public string? GetAttributeValue(string? namespaceUri, string name) =>
			this.attributes.FirstOrDefault(a => a.Name.LocalName == name && (namespaceUri == null || a.Name.NamespaceName == namespaceUri))?.Value;
	}

	public class DisplayMetrics : Java.Lang.Object
	{
		public float Density { get; set; } = 3f;
		public int WidthPixels { get; set; } = 1080;
		public int HeightPixels { get; set; } = 2340;
	}
}

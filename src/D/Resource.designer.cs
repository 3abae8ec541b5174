#pragma warning disable 1591

namespace Music.D {
	
	
	/// <summary>
	/// Represents all unnorganized resources in the app
	/// </summary>
	public class Resource : global::_Microsoft.Android.Resource.Designer.ResourceConstant {
	}
}
#pragma warning restore 1591

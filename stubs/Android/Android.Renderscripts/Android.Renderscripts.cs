// Stand-in for Android.Renderscripts: the blur script; the stand-in draws no pixels, so it leaves bitmaps as they are.
using Android.Content;
using Android.Graphics;

namespace Android.Renderscripts
{
	public sealed class RenderScript : Java.Lang.Object
	{
		RenderScript()
		{
		}

		public static RenderScript Create(Context context) => new();
	}

	public sealed class Element : Java.Lang.Object
	{
		Element()
		{
		}

		public static Element U8_4(RenderScript rs) => new();
	}

	public sealed class Type : Java.Lang.Object
	{
	}

	public sealed class Allocation : Java.Lang.Object
	{
		Allocation()
		{
		}

		public Type Type { get; } = new();

		public static Allocation CreateFromBitmap(RenderScript rs, Bitmap bitmap) => new();
		public static Allocation CreateTyped(RenderScript rs, Type type) => new();

		public void CopyTo(Bitmap bitmap) { }
	}

	public sealed class ScriptIntrinsicBlur : Java.Lang.Object
	{
		ScriptIntrinsicBlur()
		{
		}

		public static ScriptIntrinsicBlur Create(RenderScript rs, Element element) => new();

		public void SetInput(Allocation input) { }
		/// <summary>
		/// SetRadius ignores its value; Android throws for a radius outside 0 &lt; r &lt;= 25.
		/// </summary>
		public void SetRadius(float radius) { }
		public void ForEach(Allocation output) { }
	}
}

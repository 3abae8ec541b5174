// Stand-in for Android.Graphics and Android.Graphics.Drawables: colors, bitmaps, rectangles and drawables as plain data.
using System.Xml.Linq;
using Android.Content;

namespace Android.Graphics
{
	public struct Color
	{
		readonly int argb;

		public Color(int argb) => this.argb = argb;

		public int ToArgb() => this.argb;

		public static Color Transparent => new(0);
		public static Color Black => new(unchecked((int)0xff000000));

		public static implicit operator int(Color color) => color.argb;
		public override string ToString() => $"#{this.argb:x8}";
	}

	public enum Format
	{
		Translucent = -3,
		Transparent = -2,
		Opaque = -1,
	}

	public class Point : Java.Lang.Object
	{
		public Point() { }
		public Point(int x, int y)
		{
			this.X = x;
			this.Y = y;
		}

		public int X { get; set; }
		public int Y { get; set; }
	}

	public class Rect : Java.Lang.Object
	{
		public Rect() { }
		public Rect(int left, int top, int right, int bottom) => this.Set(left, top, right, bottom);

		public int Left { get; set; }
		public int Top { get; set; }
		public int Right { get; set; }
		public int Bottom { get; set; }

		public void Set(int left, int top, int right, int bottom)
		{
			(this.Left, this.Top, this.Right, this.Bottom) = (left, top, right, bottom);
		}
	}

	/// <summary>Keeps the encoded bytes it was decoded from; compressing writes them back.</summary>
	public sealed class Bitmap : Java.Lang.Object
	{
		readonly byte[] data;

		internal Bitmap(byte[] data, int width, int height)
		{
			this.data = data;
			this.Width = width;
			this.Height = height;
		}

		public int Width { get; }
		public int Height { get; }

		/// <summary>
		/// Ignores format and quality and writes back the bytes it was decoded from, where Android
		/// re-encodes the pixels.
		/// </summary>
		public bool Compress(CompressFormat format, int quality, Stream stream)
		{
			stream.Write(this.data);
			return true;
		}

		public Task<bool> CompressAsync(CompressFormat format, int quality, Stream stream) => Task.FromResult(this.Compress(format, quality, stream));

		public sealed class CompressFormat : Java.Lang.Object
		{
			CompressFormat() { }
			public static CompressFormat Png { get; } = new();
		}
	}

	public static class BitmapFactory
	{
		/// <summary>Null when there are no bytes; PNG headers give the size.</summary>
		public static Bitmap? DecodeByteArray(byte[] data, int offset, int length)
		{
			if (data == null || length <= 0)
			{
				return null;
			}

			var bytes = data.AsSpan(offset, length).ToArray();
			var png = length >= 24 && bytes[1] == 'P' && bytes[2] == 'N' && bytes[3] == 'G';
			// Bytes that are not PNG give a 1x1 bitmap, where Android decodes other formats to
			// their real size and returns null for data it cannot decode.
			return png
				? new Bitmap(bytes, System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(bytes.AsSpan(16)), System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(bytes.AsSpan(20)))
				: new Bitmap(bytes, 1, 1);
		}

		public static Task<Bitmap?> DecodeByteArrayAsync(byte[] data, int offset, int length) => Task.FromResult(DecodeByteArray(data, offset, length));
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object
	{
		/// <summary>The drawable resource it came from, 0 if none.</summary>
		public int ResourceId { get; internal set; }

		/// <summary>A drawable resource: an animation-list file gives an AnimationDrawable.</summary>
		internal static Drawable? FromResource(Context context, int id)
		{
			if (id == 0)
			{
				return null;
			}

			var file = Android.Views.ResourceFiles.Find(context, id);
			Drawable drawable = file != null && XDocument.Load(file).Root!.Name.LocalName == "animation-list" ? new AnimationDrawable() : new Drawable();
			drawable.ResourceId = id;
			return drawable;
		}
	}

	public class ColorDrawable : Drawable
	{
		public ColorDrawable(Color color) => this.Color = color;
		public Color Color { get; set; }
	}

	public class BitmapDrawable : Drawable
	{
		public BitmapDrawable(Bitmap bitmap) => this.Bitmap = bitmap;
		public Bitmap Bitmap { get; }
	}

	public class AnimationDrawable : Drawable
	{
		public bool IsRunning { get; private set; }
		public void Start() => this.IsRunning = true;
		public void Stop() => this.IsRunning = false;
	}
}

// Stand-in for the Glide binding: a view shows the placeholder and keeps the model it was asked to load; a target gets the image fetched and decoded.
using System.Runtime.CompilerServices;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Widget;
using Bumptech.Glide.Load.Resource.Bitmap;
using Bumptech.Glide.Load.Resource.Drawable;
using Bumptech.Glide.Request;
using Bumptech.Glide.Request.Target;

namespace Bumptech.Glide
{
	public sealed class Glide : Java.Lang.Object
	{
		static readonly ConditionalWeakTable<ImageView, string> models = new();

		/// <summary>What was last loaded into the view: a URL or path, a resource id, or null.</summary>
		public static string? ModelOf(ImageView view) => models.TryGetValue(view, out var model) ? model : null;

		public static RequestManager With(Context context) => new();
		public static RequestManager With(AndroidX.Fragment.App.Fragment fragment) => new();

		internal static void Record(ImageView view, Java.Lang.Object? model)
		{
			models.AddOrUpdate(view, model?.ToString()!);
		}
	}

	public sealed class RequestManager : Java.Lang.Object
	{
		public RequestBuilder Load(string? model) => new(model);
		public RequestBuilder Load(Java.Lang.Object? model) => new(model);
	}

	public sealed class RequestBuilder : Java.Lang.Object
	{
		readonly Java.Lang.Object? model;
		RequestOptions options = new();

		internal RequestBuilder(Java.Lang.Object? model) => this.model = model;

		public RequestBuilder Apply(RequestOptions requestOptions)
		{
			this.options = requestOptions;
			return this;
		}

		public RequestBuilder Transition(DrawableTransitionOptions transitionOptions) => this;

		/// <summary>A resource model is shown; any other shows the placeholder (or the error drawable when there is no model).</summary>
		public void Into(ImageView view)
		{
			Glide.Record(view, this.model);
			int resource = this.model?.boxed is int id ? id : this.model == null ? this.options.ErrorId ?? this.options.PlaceholderId : this.options.PlaceholderId;
			view.SetImageResource(resource);
		}

		/// <summary>Fetches the model (device network, content or file), decodes it and hands it to the target on the main looper.</summary>
		public Java.Lang.Object Into(Java.Lang.Object target)
		{
			var customTarget = (CustomTarget)target;
			string? url = this.model?.ToString();
			Task.Run(async () =>
			{
				Bitmap? bitmap = null;
				try
				{
					byte[] bytes = url == null ? []
						: url.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? await (await Android.Net.DeviceHttp.GetAsync(url, null)).EnsureSuccessStatusCode().Content.ReadAsByteArrayAsync()
						: await File.ReadAllBytesAsync(ContentResolver.LocalPath(Android.Net.Uri.Parse(url)) ?? url);
					bitmap = BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length);
				}
				catch (Exception e) when (e is HttpRequestException or IOException or UnauthorizedAccessException)
				{
				}
				new Handler(Looper.MainLooper).Post(() =>
				{
					if (bitmap != null)
					{
						customTarget.OnResourceReady(new BitmapDrawable(bitmap), null);
					}
					else
					{
						customTarget.OnLoadFailed(null);
					}
				});
			});
			return target;
		}
	}
}

namespace Bumptech.Glide.Request
{
	public sealed class RequestOptions : Java.Lang.Object
	{
		internal int PlaceholderId { get; private set; }
		internal int? ErrorId { get; private set; }

		public RequestOptions Placeholder(int resourceId)
		{
			this.PlaceholderId = resourceId;
			return this;
		}

		public RequestOptions Error(int resourceId)
		{
			this.ErrorId = resourceId;
			return this;
		}

		/// <summary>The stand-in draws no pixels, so transformations are not applied.</summary>
		public RequestOptions Transform(BitmapTransformation transformation) => this;
	}
}

namespace Bumptech.Glide.Request.Transition
{
	public interface ITransition : Java.Lang.IJavaObject
	{
	}
}

namespace Bumptech.Glide.Request.Target
{
	public abstract class CustomTarget : Java.Lang.Object
	{
		public abstract void OnResourceReady(Java.Lang.Object resource, Bumptech.Glide.Request.Transition.ITransition? transition);
		public virtual void OnLoadFailed(Drawable? errorDrawable) { }
		public abstract void OnLoadCleared(Drawable? placeholder);
	}
}

namespace Bumptech.Glide.Load.Engine.BitmapRecycle
{
	public interface IBitmapPool : Java.Lang.IJavaObject
	{
	}
}

namespace Bumptech.Glide.Load.Resource.Bitmap
{
	public abstract class BitmapTransformation : Java.Lang.Object
	{
		public virtual bool Equals(Java.Lang.Object? obj) => base.Equals(obj);
		public abstract void UpdateDiskCacheKey(Java.Security.MessageDigest messageDigest);
		protected abstract Android.Graphics.Bitmap Transform(Bumptech.Glide.Load.Engine.BitmapRecycle.IBitmapPool? pool, Android.Graphics.Bitmap toTransform, int outWidth, int outHeight);
	}
}

namespace Bumptech.Glide.Load.Resource.Drawable
{
	public sealed class DrawableTransitionOptions : Java.Lang.Object
	{
		public static DrawableTransitionOptions WithCrossFade() => new();
	}
}

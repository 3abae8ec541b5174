/*
 * Glide helpers that load cover art, avatars and backdrops into image views with a cross-fade,
 * plus one that fetches a bitmap as a Task. Each view loader returns silently if the owning
 * activity is finishing or destroyed. Several then load a fallback resource in place of an empty
 * URL. CreateAvartarBitmap bridges Glide's callback target to a TaskCompletionSource, completing
 * it with the bitmap or with null on failure.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Widget;
using Com.Bumptech.Glide;
using Com.Bumptech.Glide.Load;
using Com.Bumptech.Glide.Load.Resource.Drawable;
using Com.Bumptech.Glide.Request;
using Com.Bumptech.Glide.Request.Target;
using Com.Bumptech.Glide.Request.Transition;
using Vellavan.Extensions.HandlingException;

namespace Music.Droid
{
    public static class ImageHelper
    {
        /// <summary>
        /// Placeholder drawable resource id used by all the avatar loaders.
        /// </summary>
        const int PlaceHolderAvartarRound = 2130903042;

        public static void LoadBlurCoverArt(this ImageView imageView, string imageUrl, int fallbackResource, Activity activity)
        {
            if (!activity.IsRunning())
                return;

            var requestManager = Glide.With(activity);
            // An empty URL loads the fallback resource directly instead of issuing a request that
            // would fail.
            var requestBuilder = string.IsNullOrEmpty(imageUrl) ? requestManager.Load(fallbackResource) : requestManager.Load(imageUrl);

            // Every image, fallback included, is run through BlurTransformation; a failed blur
            // yields a null result from the transformation.
            var options = new RequestOptions()
                .Transform(new BlurTransformation(activity));
            requestBuilder.Apply(options)
                .Transition(DrawableTransitionOptions.WithCrossFade())
                .Into(imageView);
        }

        public static void LoadCoverArt(this ImageView imageView, string imageUrl, int fallbackResource, Activity activity)
        {
            if (!activity.IsRunning())
                return;

            var requestManager = Glide.With(activity);
            var requestBuilder = string.IsNullOrEmpty(imageUrl) ? requestManager.Load(fallbackResource) : requestManager.Load(imageUrl);

            // The fallback doubles as the placeholder shown while the URL loads.
            var options = new RequestOptions().Placeholder(fallbackResource);

            requestBuilder.Apply(options)
                .Transition(DrawableTransitionOptions.WithCrossFade())
                .Into(imageView);
        }

        public static void LoadAvartarSong(this ImageView imageView, string imageUrl, bool round, Android.Support.V4.App.Fragment fragment)
        {
            if (!fragment.Activity.IsRunning())
                return;

            // Blank URLs are turned into null, so Glide treats the model as missing and the
            // placeholder is what remains shown.
            if (string.IsNullOrWhiteSpace(imageUrl))
                imageUrl = null;

            var requestOptions = new RequestOptions().Placeholder(PlaceHolderAvartarRound);
            if (round)
                requestOptions.CircleCrop();

            Glide.With(fragment).Load(imageUrl)
                 .Apply(requestOptions)
                 .Transition(DrawableTransitionOptions.WithCrossFade())
                 .Into(imageView);
        }

        /// <summary>
        /// Always crops to a circle and is tied to the activity's lifecycle rather than a
        /// fragment's.
        /// </summary>
        public static void LoadAvartarSongSearch(this ImageView imageView, string imageUrl, Activity activity)
        {
            if (!activity.IsRunning())
                return;

            if (string.IsNullOrWhiteSpace(imageUrl))
                imageUrl = null;

            var requestOptions = new RequestOptions().Placeholder(PlaceHolderAvartarRound);
            requestOptions.CircleCrop();

            Glide.With(activity).Load(imageUrl)
                 .Apply(requestOptions)
                 .Transition(DrawableTransitionOptions.WithCrossFade())
                 .Into(imageView);
        }

        public static void LoadAvartarPlaylist(this ImageView imageView, string imageUrl, int fallbackResource, Android.Support.V4.App.Fragment fragment)
        {
            if (!fragment.Activity.IsRunning())
                return;

            // The placeholder shows during loading, and Error swaps in the fallback if the URL
            // fails.
            var requestOptions = new RequestOptions().Placeholder(PlaceHolderAvartarRound).Error(fallbackResource);

            var requestManager = Glide.With(fragment);
            var requestBuilder = string.IsNullOrEmpty(imageUrl) ? requestManager.Load(fallbackResource) : requestManager.Load(imageUrl);

            requestBuilder.Apply(requestOptions)
                .Transition(DrawableTransitionOptions.WithCrossFade())
                .Into(imageView);
        }

        public static void LoadBackdropNoPlaceHolder(this ImageView imageView, string imageUrl, int fallbackResource, Activity activity)
        {
            if (!activity.IsRunning())
                return;

            // Only an error fallback is set, so no placeholder is drawn while the image loads.
            var requestOptions = new RequestOptions().Error(fallbackResource);

            var requestManager = Glide.With(activity);
            var requestBuilder = string.IsNullOrEmpty(imageUrl) ? requestManager.Load(fallbackResource) : requestManager.Load(imageUrl);

            requestBuilder.Apply(requestOptions)
                .Transition(DrawableTransitionOptions.WithCrossFade())
                .Into(imageView);
        }

        public static Task<Bitmap> CreateAvartarBitmap(string imageUrl)
        {
            // An empty URL completes at once with null and starts no request.
            if (string.IsNullOrEmpty(imageUrl))
                return Task.FromResult<Bitmap>(null);

            var tcs = new TaskCompletionSource<Bitmap>();
            // The application context keeps this request independent of any activity's lifecycle.
            Glide.With(App.Instance.AppContext).Load(imageUrl).Into(new Target(tcs));

            return tcs.Task;
        }

        class Target : SimpleTarget
        {
            readonly TaskCompletionSource<Bitmap> tcs;

            public Target(TaskCompletionSource<Bitmap> tcs) => this.tcs = tcs;

            public override void OnResourceReady(Java.Lang.Object p0, ITransition p1)
            {
                try
                {
                    // The cast fails for drawables that are not BitmapDrawable; that case
                    // completes the task with null and logs the exception.
                    var drawable = (BitmapDrawable)p0;
                    // TrySetResult ignores a second completion instead of throwing, so repeated
                    // callbacks cannot fault the target.
                    tcs.TrySetResult(drawable.Bitmap);
                }
                catch (InvalidCastException e)
                {
                    tcs.TrySetResult(null);
                    Logger.LogException(e);
                }
            }

            /// <summary>
            /// A failed load completes the task with null rather than an exception, so awaiting
            /// callers must check for null.
            /// </summary>
            public override void OnLoadFailed(Drawable errorDrawable) => tcs.TrySetResult(null);
        }
    }
}

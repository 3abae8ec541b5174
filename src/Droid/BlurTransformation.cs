/*
 * A Glide bitmap transformation that blurs images with RenderScript's intrinsic blur at a fixed
 * radius and writes the result back into the input bitmap. Glide's memory and disk caches tell
 * transformations apart by hash code and key. Here both come from one constant id, so every
 * instance maps to the same cache entries. Failures are logged and surface to Glide as a null
 * bitmap.
 */
using System;
using System.Text;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Renderscripts;
using Android.Views;
using Com.Bumptech.Glide.Load.Engine.Bitmap_recycle;
using Com.Bumptech.Glide.Load.Resource.Bitmap;
using Com.Bumptech.Glide.Util;
using Vellavan.Extensions.HandlingException;
using Java.Security;

namespace Music.Droid
{
    public class BlurTransformation : BitmapTransformation
    {
        const string Id = "BlurTransformation";
        const float Radius = 10;
        readonly Context context;

        public BlurTransformation(Context context) : base(context) => this.context = context;

        public override bool Equals(object obj) => obj is BitmapTransformation;

        public override bool Equals(Java.Lang.Object obj) => Equals((object)obj);

        public override int GetHashCode() => Id.GetHashCode();

        /// <summary>
        /// The key is just the ASCII bytes of Id, so blurred results of the same source share one
        /// disk-cache entry regardless of context.
        /// </summary>
        public override void UpdateDiskCacheKey(MessageDigest p0) => p0.Update(Encoding.ASCII.GetBytes(Id));

        /// <summary>
        /// The pool and target sizes are not consulted. The blur is written over the incoming
        /// bitmap and that same instance is returned.
        /// </summary>
        protected override Bitmap Transform(IBitmapPool p0, Bitmap bitmap, int p2, int p3)
        {
            try
            {
                // The using blocks release the script, the output allocation, the input allocation
                // and the RenderScript context in that reverse order after the copy finishes.
                using (var rs = RenderScript.Create(context))
                {
                    using (var alloc = Allocation.CreateFromBitmap(rs, bitmap))
                    {
                        using (var output = Allocation.CreateTyped(rs, alloc.Type))
                        {
                            // U8_4 matches 8-bit RGBA pixels, the element type the intrinsic blur
                            // is created for here.
                            using (var blur = ScriptIntrinsicBlur.Create(rs, Element.U8_4(rs)))
                            {
                                blur.SetInput(alloc);
                                blur.SetRadius(Radius);
                                blur.ForEach(output);
                                // Copies the blurred allocation back into the source bitmap, which
                                // is why no new bitmap is allocated.
                                output.CopyTo(bitmap);

                                return bitmap;
                            }
                        }
                    }
                }
            }
            catch (Exception ex) { Logger.LogException(ex); return null; }
        }
    }
}

/*
 * Pads any view it is attached to by the system bar insets, so content is not drawn under the
 * bars; being stateless, one shared instance serves all views.
 */
using Android.Views;
using AndroidX.Core.Graphics;
using AndroidX.Core.View;

namespace Music.D
{
   public class ApplyEdgeToEdgePadding: Java.Lang.Object, IOnApplyWindowInsetsListener
   {
      public static readonly
      ApplyEdgeToEdgePadding Instance = new ApplyEdgeToEdgePadding();

      public WindowInsetsCompat OnApplyWindowInsets(View v, WindowInsetsCompat insets)
      {
         Insets systemBars = insets.GetInsets(WindowInsetsCompat.Type.SystemBars());
         v.SetPadding(systemBars.Left, systemBars.Top, systemBars.Right, systemBars.Bottom);
         // Returning the insets unchanged leaves them available to child views.
         return insets;
      }
   }
}

/*
 * Dialog helpers that show or dismiss a dialog only when the relevant activity passes the
 * current-and-running check, report whether they acted, and size the window to full width and
 * content height on resume.
 */
using Android.Views;
using AndroidX.AppCompat.App;

namespace Music.D
{
  public abstract class AppCompatDialogBase : AppCompatDialogFragment
  {
    public static bool SafeShow(AppCompatDialogFragment dialog)
    {
      if (ActivityBase.TryGetIfCurrentAndRunning(nameof(SafeShow), out var activity, overriddenActivityStateChecks: ActivityBase.OverriddenActivityStateChecks.IsCurrent))
      {
        // The dialog is added with an empty tag and committed allowing state loss, so committing
        // after the activity has saved its state does not throw.
        activity.SupportFragmentManager.BeginTransaction().Add(dialog, string.Empty).CommitAllowingStateLoss();
        return true;
      }
      return false;
    }

    public static bool SafeDismiss(AppCompatDialogFragment dialog)
    {
      // The check uses the dialog's own activity, not whichever activity is current.
      if (ActivityBase.TryGetIfCurrentAndRunning(nameof(SafeDismiss), out var _, dialog.Activity, ActivityBase.OverriddenActivityStateChecks.IsCurrent))
      {
        dialog.DismissAllowingStateLoss();
        return true;
      }
      return false;
    }

    public static void SetDialogWindowSize(AppCompatDialogFragment dialog)
    {
      // Called from OnResume, where Dialog and its Window exist.
      var window = dialog.Dialog.Window;
      window.SetLayout(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
      window.SetGravity(GravityFlags.Center);
    }

    public override void OnResume()
    {
      base.OnResume();
      SetDialogWindowSize(this);
    }

    protected bool SafeShow()
    {
      return SafeShow(this);
    }

    protected bool SafeDismiss()
    {
      return SafeDismiss(this);
    }
  }
}

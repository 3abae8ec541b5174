/*
 * Shows a star rating dialog and reports through a task whether the user's rating meets
 * AppConfig.MinRating. ShowDialog returns the task of the TaskCompletionSource, and OnDismiss
 * completes it. A rating at or above the minimum dismisses the dialog at once. A lower rating
 * reveals a feedback form, whose send button logs the text and dismisses. On dismissal, the new
 * rating is saved to AppSettingsData and its change from the previous rating is logged.
 */
using System.Threading.Tasks;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using Google.Android.Material.TextField;

namespace Music.D
{
    public class DialogRatingFragment : AppCompatDialogBase
    {
        /// <summary>
        /// TrySetResult keeps the first result, so a repeated dismissal cannot change or throw on
        /// the completed task.
        /// </summary>
        private readonly TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
        private RatingBar ratingBar;

        public static Task<bool> ShowDialog()
        {
            DialogRatingFragment dialog = new DialogRatingFragment();
            // If SafeShow fails, the task would never complete, so an already-finished false task
            // is returned instead.
            return dialog.SafeShow() ? dialog.tcs.Task : Task.FromResult(false);
        }

        public override void OnDismiss(IDialogInterface dialog)
        {
            base.OnDismiss(dialog);
            // The null-conditional makes this false when the view was never created or no star was
            // chosen, and in that case the task resolves to false.
            if (ratingBar?.Rating > 0)
            {
                AppSettingsData data = AppSettingsData.Store.Instance;

                // Keeps the previous rating before it is overwritten. For example, 3 followed by 5
                // logs "Up" with "3 => 5", and a previous value of 0 is logged as "New".
                int rate = data.Rating;
                data.Rating = (int)ratingBar.Rating;
                CommonUtilities.FireAndForget(AppSettingsData.Store.SaveAsync());

                string ratingAction;
                if (rate == 0)
                {
                    ratingAction = "New";
                }
                else if (rate == data.Rating)
                {
                    ratingAction = "Same";
                }
                else if (rate < data.Rating)
                {
                    ratingAction = "Up";
                }
                else
                {
                    ratingAction = "Down";
                }

                Logger.LogEvent("Rating", (ratingAction, $"{rate} => {data.Rating}"));
                // For example, a rating of 4 with a MinRating of 4 gives true.
                tcs.TrySetResult(data.Rating >= data.AppConfig.MinRating);
                return;
            }

            tcs.TrySetResult(false);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var view = inflater.Inflate(Resource.Layout.DialogRating, container, false);
            this.ratingBar = view.FindViewById<RatingBar>(Resource.Id.ratingbar_rating);
            var feedbackLayout = view.FindViewById<View>(Resource.Id.layout_feedback);

            feedbackLayout.Visibility = ViewStates.Gone;
            ratingBar.RatingBarChange += (s, e) =>
            { 
                // Reacts only while the feedback form is hidden. Once the form is shown, changing
                // the stars no longer dismisses, so the user can finish writing feedback.
                if (feedbackLayout.Visibility == ViewStates.Gone)
                {
                    AppSettingsData data = AppSettingsData.Store.Instance;
                    if (ratingBar.Rating >= data.AppConfig.MinRating)
                    {
                        SafeDismiss();
                        return;
                    }

                    feedbackLayout.Visibility = ViewStates.Visible;
                }
            };

            view.FindViewById<View>(Resource.Id.button_send_feedback).Click += (s, e) =>
            {
                string feedbackText = view.FindViewById<TextInputLayout>(Resource.Id.edittext_feedback).EditText.Text;
                if (!string.IsNullOrEmpty(feedbackText))
                {
                    // Empty feedback is not logged, but the dialog still closes.
                    Logger.LogEvent("Rating", ("Feedback", feedbackText));
                }

                SafeDismiss();
            };

            return view;
        }
    }
}

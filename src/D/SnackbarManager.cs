/*
 * Shows Snackbars on the current activity and tells subclasses, on dismissal, whether any
 * requested snackbar is still queued. RequestShow queues each snackbar it shows. The shared
 * dismissal callback drops queued entries up to and including the dismissed one before calling the
 * abstract OnDismissed. OneShotSnackbar spaces out requests that come close together. UndoSnackbar
 * gathers removal transactions and commits them all once no snackbar remains, or undoes them all
 * from its button.
 */
using Android.Views;
using Android.Widget;
using Google.Android.Material.Snackbar;
using System;
using System.Collections.Generic;
using System.Linq;

#nullable enable
namespace Music.D
{
    public sealed class OneShotSnackbar : SnackbarManager
    {
        public static readonly OneShotSnackbar Instance = new();

        private DateTimeOffset lastRequestTime = DateTimeOffset.MinValue;

        public async void Show(string text, int duration, (string, Action)? button = null)
        {
            // When TimePassThan reports that 2500 ms have not yet passed since the last request,
            // this waits the whole span rather than the remainder. The time is recorded after the
            // wait.
            var throttleSpan = TimeSpan.FromMilliseconds(2500);
            if (!CommonUtilities.TimePassThan(lastRequestTime.UtcTicks, throttleSpan))
            {
                await System.Threading.Tasks.Task.Delay(throttleSpan);
            }

            lastRequestTime = DateTimeOffset.UtcNow;
            RequestShow(CommonUtilities.StripNewLines(text), duration, button);
        }

        protected override void OnDismissed(bool isEmpty)
        {
        }
    }

    public sealed class UndoSnackbar : SnackbarManager
    {
        public static readonly UndoSnackbar Instance = new();

        private readonly BurstManager burstManager = new(600);
        private readonly Queue<UndoManager.UndoTransaction> transactions = new();

        public async void CreateTransaction(UndoManager.UndoTransaction transaction)
        {
            transactions.Enqueue(transaction);
            if (await burstManager.IsBursting())
            {
                return;
            }

            // The message totals removals across all pending transactions; for example,
            // transactions removing 2 and 3 items show 5. No snackbar is requested while
            // IsBursting returns true.
            RequestShow(PlatformUtilities.FormatUnicodeWrap(AppResource.String.snackbar_title_removed, transactions.Sum(k => k.RemoveCount), "n0"), 5000, (AppResource.String.snackbar_button_undo, Undo));
        }


        /// <summary>
        /// Commits only when no requested snackbar is left, so transactions stay pending while a
        /// newer undo snackbar is still queued.
        /// </summary>
        protected override void OnDismissed(bool isEmpty)
        {
            if (isEmpty)
            {
                while (transactions.Count > 0)
                {
                    var transaction = transactions.Dequeue();
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Button action: reverts every pending transaction, emptying the queue before any later
        /// dismissal can commit it.
        /// </summary>
        private void Undo()
        {
            while (transactions.Count > 0)
            {
                var transaction = transactions.Dequeue();
                transaction.Undo();
            }
        }
    }

    public abstract class SnackbarManager : Snackbar.Callback
    {
        /// <summary>
        /// Snackbars in the order they were shown; entries are removed only in the dismissal
        /// callback.
        /// </summary>
        private readonly Queue<Snackbar> requestedSnackbars = new();

        public void RequestShow(string text, int duration, (string, Action)? button = null)
        {
            // When the activity callback doesn't run, the text is shown as a debug toast instead.
            var result = ActivityBase.ExecuteIfCurrentAndRunning(text, activity =>
            {
                var snackBar = Snackbar.Make(activity.BottomSheetLayout, text, duration);
                if (button.HasValue)
                {
                    var (title, call) = button.Value;
                    snackBar.SetAction(title, v => { call(); });
                }

                AndroidHelper.SetTextColor(snackBar.View.FindViewById<TextView>(Resource.Id.snackbar_text)!, Resource.Color.invertedPrimaryTextColor, activity);
                AndroidHelper.SetBackgroundColor(snackBar.View, Resource.Color.invertedWindowBackground, activity);
                // Registers this manager as the callback so the snackbar's dismissal reaches
                // OnDismissed below.
                snackBar.AddCallback(this);
                requestedSnackbars.Enqueue(snackBar);
                snackBar.Show();
            });

            if (!result)
            {
                Logger.ShowDebugToast(text);
            }
        }

        public override void OnDismissed(Snackbar? snackbar, int evt)
        {
            base.OnDismissed(snackbar, evt);
            // Also drops older entries ahead of the dismissed one. For example, with [A, B, C]
            // queued and B dismissed, only C remains, so isEmpty is false.
            while (requestedSnackbars.Count > 0)
            {
                if (ReferenceEquals(requestedSnackbars.Dequeue(), snackbar))
                {
                    break;
                }
            }

            OnDismissed(requestedSnackbars.Count == 0);
        }

        protected abstract void OnDismissed(bool isEmpty);
    }
}

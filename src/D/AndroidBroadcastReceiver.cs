/*
 * Wraps an Android broadcast receiver that listens for a fixed set of intent actions and raises
 * each matching broadcast as the Received event. The constructor builds an IntentFilter from the
 * actions and registers with the given context unless register is false. Register and Unregister
 * go through the registered flag, so repeated calls to either one make no further context calls.
 */
using Android.Content;
using System;
using System.Linq;

namespace Music.D
{
    public class AndroidBroadcastReceiver : BroadcastReceiver
    {
        #region Init

        private readonly string[] intentActions;
        private readonly IntentFilter filter;
        private readonly Context context;
        /// <summary>
        /// True only between a Register and an Unregister call; it makes each context call happen
        /// once per change of state.
        /// </summary>
        private bool registered;

        public AndroidBroadcastReceiver(
            String[] intentActions, Context context, bool register = true)
        {
            this.intentActions = intentActions;
            this.context = context;
            filter = new IntentFilter();
            foreach (var action in intentActions)
            {
                this.filter.AddAction(action);
            }
            if (register)
            {
                Register();
            }
        }
        #endregion

        #region Property

        public event EventHandler<Intent> Received;
        #endregion

        #region Event handling

        public override void OnReceive(Context context, Intent intent)
        {
            // The action is checked again, ignoring case, before Received is raised; an intent
            // whose action is not in the list is dropped without raising the event.
            if (intentActions.Contains(intent.Action, StringComparer.OrdinalIgnoreCase))
            {
                Received?.Invoke(this, intent);
            }
        }
        #endregion

        #region Methods
        public void Register()
        {
            if (!registered)
            {
                this.context.RegisterReceiver(this, filter);
                registered = true;
            }
        }

        public void Unregister()
        {
            if (registered)
            {
                this.context.UnregisterReceiver(this);
                registered = false;
            }
        }

        #endregion
    }
}

/*
 * Minimal RecyclerView view holder that wraps a view and adds no state.
 */
using Android.Views;
using Android.Support.V7.Widget;

namespace Music.Droid {

    public class EmptyViewHolder : RecyclerView.ViewHolder {

        public EmptyViewHolder(View view) : base(view) {
        }
    }
}

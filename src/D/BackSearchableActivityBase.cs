/*
 * Base for searchable screens with an up arrow: OnCreate turns on the action bar's home button,
 * and tapping it acts like the system back button, while other items fall through to
 * SearchableActivityBase.
 */
using Android.Views;

namespace Music.D
{
    public abstract class BackSearchableActivityBase : SearchableActivityBase
    {
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item!.ItemId == global::Android.Resource.Id.Home)
            {
                OnBackPressed();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        protected override void OnCreate(Android.OS.Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SupportActionBar!.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayShowHomeEnabled(true);
        }
    }
}

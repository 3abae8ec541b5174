/*
 * Holds a list of tab entries, each made of a fragment factory, its fragment type and a title, and
 * serves them to a pager that keeps only the current fragment resumed. Tabs are ordered as added,
 * or reversed in right-to-left layouts. The stored types let callers map between positions and
 * fragment types.
 */
using AndroidX.Fragment.App;
using Google.Android.Material.Tabs;

namespace Music.D;

public class TabAdapter(FragmentManager fragmentManager) : FragmentPagerAdapter(fragmentManager, FragmentPagerAdapter.BehaviorResumeOnlyCurrentFragment)
{
    private readonly List<(Func<Fragment> func, Type type, string title)> fragments = new();

    public override int Count => this.fragments.Count;

    public void AddFragment<T>(Func<T> createFunc, string title) where T : Fragment
    {
        // Inserting at the front reverses the order, so adding A, B and C gives C, B, A.
        if (PlatformUtilities.IsRtl())
        {
            this.fragments.Insert(0, (() => createFunc(), typeof(T), title));
        }
        else
        {
            this.fragments.Add((() => createFunc(), typeof(T), title));
        }
    }

    /// <summary>
    /// Calls the factory every time the pager asks, so each call builds a new fragment for that
    /// position.
    /// </summary>
    public override Fragment GetItem(int position)
    {
        var fragmentFactory = this.fragments[position].func;
        var fragment = fragmentFactory();
        return fragment;
    }

    public override Java.Lang.ICharSequence GetPageTitleFormatted(int position)
    {
        return new Java.Lang.String(this.fragments[position].title);
    }

    public Type GetFragmentType(int position)
    {
        // Out-of-range positions return null instead of throwing.
        return position >= 0 && position < this.fragments.Count ? this.fragments[position].type : null;
    }

    public void ChangeTabPositionIfNeeded(TabLayout tabLayout, Type fragmentType)
    {
        // Selects the first tab whose type matches exactly. Nothing changes if the type is not
        // registered or its tab is already selected.
        if (GetPosition(fragmentType) is int position && tabLayout.SelectedTabPosition != position)
        {
            tabLayout.GetTabAt(position).Select();
        }
    }

    private int? GetPosition(Type fragmentType)
    {
        for (var i = 0; i < this.fragments.Count; i++)
        {
            if (this.fragments[i].type == fragmentType)
            {
                return i;
            }
        }

        return null;
    }
}

// Stand-in for AndroidX.Fragment.App: fragments, their manager and transactions, dialog fragments and the pager adapter.
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using AndroidX.ViewPager.Widget;

namespace AndroidX.Fragment.App
{
	public class FragmentActivity : Android.App.Activity
	{
		FragmentManager? fragmentManager;

		public FragmentActivity() { }
		protected FragmentActivity(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public FragmentManager SupportFragmentManager => this.fragmentManager ??= new FragmentManager(this);

		public virtual void OnAttachFragment(Fragment fragment) { }

		protected override void OnCreate(Bundle? savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			this.SupportFragmentManager.DispatchState(Fragment.CreatedState);
		}

		protected override void OnStart()
		{
			base.OnStart();
			this.SupportFragmentManager.DispatchState(Fragment.StartedState);
		}

		protected override void OnResume()
		{
			base.OnResume();
			this.SupportFragmentManager.DispatchState(Fragment.ResumedState);
		}

		protected override void OnPause()
		{
			this.SupportFragmentManager.DispatchState(Fragment.StartedState);
			base.OnPause();
		}

		protected override void OnStop()
		{
			this.SupportFragmentManager.DispatchState(Fragment.ActivityCreatedState);
			base.OnStop();
		}

		protected override void OnDestroy()
		{
			this.SupportFragmentManager.DispatchState(Fragment.InitializingState);
			base.OnDestroy();
		}
	}

	public class Fragment : Java.Lang.Object
	{
		internal const int InitializingState = 0, CreatedState = 1, ActivityCreatedState = 2, StartedState = 3, ResumedState = 4;

		internal int State;
		internal int MaxState = ResumedState;
		internal int ContainerId;
		internal bool Detached;
		internal bool Removing;

		public Fragment() { }

		public FragmentActivity? Activity { get; internal set; }
		public Context? Context => this.Activity;
		public FragmentManager? FragmentManager { get; internal set; }
		public Bundle? Arguments { get; set; }
		public View? View { get; private set; }
		public string? Tag { get; internal set; }
		public LayoutInflater LayoutInflater => LayoutInflater.From(this.RequireContext());
		public Android.Content.Res.Resources Resources => this.RequireContext().Resources;

		public Context RequireContext() => this.Activity ?? throw new Java.Lang.IllegalStateException($"Fragment {this} not attached to an activity.");

		public virtual void OnAttach(Context context) { }
		public virtual void OnCreate(Bundle? savedInstanceState) { }
		public virtual View? OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState) => null;
		public virtual void OnViewCreated(View view, Bundle? savedInstanceState) { }
		public virtual void OnActivityCreated(Bundle? savedInstanceState) { }
		public virtual void OnStart() { }
		public virtual void OnResume() { }
		public virtual void OnPause() { }
		public virtual void OnStop() { }
		public virtual void OnDestroyView() { }
		public virtual void OnDestroy() { }
		public virtual void OnDetach() { }

		/// <summary>Creates the view and puts it into its container (found in the activity's window or in another fragment's view).</summary>
		internal virtual void PerformCreateView()
		{
			var container = this.ContainerId == 0 ? null : this.FragmentManager!.FindContainer(this.ContainerId)
				?? throw new Java.Lang.IllegalArgumentException($"No view found for id 0x{this.ContainerId:x} for fragment {this.GetType().Name}");
			this.View = this.OnCreateView(this.LayoutInflater, container, null);
			if (this.View != null)
			{
				container?.AddView(this.View);
				this.OnViewCreated(this.View, null);
			}
		}

		internal virtual void PerformStart() => this.OnStart();
		internal virtual void PerformStop() => this.OnStop();

		internal virtual void PerformDestroyView()
		{
			this.OnDestroyView();
			if (this.View?.Parent is ViewGroup parent)
			{
				parent.RemoveView(this.View);
			}
			this.View = null;
		}

		public override string ToString() => $"{this.GetType().Name}{{{this.Tag}}}";
	}

	public class DialogFragment : Fragment
	{
		bool viewDestroyed;

		public Dialog? Dialog { get; private set; }

		/// <summary>Shown as a dialog when added without a container.</summary>
		bool ShowsDialog => this.ContainerId == 0;

		public virtual Dialog OnCreateDialog(Bundle? savedInstanceState) => new(this.RequireContext());

		public virtual void OnDismiss(IDialogInterface dialog)
		{
			if (!this.viewDestroyed)
			{
				this.DismissAllowingStateLoss();
			}
		}

		public virtual void OnCancel(IDialogInterface dialog) { }

		public void DismissAllowingStateLoss()
		{
			this.Dialog?.Dismiss();
			if (this.FragmentManager != null && !this.Removing)
			{
				this.FragmentManager.BeginTransaction().Remove(this).CommitAllowingStateLoss();
			}
		}

		internal override void PerformCreateView()
		{
			if (!this.ShowsDialog)
			{
				base.PerformCreateView();
				return;
			}
			this.viewDestroyed = false;
			var dialog = this.Dialog = this.OnCreateDialog(null);
			dialog.DismissListener = this.OnDismiss;
			dialog.CancelListener = this.OnCancel;
			base.PerformCreateView();
			if (this.View != null)
			{
				dialog.SetContentView(this.View);
			}
		}

		internal override void PerformStart()
		{
			base.PerformStart();
			this.Dialog?.Show();
		}

		internal override void PerformStop()
		{
			base.PerformStop();
			this.Dialog?.Hide();
		}

		internal override void PerformDestroyView()
		{
			this.viewDestroyed = true;
			this.Dialog?.Dismiss();
			this.Dialog = null;
			base.PerformDestroyView();
		}
	}

	public class FragmentManager : Java.Lang.Object
	{
		readonly FragmentActivity host;
		readonly List<Fragment> added = new();
		readonly List<FragmentTransaction> pending = new();
		int state;
		bool executing;

		internal FragmentManager(FragmentActivity host) => this.host = host;

		public FragmentTransaction BeginTransaction() => new(this);

		public Fragment? FindFragmentById(int id) => this.added.LastOrDefault(f => !f.Removing && (f.ContainerId == id || (f.View != null && f.View.Id == id)));
		public Fragment? FindFragmentByTag(string? tag) => tag == null ? null : this.added.LastOrDefault(f => !f.Removing && f.Tag == tag);

		public bool ExecutePendingTransactions()
		{
			// A nested call returns false here, while AndroidX throws IllegalStateException when
			// transactions are already being executed.
			if (this.executing)
			{
				return false;
			}
			var any = false;
			this.executing = true;
			try
			{
				while (this.pending.Count > 0)
				{
					var transaction = this.pending[0];
					this.pending.RemoveAt(0);
					this.Execute(transaction);
					any = true;
				}
			}
			finally
			{
				this.executing = false;
			}
			return any;
		}

		internal void Enqueue(FragmentTransaction transaction)
		{
			this.pending.Add(transaction);
			Looper.MainLooper.Post(() => this.ExecutePendingTransactions());
		}

		internal void ExecuteNow(FragmentTransaction transaction)
		{
			// This stub first runs every transaction still queued by Commit, while AndroidX's
			// commitNow runs only this transaction and leaves queued ones pending.
			this.ExecutePendingTransactions();
			this.Execute(transaction);
		}

		void Execute(FragmentTransaction transaction)
		{
			var touched = new List<Fragment>();
			foreach (var (op, fragment, containerId, tag, maxState) in transaction.Ops)
			{
				switch (op)
				{
					case FragmentTransaction.Op.Replace:
						foreach (var old in this.added.Where(f => f.ContainerId == containerId && !f.Removing && f != fragment).ToList())
						{
							old.Removing = true;
							touched.Add(old);
						}
						goto case FragmentTransaction.Op.Add;
					case FragmentTransaction.Op.Add:
						fragment.ContainerId = containerId;
						// A tag is replaced without a check here, while AndroidX throws
						// IllegalStateException when a fragment that already has a different tag
						// is added under a new one.
						fragment.Tag = tag ?? fragment.Tag;
						fragment.Removing = false;
						fragment.Detached = false;
						if (!this.added.Contains(fragment))
						{
							this.added.Add(fragment);
						}
						break;
					case FragmentTransaction.Op.Remove:
						fragment.Removing = true;
						break;
					case FragmentTransaction.Op.Attach:
						fragment.Detached = false;
						break;
					case FragmentTransaction.Op.Detach:
						fragment.Detached = true;
						break;
					case FragmentTransaction.Op.MaxLifecycle:
						fragment.MaxState = maxState;
						break;
				}
				touched.Add(fragment);
			}
			// Fragments on their way out go down before the others come up, as one batch.
			foreach (var fragment in touched.Distinct().OrderBy(f => f.Removing || f.Detached ? 0 : 1).ToList())
			{
				this.MoveToState(fragment);
			}
		}

		internal void DispatchState(int newState)
		{
			this.state = newState;
			this.ExecutePendingTransactions();
			foreach (var fragment in this.added.ToList())
			{
				this.MoveToState(fragment);
			}
		}

		/// <summary>Moves the fragment through its lifecycle to the state its host, its max lifecycle and its flags allow.</summary>
		void MoveToState(Fragment f)
		{
			var target = f.Removing ? Fragment.InitializingState : Math.Min(this.state, f.MaxState);
			if (f.Detached)
			{
				target = Math.Min(target, Fragment.CreatedState);
			}
			while (f.State < target)
			{
				switch (f.State)
				{
					case Fragment.InitializingState:
						f.Activity = this.host;
						f.FragmentManager = this;
						f.OnAttach(this.host);
						this.host.OnAttachFragment(f);
						// Saved state is never kept in this stub, so OnCreate, OnCreateView and
						// OnActivityCreated always get null, while AndroidX passes the bundle
						// saved before recreation.
						f.OnCreate(null);
						f.State = Fragment.CreatedState;
						break;
					case Fragment.CreatedState:
						f.PerformCreateView();
						f.OnActivityCreated(null);
						f.State = Fragment.ActivityCreatedState;
						break;
					case Fragment.ActivityCreatedState:
						f.PerformStart();
						f.State = Fragment.StartedState;
						break;
					default:
						f.OnResume();
						f.State = Fragment.ResumedState;
						break;
				}
			}
			while (f.State > target)
			{
				switch (f.State)
				{
					case Fragment.ResumedState:
						f.OnPause();
						f.State = Fragment.StartedState;
						break;
					case Fragment.StartedState:
						f.PerformStop();
						f.State = Fragment.ActivityCreatedState;
						break;
					case Fragment.ActivityCreatedState:
						f.PerformDestroyView();
						f.State = Fragment.CreatedState;
						break;
					default:
						f.OnDestroy();
						f.OnDetach();
						f.State = Fragment.InitializingState;
						if (f.Removing)
						{
							this.added.Remove(f);
							f.Activity = null;
							f.FragmentManager = null;
						}
						break;
				}
			}
		}

		/// <summary>The container view: in the activity's window, else in an added fragment's view (e.g. a dialog's).</summary>
		internal ViewGroup? FindContainer(int id) =>
			this.host.FindViewById(id) as ViewGroup
			?? this.added.Select(f => f.View?.FindViewById(id)).OfType<ViewGroup>().FirstOrDefault();
	}

	public class FragmentTransaction : Java.Lang.Object
	{
		internal enum Op { Add, Replace, Remove, Attach, Detach, MaxLifecycle }

		readonly FragmentManager manager;
		internal readonly List<(Op Kind, Fragment Fragment, int ContainerId, string? Tag, int MaxState)> Ops = new();

		internal FragmentTransaction(FragmentManager manager) => this.manager = manager;

		FragmentTransaction With(Op op, Fragment fragment, int containerId = 0, string? tag = null, int maxState = 0)
		{
			this.Ops.Add((op, fragment, containerId, tag, maxState));
			return this;
		}

		public FragmentTransaction Add(Fragment fragment, string? tag) => this.With(Op.Add, fragment, 0, tag);
		public FragmentTransaction Add(int containerViewId, Fragment fragment, string? tag) => this.With(Op.Add, fragment, containerViewId, tag);
		public FragmentTransaction Replace(int containerViewId, Fragment fragment) => this.With(Op.Replace, fragment, containerViewId);
		public FragmentTransaction Remove(Fragment fragment) => this.With(Op.Remove, fragment);
		public FragmentTransaction Attach(Fragment fragment) => this.With(Op.Attach, fragment);
		public FragmentTransaction Detach(Fragment fragment) => this.With(Op.Detach, fragment);
		internal FragmentTransaction SetMaxLifecycle(Fragment fragment, int maxState) => this.With(Op.MaxLifecycle, fragment, maxState: maxState);

		public int Commit()
		{
			this.manager.Enqueue(this);
			// Always 0 and never checked against saved state, while AndroidX returns a negative
			// number without a back stack entry and throws when committing after state was saved.
			return 0;
		}

		public int CommitAllowingStateLoss() => this.Commit();
		public void CommitNowAllowingStateLoss() => this.manager.ExecuteNow(this);
	}

	/// <summary>Pages of fragments; with BehaviorResumeOnlyCurrentFragment only the current page's fragment is resumed.</summary>
	public abstract class FragmentPagerAdapter : PagerAdapter
	{
		public const int BehaviorSetUserVisibleHint = 0;
		public const int BehaviorResumeOnlyCurrentFragment = 1;

		readonly FragmentManager manager;
		readonly int behavior;
		FragmentTransaction? transaction;
		Fragment? primary;

		protected FragmentPagerAdapter(FragmentManager fm) : this(fm, BehaviorSetUserVisibleHint) { }
		protected FragmentPagerAdapter(FragmentManager fm, int behavior)
		{
			this.manager = fm;
			this.behavior = behavior;
		}

		public abstract Fragment GetItem(int position);
		public virtual long GetItemId(int position) => position;

		public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
		{
			this.transaction ??= this.manager.BeginTransaction();
			var name = $"android:switcher:{container.Id}:{this.GetItemId(position)}";
			var fragment = this.manager.FindFragmentByTag(name);
			if (fragment != null)
			{
				this.transaction.Attach(fragment);
			}
			else
			{
				fragment = this.GetItem(position);
				this.transaction.Add(container.Id, fragment, name);
			}
			// With BehaviorSetUserVisibleHint nothing is set here, while AndroidX calls
			// setMenuVisibility(false) and setUserVisibleHint(false) on each non-primary fragment.
			if (fragment != this.primary && this.behavior == BehaviorResumeOnlyCurrentFragment)
			{
				this.transaction.SetMaxLifecycle(fragment, Fragment.StartedState);
			}
			return fragment;
		}

		public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
		{
			(this.transaction ??= this.manager.BeginTransaction()).Detach((Fragment)@object);
			if (@object == this.primary)
			{
				this.primary = null;
			}
		}

		public override void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object)
		{
			var fragment = (Fragment)@object;
			if (fragment == this.primary)
			{
				return;
			}
			if (this.behavior == BehaviorResumeOnlyCurrentFragment)
			{
				this.transaction ??= this.manager.BeginTransaction();
				if (this.primary != null)
				{
					this.transaction.SetMaxLifecycle(this.primary, Fragment.StartedState);
				}
				this.transaction.SetMaxLifecycle(fragment, Fragment.ResumedState);
			}
			this.primary = fragment;
		}

		public override void FinishUpdate(ViewGroup container)
		{
			var current = this.transaction;
			this.transaction = null;
			current?.CommitNowAllowingStateLoss();
		}

		public override bool IsViewFromObject(View view, Java.Lang.Object @object) => ((Fragment)@object).View == view;
	}
}

/*
 * Rotates among ad providers built from configuration. Initialize turns each (name, ad unit ids)
 * entry into a lazy ProviderFactory, optionally shuffles the list and creates the first provider.
 * Every provider's AdLoadCompleted calls EvaluateRotation. If the finished provider has no recent
 * load and the device is not last known offline, the next provider in the list is loaded; then the
 * provider to show is chosen. Subclasses map names to concrete providers.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Plugin.MediaManager.Abstractions;

namespace Music.D;

public abstract class RotationAdBase
{
    protected List<ProviderFactory> Providers { get; } = new();

    protected AdProvider SelectedProvider { get; private set; }

    /// <summary>
    /// Returns false when no name is recognised, and the members that index Providers[0] need a
    /// true result. The suffix counts every entry, skipped ones included: sender "S" gives "S1",
    /// "S2", and so on.
    /// </summary>
    public bool Initialize(List<(string inProvidersDict, string[] inAdUnitIds)> appConfigAdProvidersDict, string instanceSender)
    {
        for (var i = 0; i < appConfigAdProvidersDict.Count; i++)
        {
            var current = appConfigAdProvidersDict[i];
            var providerName = current.inProvidersDict;
            var adId = RandomHelper.GetRandom(current.inAdUnitIds);
            
            var providerFactory = GetProviderFactory(providerName, adId, $"{instanceSender}{i + 1}");
            if (providerFactory != null)
            {
                Providers.Add(providerFactory);    
            }
        }

        if (AppSettingsData.Store.Instance.AppConfig.RandomizedAdProvidersEnabled)
        {
            Providers.Shuffle();
        }

        if (Providers.Count > 0)
        {
            // The first provider is created here but not reloaded.
            SelectedProvider = Providers[0].CreateIfNeeded_ThenReload();
            return true;
        }

        return false;
    }

    protected abstract ProviderFactory GetProviderFactory(string providerName, string adId, string instanceSender);

    public void OnEnterRunning(Activity activity)
    {
        ReloadFirstProviderIfNeeded();

        foreach (var provider in Providers.Select(k => k.ProviderNullable))
            provider?.OnEnterRunning(activity);
    }

    public void OnExitRunning(Activity activity)
    {
        foreach (var provider in Providers.Select(k => k.ProviderNullable))
            provider?.OnExitRunning(activity);
    }


    protected void ReloadFirstProviderIfNeeded()
    {
        Providers[0].CreateIfNeeded_ThenReload(true);
    }

    /// <summary>
    /// Virtual so view-based subclasses can swap the displayed view after the choice.
    /// </summary>
    protected virtual void EvaluateRotation(ProviderFactory completedProvider)
    {
        CreateOrLoadNextProviderIfNeeded(completedProvider);

        // Check if any provider that was loaded in the last hour is available
        var selected = Providers.FirstOrDefault(k => k.ProviderNullable?.IsAvailableAndLoadedInLastHour ?? false);

        // If nothing available was loaded recently, use the first that is available
        selected = selected ?? Providers.FirstOrDefault(k => k.ProviderNullable?.IsAvailable ?? false);

        // If nothing available was loaded recently and nothing is available, use the first provider
        selected = selected ?? Providers[0];

        SelectedProvider = selected.ProviderNullable;
    }

    /// <summary>
    /// Chains fallbacks. A completed load on provider i without a recent load triggers a load of
    /// i+1, whose own completion can trigger i+2, until the list ends.
    /// </summary>
    private void CreateOrLoadNextProviderIfNeeded(ProviderFactory completedProvider)
    {
        if (completedProvider.ProviderNullable.IsAvailableAndLoadedInLastHour || ConnectivityHelper.Instance.IsLastKnownOffline_UI())
        {
            return;
        }
        
        // Multiple tries with different providers
        var completedProviderIndex = Providers.IndexOf(completedProvider);
        var nextProvider = Providers.ElementAtOrDefault(completedProviderIndex + 1);
        nextProvider?.CreateIfNeeded_ThenReload(true);
    }

    /// <summary>
    /// Builds its provider only when first needed and hooks rotation to that provider's load
    /// completions once, at creation.
    /// </summary>
    protected class ProviderFactory
    {
        private readonly System.Func<AdProvider> providerFactory;
        private readonly RotationAdBase parent;

        public AdProvider ProviderNullable { get; private set; }

        public ProviderFactory(System.Func<AdProvider> providerFactory, RotationAdBase parent)
        {
            this.providerFactory = providerFactory;
            this.parent = parent;
        }

        /// <summary>
        /// Without doReload the provider is only created, as in Initialize. Reloads go through
        /// ReloadIfNeeded.
        /// </summary>
        public AdProvider CreateIfNeeded_ThenReload(bool doReload = false)
        {
            if (ProviderNullable == null)
            {
                ProviderNullable = providerFactory();
                ProviderNullable.AdLoadCompleted += (_, _) => this.parent.EvaluateRotation(this);
            }

            if (doReload)
            {
                ProviderNullable.ReloadIfNeeded();
            }

            return ProviderNullable;
        }
    }
}

/*
 * Base listener for Audience Network ads. It logs load, error, click and impression callbacks
 * against the owning provider. On success it raises AdLoadResult with Loaded, and on failure with
 * a state mapped from the SDK error code.
 */
using Com.Facebook.Ads;
using Java.Lang;
using System;
using Object = Java.Lang.Object;

namespace Music.D;
public class FacebookAdListener : Object, IAdListener
{
	protected AdProvider Parent { get; }

	public event EventHandler<AdState>? AdLoadResult;

	public FacebookAdListener(AdProvider parent)
	{
		Parent = parent;
	}

	public virtual void OnAdLoaded(IAd? p0)
	{
		Parent.LogEvent("Load", nameof(OnAdLoaded), false);

		AdLoadResult?.Invoke(this, AdState.Loaded);
	}

	public void OnError(IAd? p0, AdError? error)
	{
		Parent.LogEvent("Load", $"{nameof(OnError)}: {error!.ErrorCode} {error.ErrorMessage}", false);

		AdLoadResult?.Invoke(this, AdHelper.GetFacebookErrorAdLoadResult(error.ErrorCode));
	}

	public void OnAdClicked(IAd? p0)
	{
		Parent.LogEvent("Event", nameof(OnAdClicked));
	}

	public void OnLoggingImpression(IAd? p0)
	{
		Parent.LogEvent("Event", nameof(OnLoggingImpression));
	}
}

/*
 * Shows the selected full-screen provider, then asks the first provider to reload.
 */
using System.Threading.Tasks;

namespace Music.D;

public abstract class RotationFullScreenAdBase : RotationAdBase
{
    public async Task<AdResult> ShowSelectedProvider()
    {
        var result = await ((FullScreenAdProviderBase)SelectedProvider).Show();
        ReloadFirstProviderIfNeeded();
        return result;
    }
}

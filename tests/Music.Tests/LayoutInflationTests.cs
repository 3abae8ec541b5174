/*
 * Checks, on the device thread, that inflated layouts contain the views the app code looks up,
 * both by named resource ids and by fixed numeric ids.
 */
using Android.Views;
using Music.D;
using Xunit;

namespace Music.Tests;

[Collection(nameof(AppCollection))]
public class LayoutInflationTests(AppFixture app)
{
    [Fact]
    public void InflatedLayoutsHoldTheViewsTheCodeLooksUpByNameAndByPinnedNumber()
    {
        // Opening a screen first ensures the app has been started, so App.Instance.AppContext is
        // available.
        app.Home("Hot music");
        Android.StandIn.Device.Run(() =>
        {
            var inflater = LayoutInflater.From(App.Instance.AppContext);

            var row = inflater.Inflate(Resource.Layout.grid_row_cell, null, false)!;
            // FindViewById returns null for a missing id, so each NotNull fails if a layout no
            // longer contains that view.
            foreach (var id in new[] { Resource.Id.imageCoverArt, Resource.Id.name, Resource.Id.artistAlbum, Resource.Id.itemActionAddTo })
            {
                Assert.NotNull(row.FindViewById(id));
            }

            // The playlist header is inflated by its numeric layout id and read by numeric view ids (PlaylistDetailFragment).
            var header = inflater.Inflate(2131427396, null, false)!;
            foreach (var id in new[] { 2131231073, 2131231118, 2131231422, 2131231453, 2131231454, 2131231460, 2131231471, 2131231481, 2131231482 })
            {
                Assert.NotNull(header.FindViewById(id));
            }
        });
    }
}

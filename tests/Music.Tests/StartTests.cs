/*
 * Checks the app after boot: the four home tabs, Info opening the settings screen and Back
 * returning, and each tab showing its own content. It starts from the fixture's baseline state.
 */
using Xunit;

namespace Music.Tests;

[Collection(nameof(AppCollection))]
public class StartTests(AppFixture app)
{
    private readonly AppFixture app = app.Baseline();

    [Fact]
    public void BootShowsTheFourTabsInfoOpensSettingsAndEachTabOpensItsList()
    {
        var screen = app.Home("Hot music");
        Assert.Contains("== MainActivity", screen);
        Assert.Contains("\"Hot music\" [selected] | \"My music\" | \"Top podcasts\" | \"My podcasts\"", screen);

        app.Do("menu");
        Assert.Contains("== ActivitySettings", app.Do("tap Info"));
        Assert.Contains("== MainActivity", app.Do("back"));

        // Each tap is checked by text that only that tab's screen shows.
        Assert.Contains("My library", app.Do("tap My music"));
        Assert.Contains("\"Top podcasts\" [selected]", app.Do("tap Top podcasts"));
        Assert.Contains("Recently played", app.Do("tap My podcasts"));
    }
}

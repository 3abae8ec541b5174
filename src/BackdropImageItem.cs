/*
 * Backdrop entry with fixed title, description, info link and image URL. A click shows the
 * description in a message box with button_more, an empty label and button_cancel. It opens
 * InfoUrl only on a true result; false or null does nothing.
 */
namespace Music;

public class BackdropImageItem : IBackdropItem
{
    public string Title { get; set; } = default!;
    public string Description { get; set; } = default!;
    public string InfoUrl { get; set; } = default!;
    public string ImageUrl { get; set; } = default!;

    public string GetImageUrl() => this.ImageUrl;

    public bool ShouldShowCenterWithBlurBackground() => false;

    public async void OnClick()
    {
        bool? source = await UIManager.ShowRetailMessageBox(this.Description, this.Title, AppResource.String.button_more, string.Empty, AppResource.String.button_cancel);
        if (source == true)
        {
            PlatformUtilities.LaunchUrl(this.InfoUrl);
        }
    }
}

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds the venue image slots that VenueManager fills with the venue's sprite. The images of play
/// (category vote, in-game banner, XP panel, lobby logo) show only in venue play; the rewards
/// images show whenever they have a sprite.
/// </summary>
public class ImageLoader : Singleton<ImageLoader>
{
    public Image CategoryPanelVenueImage;
    public Image InGameBanner;
    public Image XPPanelVenueImage;
    public Image RewardsVenueImage;
    public Image LobbyVenueLogo;
    public Image RewardsRegVenueImage;

    private GameMode mode = GameMode.None;

    /// <summary>
    /// Shows each image that has a sprite, the images of play only in venue play, and hides the
    /// rest.
    /// </summary>
    public void SetVisible()
    {
        bool venuePlay = mode == GameMode.Venue;
        Show(CategoryPanelVenueImage, venuePlay);
        Show(InGameBanner, venuePlay);
        Show(XPPanelVenueImage, venuePlay);
        Show(LobbyVenueLogo, venuePlay);
        Show(RewardsVenueImage, true);
        Show(RewardsRegVenueImage, true);
    }

    public void ShowImagesByMode(GameMode mode)
    {
        this.mode = mode;
        SetVisible();
    }

    void Show(Image image, bool show)
    {
        if (image == null)
            return;
        image.gameObject.SetActive(show && image.sprite != null);
    }
}

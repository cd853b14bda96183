namespace PocketGameDeveloper.src.UI.Screens.SpriteBuilder.Models
{
    /// <summary>
    /// Intent codes of the sprite editor: MODIFY_ANIMATION opens the options of one animation.
    /// </summary>
    public enum EngineIntent
    {
        MODIFY_ANIMATION = 1,
    }
}

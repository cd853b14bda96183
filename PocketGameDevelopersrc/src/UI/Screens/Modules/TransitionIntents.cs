namespace PocketGameDeveloper.src.UI.Screens.Modules
{
    /// <summary>
    /// Intent codes of the picker popups opened from the property editors; the opener tells the
    /// returning result by its code.
    /// </summary>
    public enum TransitionIntents
    {
        ActionPicker = 1,
        AllAnimationPickerMenu,
        AllEntityPickerMenu,
    }
}

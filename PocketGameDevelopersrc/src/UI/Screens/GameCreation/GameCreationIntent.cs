namespace PocketGameDeveloper.src.UI.Screens.GameCreation
{
    /// <summary>
    /// Intent codes of the game creation screens: GameTemplateScreenEntry (202) opens the game
    /// template picker, which returns a GameTemplatePickerIntentReturnValue.
    /// </summary>
    public enum GameCreationIntent
    {
        GameTemplateScreenEntry = 202,
    }
}

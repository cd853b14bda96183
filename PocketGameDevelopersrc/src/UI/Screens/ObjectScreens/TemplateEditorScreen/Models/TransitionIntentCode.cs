namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models
{
    /// <summary>
    /// Intent codes of the entity template editor's transitions.
    /// </summary>
    public static class TransitionIntentCode
    {
        public const int ModalTransition = 1;
        public const int UpdateAnimationIntent = 2;
        public const int UpdateEntityPropertyIntent = 3;
    }
}

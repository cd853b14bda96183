namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models
{
    /// <summary>
    /// Intent codes the scene picker is opened with: from the level editor or from the picker
    /// screen itself. The source value is a ScenePickerTransitionObject.
    /// </summary>
    public enum ScenePickerIntents
    {
        LevelEditorScreenEntry = 1,
        ScenePickerScreenEntry,
    }
}

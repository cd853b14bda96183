namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models
{
    /// <summary>
    /// Intent codes the scene picker is opened with: from the level editor's scene select
    /// (LevelEditorPageConstants.SCENE_PICKER_INPUT_ID) or from a scene-id property's change button
    /// (UlongPropertyEditorPanel). The source value is a ScenePickerTransitionObject.
    /// </summary>
    public enum ScenePickerIntents
    {
        LevelEditorScreenEntry = 74,
        ScenePickerScreenEntry = 72,
    }
}

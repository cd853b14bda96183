using CaldaTra.UI.UIRendering;

namespace PocketGameDeveloper.src.UI.Themes
{
    /// <summary>
    /// The control kinds the default theme styles, each the style type (UIStyleTypes) that the
    /// matching control sets on itself, so UITheme.GetStyle finds the style built for it.
    /// </summary>
    public enum DefaultControlThemes
    {
        UIControl = UIStyleTypes.UIControlType,
        UITextBlock = UIStyleTypes.TextBlock,
        UIButton = UIStyleTypes.Button,
        UIWindow = UIStyleTypes.UIWindow,
        UIWindowTop = UIStyleTypes.UIWindow_TopBar,
        UIWindowBottom = UIStyleTypes.UIWindow_Container,
        UIWindowTitle = UIStyleTypes.UIWindow_TitleBarText,
        UIWindowExitButton = UIStyleTypes.UIWindow_CloseButton,
        UIProgressBar = UIStyleTypes.ProgressBar,
        UIProgressBarBacking = UIStyleTypes.ProgressBar_FillBar,
    }
}

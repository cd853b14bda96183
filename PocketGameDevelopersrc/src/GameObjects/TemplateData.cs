/*
 * Builds a fixed catalog of game templates and object templates once, the first time the static
 * class is used. The static constructor creates two empty lists and fills them through
 * AddGameTemplate and AddObjectTemplate, each of which wraps its arguments in a
 * HorribleTemplateData. Callers then fetch a template by its display name, ideally through the
 * name constants so the strings match exactly. Each template also carries grouping strings from
 * CommonAssetPackTypeGroupings that tie it to compatible asset packs.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PocketGameDeveloper.src.GameObjects;

/// <summary>
/// Grouping tags are compared by their string values, not by these member names, so changing a
/// value breaks matches against any stored or hard-coded copy of the old text.
/// </summary>
public class CommonAssetPackTypeGroupings
{
    public const string EndlessRunnerGameType = "EndlessRunnerGameType";
    public const string ShooterPlatformerGameType = "ShooterPlayformerGameType";
    public const string TopDownMazeGameType = "TopDownMazeGameType";
    public const string TowerDefenseGameType = "TowerDefenseGameType";
    public const string TopDownRPGGameType = "TopDownRPGGameTYpe";
    public const string UIScreenSceneType = "UIScreenType";
    public const string StateGameType = "StateGameType";
}

/// <summary>
/// WARNING: Don't let any other files see this name!
/// 
/// If you note any weirdness around the project regarding the names of templates (Strings) you must be willing to find ALL instances of them. 
/// See: HorribleTemplateStaticClassOfDespair
/// </summary>
public static class HorribleTemplateStaticClassOfDespair
{
    /// <summary>
    /// These display names are the keys that the two lookup methods compare against, character for
    /// character and with case significant.
    /// </summary>
    public const string GameTemplateName_RunnerGame = "Endless Runner";
    public const string GameTemplateName_PlatformGame = "Platformer";
    public const string GameTemplateName_TowerDefenseGame = "Tower Defense";
    public const string GameTemplateName_TopDownGame = "Top Down Game";
    public const string GameTemplateName_TopDownGame2 = "Top Down Game 2";
    public const string GameTemplateName_StateGame = "ALPHA TESTING GAME";

    public const string GameTemplateName_UITemplate = "UI Screen";

    public const string ObjectTemplateName_RunningPlayer = "Running Player";

    /// <summary>
    /// Only the property setter is private; the lists themselves are public and mutable, so outside
    /// code can still add or remove entries.
    /// </summary>
    public static List<HorribleTemplateData> GameTemplates { get; private set; }
    public static List<HorribleTemplateData> ObjectTemplates { get; private set; }

    /// <summary>
    /// The lists must exist before the Initialize calls, because the Add helpers append to them;
    /// the call order also fixes list order, with game templates filled before object templates.
    /// </summary>
    static HorribleTemplateStaticClassOfDespair()
    {
        GameTemplates = new List<HorribleTemplateData>();
        ObjectTemplates = new List<HorribleTemplateData>();

        InitializeGameTemplates();
        InitializeObjectTemplates();
    }

    public static HorribleTemplateData GetGameTemplateForName(string templateName)
    {
        // First uses ordinal string.Equals, so "platformer" does not find "Platformer"; a name
        // with no match, or a null name, throws InvalidOperationException, and if two entries
        // share a name the earlier one wins.
        return GameTemplates.First(a => a.TemplateName.Equals(templateName));

    }
    public static HorribleTemplateData GetObjectTemplateForName(string templateName)
    {
        // Same lookup rules as GetGameTemplateForName, applied to the object list, which holds a
        // single entry.
        return ObjectTemplates.First(a => a.TemplateName.Equals(templateName));
    }

    private static void InitializeGameTemplates()
    {

        // Every game template passes an empty filter and Color.Blue; only the name, description,
        // icon, pack name and grouping differ between entries.
        AddGameTemplate(GameTemplateName_RunnerGame,
            "You run forever and jump when you tap the screen.",
            "",
            Color.Blue,
            "runner_image",
            "GameTemplateAssetPack_RunnerGame",
            CommonAssetPackTypeGroupings.EndlessRunnerGameType
            );

        AddGameTemplate(GameTemplateName_PlatformGame,
            "Side scrolling platformer game with a couple player options",
            "",
            Color.Blue,
            "platform_image",
            "GameTemplateAssetPack_PlatformGame",
            CommonAssetPackTypeGroupings.ShooterPlatformerGameType
            );

        AddGameTemplate(GameTemplateName_TowerDefenseGame,
            "Tapping on the screen places a tower that shoots monsters on a path",
            "",
            Color.Blue,
            "td_image",
            "GameTemplateAssetPack_TowerDefense",
            CommonAssetPackTypeGroupings.TowerDefenseGameType
            );

        AddGameTemplate(GameTemplateName_TopDownGame,
            "Walk around with directional buttons doing top down sorts of things.",
            "",
            Color.Blue,
            "rpg_image",
            "GameTemplateAssetPack_TopDownGame",
            CommonAssetPackTypeGroupings.TopDownMazeGameType);

        // Uses the same icon as the first top down template but a different pack name and
        // grouping, so the two stay separate when matched to asset packs.
        AddGameTemplate(GameTemplateName_TopDownGame2,
            "Top down game where the player moves towards the place you tap",
            "",
            Color.Blue,
            "rpg_image",
            "GameTemplateAssetPack_RPGGame",
            CommonAssetPackTypeGroupings.TopDownRPGGameType);

        AddGameTemplate(GameTemplateName_UITemplate,
            "A screen to make menus or buttons to show up in your game.",
            "",
            Color.Blue,
            "rpg_image",
            "GameTemplateName_UITemplate",
            CommonAssetPackTypeGroupings.UIScreenSceneType);

        AddGameTemplate(GameTemplateName_StateGame,
            "This is for TESTING. Do not make real games with this.",
            "",
            Color.Blue,
            "blank_image",
            "GameTemplateName_StateGame",
            CommonAssetPackTypeGroupings.StateGameType);
    }
    private static void InitializeObjectTemplates()
    {
        // Environment.NewLine splits the description over three lines using the host platform's
        // line break, and the filter "players" is the only non-empty filter in the catalog.
        AddObjectTemplate(ObjectTemplateName_RunningPlayer,
            "This is a main character.  This player will" + Environment.NewLine + " automatically run until it runs into something. " + Environment.NewLine + " It will jump when you tap the screen.",
            "players",
            Color.Blue,
            "playerWire",
            "ObjectTemplateAssetPack_RunningPlayer",
            CommonAssetPackTypeGroupings.EndlessRunnerGameType
            );
    }

    /// <summary>
    /// The params array lets a caller pass one grouping, several, or none; with none, the template
    /// gets an empty grouping set.
    /// </summary>
    private static void AddGameTemplate(string templateName, string templateDescription, string filter, Color typeColor, string iconFriendlyName, string packFriendlyName, params string[] typeGroupings)
    {

        GameTemplates.Add(new HorribleTemplateData(templateName, templateDescription, filter, typeColor, iconFriendlyName, packFriendlyName, typeGroupings));
    }
    private static void AddObjectTemplate(string templateName, string templateDescription, string filter, Color typeColor, string iconFriendlyName, string packFriendlyName, params string[] typeGroupings)
    {
        ObjectTemplates.Add(new HorribleTemplateData(templateName, templateDescription, filter, typeColor, iconFriendlyName, packFriendlyName, typeGroupings));
    }
}

public class HorribleTemplateData
{
    /// <summary>
    /// TemplateName is the lookup key for GetGameTemplateForName and GetObjectTemplateForName, so
    /// changing it after creation changes which name finds this entry.
    /// </summary>
    public string TemplateName { get; set; }
    public string TemplateDescription { get; set; }
    public string AssetPackFilter { get; set; }
    public Color TypeColor { get; set; }
    /// <summary>
    /// Strings that define what templates types work with what asset packs. See CommonAssetPackTypeGroupings
    /// </summary>
    public HashSet<string> TypeGroupings { get; set; }
    public string IconFriendlyName { get; set; }
    public string PackFriendlyName { get; set; }

    public HorribleTemplateData(string templateName, string templateDescription, string filter, Color typeColor, string iconFriendlyName, string packFriendlyName, params string[] typeGroupings)
    {
        TemplateName = templateName;
        TemplateDescription = templateDescription;
        AssetPackFilter = filter;
        TypeColor = typeColor;
        IconFriendlyName = iconFriendlyName;
        PackFriendlyName = packFriendlyName;

        // The HashSet copies the array and drops repeats, so passing the same grouping twice
        // stores it once; an explicitly null array throws ArgumentNullException here.
        TypeGroupings = new HashSet<string>(typeGroupings);
    }

}

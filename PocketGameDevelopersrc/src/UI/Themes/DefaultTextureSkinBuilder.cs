/*
 * Loads the editor's built-in UI images from content, copies most of them into the sprite atlas
 * tool, and registers each one in the asset cache under a lookup name. It then builds panel skins
 * from two of the loaded textures. The constructor resolves the texture factory, asset cache and
 * atlas tool from the system provider. BuildJustTextures must run before BuildTextureSkins,
 * because BuildTextureSkins reads PocketDev_DefualtSkin and CloudBackgroundTexture, which only
 * BuildJustTextures assigns. Each texture takes one of two paths: its pixels are copied into a new
 * atlas SpriteImage and that image is registered, or the texture is saved to disk and its own
 * handle is registered.
 */
using CaldaTra.Engine.Systems;
using CaldaTra.Graphics;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.AssetManagement;
using Microsoft.Xna.Framework.Graphics;
using CaldaTra.UI.UIRendering;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.EditorTools;

namespace PocketGameDeveloper.src.UI.Themes
{
    /// <summary>
    /// Holds a handle to every texture it loads, for as long as the builder lives. Other code
    /// reaches most of these images through the special names registered in the asset cache, not
    /// through these members. The public constants exist so callers can use the same key strings
    /// without retyping them.
    /// </summary>
    public class DefaultTextureSkinBuilder
    {
        #region Texture Names
        /// <summary>
        /// Each constant is the exact string passed to RegisterSpecialNameForAsset in
        /// BuildJustTextures. Changing a value changes the lookup key for every reader that uses
        /// the constant, and the registration picks up the new value automatically.
        /// </summary>
        public const string arrow_spriteEditor = "sprTool_arrow";
        public const string puncherIconName = "puncher";
        public const string goButtonName = "goButton";
        public const string coins_currencyIcon = "coins";
        /// <summary>
        /// This is the key under which the atlas copy of the texture loaded from
        /// resources/Icons/gamepad is registered. Callers look that image up with "gamepad".
        /// </summary>
        public const string magnifiyingGlassName = "gamepad";
        public const string coinWireIconName = "coinWire";
        #endregion

        /// <summary>
        /// These four are resolved once, in the constructor, and reused by both build methods. The
        /// file path system is different: BuildJustTextures fetches it on each call.
        /// </summary>
        ISystemProvider systemProvider;
        IAssetFactorySystem assetFactorySystem;
        ISerializationSystem serializationSystem;
        IAssetCacheSystem assetCacheSystem;

        /// <summary>
        /// The private handles are filled by BuildJustTextures and are read nowhere else in this
        /// class. The atlas copy made from goButtonPressed is registered under goButtonPressedName.
        /// </summary>
        ObjectHandle<STexture> goButtonPressed;
        public const string goButtonPressedName = "goButtonPressed";
        ObjectHandle<STexture> lvlTool_editText;
        ObjectHandle<STexture> Ico_addToList;
        ObjectHandle<STexture> Icon_sciRun_1;
        ObjectHandle<STexture> newFolderTexture;
        ObjectHandle<STexture> moveFolderTexture;
        ObjectHandle<STexture> sprTool_triUp;
        ObjectHandle<STexture> bkg_screen_highlight;
        ObjectHandle<STexture> cowProfile;
        ObjectHandle<STexture> babby_shark;
        ObjectHandle<STexture> cryingfish;
        /// <summary>
        /// The key for the atlas copy of resources/ProfileImages/cryingfish. Readers get a
        /// SpriteImage, not the STexture held in the field.
        /// </summary>
        public const string cryingFishName = "cryingfish";
        ObjectHandle<STexture> ghost;
        ObjectHandle<STexture> turtle;
        ObjectHandle<STexture> charles;
        ObjectHandle<STexture> sheepofthenight;
        ObjectHandle<STexture> profile_background;
        ObjectHandle<STexture> profile_background_mask;
        ObjectHandle<STexture> connect_full;
        ObjectHandle<STexture> connect_empty;
        ObjectHandle<STexture> coin_icon;
        /// <summary>
        /// These four keys do not all resolve to the same kind of asset. The cardanis and cowcow
        /// textures are saved to disk, and their STexture handles are registered. The smoky and gem
        /// textures are copied into the atlas, and their SpriteImage handles are registered.
        /// </summary>
        public const string smokyavocadoIconName = "smoky";
        public const string cardanisIconName = "cardanis";
        public const string cowcowIconName = "cowcow";
        public const string gemIconName = "gem";

        /// <summary>
        /// Comes from the editor tools system through GetToolWithStateForGame. Every atlas image
        /// created here, and the pause/resume of asset saving around the load, goes through this
        /// one tool instance.
        /// </summary>
        SpriteAtlasTool spriteAtlasTool;

        ObjectHandle<STexture> lvlTool_newButton_pressed;
        ObjectHandle<STexture> gamesButton;
        ObjectHandle<STexture> communityButton;
        /// <summary>
        /// The key for the atlas copy of resources/Icons/communityButton. CommunityButtonNewName
        /// below keys the variant read from communityButton_new.
        /// </summary>
        public const string CommunityButtonName = "communityButton";
        ObjectHandle<STexture> communityButtonNew;
        public const string CommunityButtonNewName = "communityButtonNew";
        ObjectHandle<STexture> arcadeButton;

        /// <summary>
        /// These nine grass pieces are loaded as separate textures, and each is registered as its
        /// own atlas image under "&lt;position&gt;Grass", for example "topLeftGrass". The pieces
        /// are not combined here.
        /// </summary>
        ObjectHandle<STexture> topRight;
        ObjectHandle<STexture> topMiddle;
        ObjectHandle<STexture> topLeft;
        ObjectHandle<STexture> middleRight;
        ObjectHandle<STexture> middleMiddle;
        ObjectHandle<STexture> middleLeft;
        ObjectHandle<STexture> bottomLeft;
        ObjectHandle<STexture> bottomRight;
        ObjectHandle<STexture> bottomMiddle;
        ObjectHandle<STexture> pictureImage;
        ObjectHandle<STexture> clock;
        ObjectHandle<STexture> speedometer;
        /// <summary>
        /// The key for the atlas copy of resources/Icons/speed. The field's name and the file's
        /// name differ, so look the image up with this constant.
        /// </summary>
        public const string speedometerIcon = "speedometer";
        ObjectHandle<STexture> mirror_left;
        ObjectHandle<STexture> mirror_right;
        ObjectHandle<STexture> share;
        ObjectHandle<STexture> patreonLogo;
        public const string patreonName = "patreon";

        /// <summary>
        /// Stays unassigned until BuildTextureSkins runs. It is built from a fixed region of
        /// CloudBackgroundTexture, not from the default skin sheet.
        /// </summary>
        public ObjectHandle<SkinLayoutElement> CloudBackgound { get; private set; }

        /// <summary>
        /// These panels are set only by BuildTextureSkins, through their private setters. The six
        /// panels assigned there are all cut from the PocketDev_DefualtSkin texture.
        /// </summary>
        public ObjectHandle<SkinLayoutElement> DefaultWhitePanel { get; private set; }
        public ObjectHandle<SkinLayoutElement> WhiteDropShadow { get; private set; }
        public ObjectHandle<SkinLayoutElement> GrayTransparentPanel { get; private set; }
        public ObjectHandle<SkinLayoutElement> BottomTagPanel { get; private set; }
        public ObjectHandle<SkinLayoutElement> TopTagPanel { get; private set; }
        public ObjectHandle<SkinLayoutElement> GreyRoundedPanel { get; private set; }
        public ObjectHandle<SkinLayoutElement> GrayInsetPanel { get; private set; }
        public ObjectHandle<SkinLayoutElement> RoundEdgeWhitePanel { get; private set; }

        /// <summary>
        /// The handles have public setters, but the asset cache is given an atlas copy made at load
        /// time. Assigning a new texture to one of these properties afterwards does not change what
        /// its registered name returns.
        /// </summary>
        public ObjectHandle<STexture> UI_box { get; set; }
        //Sprite Tool Icons
        public ObjectHandle<STexture> sprTool_arrow { get; set; }
        public ObjectHandle<STexture> sprTool_back_arrow { get; set; }
        public ObjectHandle<STexture> sprTool_box { get; set; }
        public ObjectHandle<STexture> sprTool_brush { get; set; }
        public ObjectHandle<STexture> sprTool_brush1 { get; set; }
        public ObjectHandle<STexture> sprTool_brush2 { get; set; }
        public ObjectHandle<STexture> sprTool_brush3 { get; set; }
        public ObjectHandle<STexture> sprTool_brush4 { get; set; }
        public ObjectHandle<STexture> sprTool_bucket { get; set; }
        public ObjectHandle<STexture> sprTool_circle { get; set; }
        public ObjectHandle<STexture> sprTool_circle_border { get; set; }
        public ObjectHandle<STexture> sprTool_color_replace { get; set; }
        public ObjectHandle<STexture> sprTool_copy { get; set; }
        public ObjectHandle<STexture> sprTool_draw_line { get; set; }
        public ObjectHandle<STexture> sprTool_eraser { get; set; }
        public ObjectHandle<STexture> sprTool_eyeDrop { get; set; }
        public ObjectHandle<STexture> sprTool_tri { get; set; }
        public ObjectHandle<STexture> sprTool_move { get; set; }
        public ObjectHandle<STexture> sprTool_paste { get; set; }
        public ObjectHandle<STexture> sprTool_pencil { get; set; }
        public ObjectHandle<STexture> sprTool_redo { get; set; }
        public ObjectHandle<STexture> sprTool_cut { get; set; }
        public ObjectHandle<STexture> sprTool_select { get; set; }
        public ObjectHandle<STexture> sprTool_palette { get; set; }
        public ObjectHandle<STexture> sprTool_undo { get; set; }
        public ObjectHandle<STexture> sprTool_reflect { get; set; }
        public ObjectHandle<STexture> icon_gear { get; set; }
        public ObjectHandle<STexture> icon_saveDisk { get; set; }
        public ObjectHandle<STexture> icon_saveDiskCheck { get; set; }
        public ObjectHandle<STexture> icon_checkBoard { get; set; }
        public ObjectHandle<STexture> icon_checkboardicon { get; set; }

        /// <summary>
        /// Loaded from resources/Storefront/puncher. Its atlas copy is registered under
        /// puncherIconName, so the constant is the key to use for lookups.
        /// </summary>
        public ObjectHandle<STexture> puncherTexture { get; set; }

        //Tutorial Images
        public ObjectHandle<STexture> Tutorial_spriteEdit { get; set; }
        public ObjectHandle<STexture> Tutorial_LevelEdit { get; set; }

        //Level Tool
        public ObjectHandle<STexture> levelTool_layer1 { get; set; }
        public ObjectHandle<STexture> levelTool_layer2 { get; set; }
        public ObjectHandle<STexture> levelTool_layer3 { get; set; }

        //Nav tool
        public ObjectHandle<STexture> NavTool_exit_x { get; set; }
        public ObjectHandle<STexture> NavTool_exit_x_pressed { get; set; }
        public ObjectHandle<STexture> playButton { get; set; }

        //Game tool
        public ObjectHandle<STexture> goButton { get; set; }
        public ObjectHandle<STexture> icon_soundWave { get; set; }

        /// <summary>
        /// The level tool button keys mostly keep the field's "lvlTool_" prefix. The play button is
        /// the exception and is registered as "playGameButton".
        /// </summary>
        public ObjectHandle<STexture> lvlTool_pauseButton { get; set; }
        public ObjectHandle<STexture> lvlTool_playGameButton { get; set; }
        public ObjectHandle<STexture> lvlTool_moreButton { get; set; }
        public ObjectHandle<STexture> lvlTool_moreButton_open { get; set; }
        public ObjectHandle<STexture> lvlTool_newButton { get; set; }
        public ObjectHandle<STexture> lvlTool_quadButton { get; set; }
        
        /// <summary>
        /// Plus and minus each have a "_down" image as well: "icon_plus_down" and
        /// "icon_minus_down". That makes four separate atlas entries.
        /// </summary>
        public ObjectHandle<STexture> ToolIcon_iconPlus { get; set; }
        public ObjectHandle<STexture> ToolIcon_iconMinus { get; set; }
        public ObjectHandle<STexture> ToolIcon_dragHandle { get; set; }


        /// <summary>
        /// Store and editor icons loaded in BuildJustTextures. Each is registered as an atlas copy
        /// under a short key that usually differs from the property name, for example Ico_HorzBars
        /// under "bars".
        /// </summary>
        public ObjectHandle<STexture> Ico_coins { get; set; }
        public ObjectHandle<STexture> Ico_tokens { get; set; }
        public ObjectHandle<STexture> Ico_TV { get; set; }
        public ObjectHandle<STexture> Ico_HorzBars { get; set; }
        public ObjectHandle<STexture> Ico_VerticalArrows { get; set; }
        public ObjectHandle<STexture> Ico_background { get; set; }
        public ObjectHandle<STexture> Ico_levelDoor { get; set; }
        public ObjectHandle<STexture> Ico_spawner { get; set; }
        public ObjectHandle<STexture> Ico_manager { get; set; }
        public ObjectHandle<STexture> Ico_tower { get; set; }
        public ObjectHandle<STexture> Ico_waypoint { get; set; }

        public ObjectHandle<STexture> Ico_projectile { get; set; }

        /// <summary>
        /// The three monster icons are the only ones here whose keys keep the "Icon_" prefix, as in
        /// "Icon_flyingMonster". Lookups must include that prefix.
        /// </summary>
        public ObjectHandle<STexture> Icon_flyingMonster { get; set; }
        public ObjectHandle<STexture> Icon_fightingMonster { get; set; }
        public ObjectHandle<STexture> Icon_bossMonster { get; set; }


        public ObjectHandle<SkinLayoutElement> XButtonDarkBrown { get; private set; }
        public ObjectHandle<STexture> Ico_levels { get; set; }
        public ObjectHandle<STexture> Ico_key { get; set; }
        public ObjectHandle<STexture> Ico_health { get; set; }
        public ObjectHandle<STexture> Ico_speed { get; set; }
        public ObjectHandle<STexture> Ico_damage { get; set; }

        //Platform Test Icons
        public ObjectHandle<STexture> questionBox { get; set; }
        public ObjectHandle<STexture> Ico_gamepad { get; set; }

        /// <summary>
        /// The "wire" icons come from the Storefront content folder. They are registered as
        /// "playerWire", "slimeWire", "blockWire", "decorWire", "spikesWire" and "finishLineWire",
        /// and coinWireIconName covers the coin.
        /// </summary>
        public ObjectHandle<STexture> Ico_wire_player { get; set; }
        public ObjectHandle<STexture> Ico_wire_Monster { get; set; }
        public ObjectHandle<STexture> Ico_wire_Block { get; set; }
        public ObjectHandle<STexture> Ico_wire_Decor { get; set; }
        public ObjectHandle<STexture> Ico_wire_Spikes { get; set; }
        public ObjectHandle<STexture> Ico_wire_FinishLine { get; set; }
        public ObjectHandle<STexture> Ico_wire_Coin { get; set; }
        public ObjectHandle<STexture> Ico_discord { get; set; }
        public ObjectHandle<STexture> Ico_twitter { get; set; }
        public ObjectHandle<STexture> Ico_youtube { get; set; }

        /// <summary>
        /// The source sheet for every nine-slice panel in BuildTextureSkins. It is the only texture
        /// that is both copied into the atlas and saved to disk.
        /// </summary>
        public ObjectHandle<STexture> PocketDev_DefualtSkin { get; set; }

        /// <summary>
        /// The stray icon is saved to disk and registered as a texture under "strayIcon". The
        /// pocket icon is only copied into the atlas.
        /// </summary>
        public ObjectHandle<STexture> PocketDev_pocketIcon { get; set; }
        public ObjectHandle<STexture> PocketDev_strayIcon { get; set; }

        /// <summary>
        /// Private and assigned by BuildJustTextures. BuildTextureSkins reads this handle directly
        /// to cut the cloud background region, so it must be set before the skins are built.
        /// </summary>
        ObjectHandle<STexture> CloudBackgroundTexture { get; set; }
        ObjectHandle<STexture> CloudCLOUDSTexture { get; set; }
        ObjectHandle<STexture> CloudMOUNTAINSTexture { get; set; }
        ObjectHandle<STexture> LabWallsTexture { get; set; }
        ObjectHandle<STexture> deskTexture { get; set; }

        /// <summary>
        /// These are preview and sprite images. Each is registered as an atlas copy under a short
        /// key such as "block", "slime" or "rpg_image".
        /// </summary>
        public ObjectHandle<STexture> blockTexture { get; set; }
        public ObjectHandle<STexture> platformerImageTexture { get; set; }
        public ObjectHandle<STexture> RPGImageTexture { get; set; }
        public ObjectHandle<STexture> RPGDoneImageTexture { get; set; }
        public ObjectHandle<STexture> sportsImageTexture { get; set; }
        public ObjectHandle<STexture> runnerImageTexture { get; set; }
        public ObjectHandle<STexture> blankImageTexture { get; set; }
        public ObjectHandle<STexture> TDImageTexture { get; set; }
        public ObjectHandle<STexture> platformImageTexture { get; set; }
        public ObjectHandle<STexture> trashTexture { get; set; }
        public ObjectHandle<STexture> uiEditIcon { get; set; }
        public ObjectHandle<STexture> icon_mute { get; set; }
        public ObjectHandle<STexture> audioCheckmark { get; set; }
        public ObjectHandle<STexture> icon_defaultcheckmark { get; set; }
        /// <summary>
        /// These handles have private setters, so only this class can assign them. Each is assigned
        /// once by BuildJustTextures.
        /// </summary>
        public ObjectHandle<STexture> Ico_objectOverview { get; private set; }
        public ObjectHandle<STexture> backArrow_pressed { get; private set; }
        
        /// <summary>
        /// The game icons are registered under short lowercase keys, for example "priceofwar",
        /// "bouncer" and "swapper". The exception is Icon_smoky, whose key is smokyavocadoIconName.
        /// </summary>
        public ObjectHandle<STexture> Icon_priceOfWar { get; private set; }
        public ObjectHandle<STexture> Icon_smoky { get; private set; }
        public ObjectHandle<STexture> Icon_cardanis { get; private set; }
        public ObjectHandle<STexture> Icon_bouncer { get; private set; }
        public ObjectHandle<STexture> Icon_swapper { get; private set; }
        public ObjectHandle<STexture> Icon_puzzle_block { get; private set; }

        /// <summary>
        /// Together with the private Icon_sciRun_1, these make four separate atlas images keyed
        /// "sci_run_1" to "sci_run_4". No sequence is built from them here.
        /// </summary>
        public ObjectHandle<STexture> Icon_sciRun_2 { get; private set; }
        public ObjectHandle<STexture> Icon_sciRun_3 { get; private set; }
        public ObjectHandle<STexture> Icon_sciRun_4 { get; private set; }
        public ObjectHandle<STexture> Folder_texture { get; private set; }

        /// <summary>
        /// Each of these is registered under a lowercase or camelCase key derived from its file
        /// name. For example, Icon_Checkpoint uses "checkpoint" and Icon_MusicNote uses
        /// "musicNote".
        /// </summary>
        public ObjectHandle<STexture> Icon_Checkpoint { get; private set; }
        public ObjectHandle<STexture> Icon_Portal { get; private set; }
        public ObjectHandle<STexture> Icon_cowcow { get; private set; }
        public ObjectHandle<STexture> ToolIcon_iconPlus_down { get; private set; }
        public ObjectHandle<STexture> ToolIcon_iconMinus_down { get; private set; }
        public ObjectHandle<STexture> Icon_Camera { get; private set; }
        public ObjectHandle<STexture> Icon_Music { get; private set; }
        public ObjectHandle<STexture> Ico_TV_off { get; private set; }
        public ObjectHandle<STexture> Icon_MusicNote { get; private set; }
        public ObjectHandle<STexture> Icon_star { get; private set; }
        public ObjectHandle<STexture> Icon_SlamMonster { get; private set; }
        public ObjectHandle<STexture> Icon_Gem { get; private set; }
        public ObjectHandle<STexture> icon_knock { get; private set; }
        public ObjectHandle<STexture> icon_explosion { get; private set; }
        public ObjectHandle<STexture> icon_laser { get; private set; }
        public ObjectHandle<STexture> icon_jump { get; private set; }
        public ObjectHandle<STexture> Icon_star_Empty { get; private set; }
        public ObjectHandle<STexture> Ico_wire_Reddit { get; private set; }

        /// <summary>
        /// The constructor resolves the systems but loads nothing. Until BuildJustTextures runs,
        /// every texture handle and skin property is unassigned.
        /// </summary>
        public DefaultTextureSkinBuilder(ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;
            // The asset factory system supplies the TextureFactory that BuildJustTextures uses to
            // read every image from content.
            assetFactorySystem = systemProvider.GetSystem<IAssetFactorySystem>();
            serializationSystem = systemProvider.GetSystem<ISerializationSystem>();
            // The asset cache is used for three things: registering special names, saving
            // standalone textures to disk, and wrapping skin elements in handles.
            assetCacheSystem = systemProvider.GetSystem<IAssetCacheSystem>();
            // The editor tools system is used only to reach the SpriteAtlasTool. The tool is
            // stored so that each AddTextureToUIAtlas call goes to the same atlas.
            spriteAtlasTool = systemProvider.GetSystem<IEditorToolsSystem>().GetToolWithStateForGame<SpriteAtlasTool>();
        }

        /// <summary>
        /// Loads every UI image in a fixed order. Each block is independent: it creates a texture,
        /// either copies it into the atlas or saves it to disk, and registers a name for it. A
        /// block depends on no earlier block, so reordering blocks only changes the order in which
        /// atlas images are created. Each call loads all the textures again and creates a new atlas
        /// image for each one.
        /// </summary>
        public void BuildJustTextures()
        {
            //start storing all textures loaded into a big sprite atlas
            spriteAtlasTool.PauseAssetSaving();
            // The factory is fetched per call rather than stored, and is used for every
            // CreateTextureFromContent below.
            TextureFactory textureFactory = assetFactorySystem.AssetFactory<TextureFactory>();
            // Used only to build disk locations for the textures that are saved instead of packed.
            // CreateAssetFileLocation<STexture> takes the same name that is later registered.
            IFilePathSystem filePath = systemProvider.GetSystem<IFilePathSystem>();

            // Point filtering samples the nearest texel, so small pixel-art icons keep hard edges
            // when the UI scales them. Clamp keeps coordinates past the border on the edge texel
            // instead of wrapping to the opposite side. Nearly every texture in this method uses
            // this key.
            TextureSamplerKey textureClampSampler = new TextureSamplerKey(TextureFilter.Point, TextureAddressMode.Clamp);//sampler state 
            // Linear filtering blends neighbouring texels, which smooths a picture when it is
            // scaled. In this method, this key is used only for the sprite editing tutorial image.
            TextureSamplerKey defualtImageSamplerKey = new TextureSamplerKey(TextureFilter.Linear, TextureAddressMode.Clamp);//sampler state 
            //exit buttons
            NavTool_exit_x = textureFactory.CreateTextureFromContent("resources/exit_x", textureClampSampler);
            ObjectHandle<SpriteImage> navTool_exit_x_atlas = AddTextureToUIAtlas(NavTool_exit_x.Ref, NavTool_exit_x.Ref.Width, NavTool_exit_x.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("navTool_exit", navTool_exit_x_atlas);
            
            // The pressed state is a separate content file with its own atlas image and key, so
            // nothing here links it to the normal exit image.
            NavTool_exit_x_pressed = textureFactory.CreateTextureFromContent("resources/exit_x_pressed", textureClampSampler);
            ObjectHandle<SpriteImage> navTool_exit_x_pressed_atlas = AddTextureToUIAtlas(NavTool_exit_x_pressed.Ref, NavTool_exit_x_pressed.Ref.Width, NavTool_exit_x_pressed.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("navTool_exit_pressed", navTool_exit_x_pressed_atlas);
            
            // This block uses the public constant rather than a literal, so callers and this
            // registration stay in step if the key ever changes.
            goButtonPressed = textureFactory.CreateTextureFromContent("resources/goButtonPressed", textureClampSampler);
            ObjectHandle<SpriteImage> goButtonPressed_atlas = AddTextureToUIAtlas(goButtonPressed.Ref, goButtonPressed.Ref.Width, goButtonPressed.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset(goButtonPressedName, goButtonPressed_atlas);
            
            // The goButton property is public and settable. The atlas copy registered under
            // goButtonName was taken here and does not follow later assignments to the property.
            goButton = textureFactory.CreateTextureFromContent("resources/goButton", textureClampSampler);
            ObjectHandle<SpriteImage> goButton_atlas = AddTextureToUIAtlas(goButton.Ref, goButton.Ref.Width, goButton.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset(goButtonName, goButton_atlas);
            
            //UI tools
            gamesButton = textureFactory.CreateTextureFromContent("resources/Icons/gamesButton", textureClampSampler);
            ObjectHandle<SpriteImage> gamesButton_atlas = AddTextureToUIAtlas(gamesButton.Ref, gamesButton.Ref.Width, gamesButton.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("gamesButton", gamesButton_atlas);
            
            // Both community images are registered under the public constants, so screens that
            // swap between them can use CommunityButtonName and CommunityButtonNewName.
            communityButton = textureFactory.CreateTextureFromContent("resources/Icons/communityButton", textureClampSampler);
            ObjectHandle<SpriteImage> communityButton_atlas = AddTextureToUIAtlas(communityButton.Ref, communityButton.Ref.Width, communityButton.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset(CommunityButtonName, communityButton_atlas);
            
            communityButtonNew = textureFactory.CreateTextureFromContent("resources/Icons/communityButton_new", textureClampSampler);
            ObjectHandle<SpriteImage> communityButtonNew_atlas = AddTextureToUIAtlas(communityButtonNew.Ref, communityButtonNew.Ref.Width, communityButtonNew.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset(CommunityButtonNewName, communityButtonNew_atlas);
            
            arcadeButton = textureFactory.CreateTextureFromContent("resources/Icons/communityButton_pressed", textureClampSampler);
            ObjectHandle<SpriteImage> arcadeButton_atlas = AddTextureToUIAtlas(arcadeButton.Ref, arcadeButton.Ref.Width, arcadeButton.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("communityButtonPressed", arcadeButton_atlas);
           
            // The only image read from resources/playButton. Its atlas copy is registered under
            // the same name as the file.
            playButton = textureFactory.CreateTextureFromContent("resources/playButton", textureClampSampler);
            ObjectHandle<SpriteImage> playButton_atlas = AddTextureToUIAtlas(playButton.Ref, playButton.Ref.Width, playButton.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("playButton", playButton_atlas);
            
            // The field is named pictureImage, but the image is registered as "picture", which is
            // the file's own name.
            pictureImage = textureFactory.CreateTextureFromContent("resources/Icons/picture", textureClampSampler);
            ObjectHandle<SpriteImage> picture_atlas = AddTextureToUIAtlas(pictureImage.Ref, pictureImage.Ref.Width, pictureImage.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("picture", picture_atlas);


            // The file is called "rename", but the key is "lvlTool_editText". Look it up by that
            // key, not by the file name.
            lvlTool_editText = textureFactory.CreateTextureFromContent("resources/Icons/rename", textureClampSampler);
            ObjectHandle<SpriteImage> lvlTool_editText_atlas = AddTextureToUIAtlas(lvlTool_editText.Ref, lvlTool_editText.Ref.Width, lvlTool_editText.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("lvlTool_editText", lvlTool_editText_atlas);
            
            // There are two distinct checkmark images. "default_checkmark" is read from
            // default_checkmark and "audioCheckmark" is read from checkmark, so the keys do not
            // follow the file names the same way.
            icon_defaultcheckmark = textureFactory.CreateTextureFromContent("resources/Icons/default_checkmark", textureClampSampler);
            ObjectHandle<SpriteImage> default_checkmark_atlas = AddTextureToUIAtlas(icon_defaultcheckmark.Ref, icon_defaultcheckmark.Ref.Width, icon_defaultcheckmark.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("default_checkmark", default_checkmark_atlas);
            
            audioCheckmark = textureFactory.CreateTextureFromContent("resources/Icons/checkmark", textureClampSampler);
            ObjectHandle<SpriteImage> audioCheckmark_atlas = AddTextureToUIAtlas(audioCheckmark.Ref, audioCheckmark.Ref.Width, audioCheckmark.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("audioCheckmark", audioCheckmark_atlas);
            
            // The mute image and the sound wave image are registered under lowercase keys:
            // "muteicon" and "soundwave".
            icon_mute = textureFactory.CreateTextureFromContent("resources/Icons/muteicon", textureClampSampler);
            ObjectHandle<SpriteImage> icon_mute_atlas = AddTextureToUIAtlas(icon_mute.Ref, icon_mute.Ref.Width, icon_mute.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("muteicon", icon_mute_atlas);
            
            icon_soundWave = textureFactory.CreateTextureFromContent("resources/Icons/soundWave", textureClampSampler);
            ObjectHandle<SpriteImage> icon_soundWave_atlas = AddTextureToUIAtlas(icon_soundWave.Ref, icon_soundWave.Ref.Width, icon_soundWave.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("soundwave", icon_soundWave_atlas);
           
            // The four effect icons (laser, explosion, knock, jump) are read from resources/Icons.
            // Each is registered under its bare file name.
            icon_laser = textureFactory.CreateTextureFromContent("resources/Icons/laser", textureClampSampler);
            ObjectHandle<SpriteImage> icon_laser_atlas = AddTextureToUIAtlas(icon_laser.Ref, icon_laser.Ref.Width, icon_laser.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("laser", icon_laser_atlas);
            
            icon_explosion = textureFactory.CreateTextureFromContent("resources/Icons/explosion", textureClampSampler);
            ObjectHandle<SpriteImage> icon_explosion_atlas = AddTextureToUIAtlas(icon_explosion.Ref, icon_explosion.Ref.Width, icon_explosion.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("explosion", icon_explosion_atlas);
            
            icon_knock = textureFactory.CreateTextureFromContent("resources/Icons/knock", textureClampSampler);
            ObjectHandle<SpriteImage> icon_knock_atlas = AddTextureToUIAtlas(icon_knock.Ref, icon_knock.Ref.Width, icon_knock.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("knock", icon_knock_atlas);
            
            icon_jump = textureFactory.CreateTextureFromContent("resources/Icons/jump", textureClampSampler);
            ObjectHandle<SpriteImage> icon_jump_atlas = AddTextureToUIAtlas(icon_jump.Ref, icon_jump.Ref.Width, icon_jump.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("jump", icon_jump_atlas);

            // The only level tool button whose key drops the "lvlTool_" prefix. Readers must ask
            // for "playGameButton".
            lvlTool_playGameButton = textureFactory.CreateTextureFromContent("resources/Icons/playGameButton", textureClampSampler);
            ObjectHandle<SpriteImage> lvlTool_playGameButton_atlas = AddTextureToUIAtlas(lvlTool_playGameButton.Ref, lvlTool_playGameButton.Ref.Width, lvlTool_playGameButton.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("playGameButton", lvlTool_playGameButton_atlas);
            
            // Read from the content root, resources/pause, not from resources/Icons like its
            // neighbours, but registered with the "lvlTool_" prefix.
            lvlTool_pauseButton = textureFactory.CreateTextureFromContent("resources/pause", textureClampSampler);
            ObjectHandle<SpriteImage> lvlTool_pauseButton_atlas = AddTextureToUIAtlas(lvlTool_pauseButton.Ref, lvlTool_pauseButton.Ref.Width, lvlTool_pauseButton.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("lvlTool_pauseButton", lvlTool_pauseButton_atlas);
            
            lvlTool_moreButton = textureFactory.CreateTextureFromContent("resources/moreButton", textureClampSampler);
            ObjectHandle<SpriteImage> lvlTool_moreButton_atlas = AddTextureToUIAtlas(lvlTool_moreButton.Ref, lvlTool_moreButton.Ref.Width, lvlTool_moreButton.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("lvlTool_moreButton", lvlTool_moreButton_atlas);
            
            // The "more" button has a closed image and an open image, registered as
            // "lvlTool_moreButton" and "lvlTool_moreButton_open".
            lvlTool_moreButton_open = textureFactory.CreateTextureFromContent("resources/moreButton_open", textureClampSampler);
            ObjectHandle<SpriteImage> lvlTool_moreButton_open_atlas = AddTextureToUIAtlas(lvlTool_moreButton_open.Ref, lvlTool_moreButton_open.Ref.Width, lvlTool_moreButton_open.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("lvlTool_moreButton_open", lvlTool_moreButton_open_atlas);
            
            lvlTool_newButton = textureFactory.CreateTextureFromContent("resources/newButton", textureClampSampler);
            ObjectHandle<SpriteImage> lvlTool_newButton_atlas = AddTextureToUIAtlas(lvlTool_newButton.Ref, lvlTool_newButton.Ref.Width, lvlTool_newButton.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("lvlTool_newButton", lvlTool_newButton_atlas);
            
            // The pressed image of the new button is kept in a private field and registered as
            // "lvlTool_newButton_pressed", next to the plain "lvlTool_newButton".
            lvlTool_newButton_pressed = textureFactory.CreateTextureFromContent("resources/newButton_pressed", textureClampSampler);
            ObjectHandle<SpriteImage> lvlTool_newButton_pressed_atlas = AddTextureToUIAtlas(lvlTool_newButton_pressed.Ref, lvlTool_newButton_pressed.Ref.Width, lvlTool_newButton_pressed.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("lvlTool_newButton_pressed", lvlTool_newButton_pressed_atlas);
            
            ToolIcon_iconPlus = textureFactory.CreateTextureFromContent("resources/Icons/icon_plus", textureClampSampler);
            ObjectHandle<SpriteImage> icon_plus_atlas = AddTextureToUIAtlas(ToolIcon_iconPlus.Ref, ToolIcon_iconPlus.Ref.Width, ToolIcon_iconPlus.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("icon_plus", icon_plus_atlas);
            
            // The "_down" images follow their plain versions and are stored in private-set
            // properties, while the plain versions have public setters.
            ToolIcon_iconPlus_down = textureFactory.CreateTextureFromContent("resources/Icons/icon_plus_down", textureClampSampler);
            ObjectHandle<SpriteImage> ToolIcon_iconPlus_down_atlas = AddTextureToUIAtlas(ToolIcon_iconPlus_down.Ref, ToolIcon_iconPlus_down.Ref.Width, ToolIcon_iconPlus_down.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("icon_plus_down", ToolIcon_iconPlus_down_atlas);
            
            ToolIcon_iconMinus = textureFactory.CreateTextureFromContent("resources/Icons/icon_minus", textureClampSampler);
            ObjectHandle<SpriteImage> icon_minus_atlas = AddTextureToUIAtlas(ToolIcon_iconMinus.Ref, ToolIcon_iconMinus.Ref.Width, ToolIcon_iconMinus.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("icon_minus", icon_minus_atlas);
            
            ToolIcon_iconMinus_down = textureFactory.CreateTextureFromContent("resources/Icons/icon_minus_down", textureClampSampler);
            ObjectHandle<SpriteImage> ToolIcon_iconMinus_down_atlas = AddTextureToUIAtlas(ToolIcon_iconMinus_down.Ref, ToolIcon_iconMinus_down.Ref.Width, ToolIcon_iconMinus_down.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("icon_minus_down", ToolIcon_iconMinus_down_atlas);

            // This texture is held only in a local variable, so after the method returns it can be
            // reached only through the "Pocket_StoreStatus_Icons" name in the cache. The file
            // location uses the same string, so the disk file and the key share one name.
            ObjectHandle<STexture> Pocket_StoreStatus_Icons = textureFactory.CreateTextureFromContent("resources/Icons/Pocket_StoreStatus_Icons", textureClampSampler);
            // The texture is saved to disk instead of being copied into the atlas, so the handle
            // registered below is the STexture itself.
            assetCacheSystem.SaveAssetToDisk(Pocket_StoreStatus_Icons, filePath.CreateAssetFileLocation<STexture>("Pocket_StoreStatus_Icons"));
            assetCacheSystem.RegisterSpecialNameForAsset("Pocket_StoreStatus_Icons", Pocket_StoreStatus_Icons);


            // The drag handle icon is read from resources/squareOutline and registered as
            // "icon_dragHandle". Neither the file name nor the property name matches the key.
            ToolIcon_dragHandle = textureFactory.CreateTextureFromContent("resources/squareOutline", textureClampSampler);
            ObjectHandle<SpriteImage> dragHandle_atlas = AddTextureToUIAtlas(ToolIcon_dragHandle.Ref, ToolIcon_dragHandle.Ref.Width, ToolIcon_dragHandle.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("icon_dragHandle", dragHandle_atlas);
            
            // The four-way button is read from resources/Icons/quadDirectionButton and registered
            // as "lvlTool_quadButton".
            lvlTool_quadButton = textureFactory.CreateTextureFromContent("resources/Icons/quadDirectionButton", textureClampSampler);
            ObjectHandle<SpriteImage> lvlTool_quadButton_atlas = AddTextureToUIAtlas(lvlTool_quadButton.Ref, lvlTool_quadButton.Ref.Width, lvlTool_quadButton.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("lvlTool_quadButton", lvlTool_quadButton_atlas);
            
            //buttons
            questionBox = textureFactory.CreateTextureFromContent("resources/Icons/heart", textureClampSampler);
            ObjectHandle<SpriteImage> question_atlas = AddTextureToUIAtlas(questionBox.Ref, questionBox.Ref.Width, questionBox.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("question", question_atlas);
            
            // The key comes from magnifiyingGlassName, whose value is "gamepad", so this image can
            // be found by the literal string too.
            Ico_gamepad = textureFactory.CreateTextureFromContent("resources/Icons/gamepad", textureClampSampler);
            ObjectHandle<SpriteImage> Ico_gamepad_atlas = AddTextureToUIAtlas(Ico_gamepad.Ref, Ico_gamepad.Ref.Width, Ico_gamepad.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset(magnifiyingGlassName, Ico_gamepad_atlas);


            //sample tutorial images
            Tutorial_spriteEdit = textureFactory.CreateTextureFromContent("resources/tutorialImages/spriteEditImage", defualtImageSamplerKey);
            assetCacheSystem.SaveAssetToDisk(Tutorial_spriteEdit, filePath.CreateAssetFileLocation<STexture>("tutSpriteImage"));
            assetCacheSystem.RegisterSpecialNameForAsset("tutSpriteImage", Tutorial_spriteEdit);

            // Also saved to disk and registered as a texture. This one is read with the
            // point/clamp sampler.
            Tutorial_LevelEdit = textureFactory.CreateTextureFromContent("resources/tutorialImages/levelEditImage", textureClampSampler);
            assetCacheSystem.SaveAssetToDisk(Tutorial_LevelEdit, filePath.CreateAssetFileLocation<STexture>("tutLevelEdit"));
            assetCacheSystem.RegisterSpecialNameForAsset("tutLevelEdit", Tutorial_LevelEdit);


            //grass backgrounds
            topRight = textureFactory.CreateTextureFromContent("resources/backgrounds/grass_top_right", textureClampSampler);
            ObjectHandle<SpriteImage> topRight_atlas = AddTextureToUIAtlas(topRight.Ref, topRight.Ref.Width, topRight.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("topRightGrass", topRight_atlas);
            
            topMiddle = textureFactory.CreateTextureFromContent("resources/backgrounds/grass_top_middle", textureClampSampler);
            ObjectHandle<SpriteImage> topMiddle_atlas = AddTextureToUIAtlas(topMiddle.Ref, topMiddle.Ref.Width, topMiddle.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("topMiddleGrass", topMiddle_atlas);
            
            topLeft = textureFactory.CreateTextureFromContent("resources/backgrounds/grass_top_left", textureClampSampler);
            ObjectHandle<SpriteImage> topLeft_atlas = AddTextureToUIAtlas(topLeft.Ref, topLeft.Ref.Width, topLeft.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("topLeftGrass", topLeft_atlas);
            
            middleRight = textureFactory.CreateTextureFromContent("resources/backgrounds/grass_middle_right", textureClampSampler);
            ObjectHandle<SpriteImage> middleRight_atlas = AddTextureToUIAtlas(middleRight.Ref, middleRight.Ref.Width, middleRight.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("middleRightGrass", middleRight_atlas);
            
            middleMiddle = textureFactory.CreateTextureFromContent("resources/backgrounds/grass_middle_middle", textureClampSampler);
            ObjectHandle<SpriteImage> middleMiddle_atlas = AddTextureToUIAtlas(middleMiddle.Ref, middleMiddle.Ref.Width, middleMiddle.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("middleMiddleGrass", middleMiddle_atlas);
            
            middleLeft = textureFactory.CreateTextureFromContent("resources/backgrounds/grass_middle_left", textureClampSampler);
            ObjectHandle<SpriteImage> middleLeft_atlas = AddTextureToUIAtlas(middleLeft.Ref, middleLeft.Ref.Width, middleLeft.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("middleLeftGrass", middleLeft_atlas);
            
            bottomRight = textureFactory.CreateTextureFromContent("resources/backgrounds/grass_bottom_right", textureClampSampler);
            ObjectHandle<SpriteImage> bottomRight_atlas = AddTextureToUIAtlas(bottomRight.Ref, bottomRight.Ref.Width, bottomRight.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("bottomRightGrass", bottomRight_atlas);
            
            bottomMiddle = textureFactory.CreateTextureFromContent("resources/backgrounds/grass_bottom_middle", textureClampSampler);
            ObjectHandle<SpriteImage> bottomMiddle_atlas = AddTextureToUIAtlas(bottomMiddle.Ref, bottomMiddle.Ref.Width, bottomMiddle.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("bottomMiddleGrass", bottomMiddle_atlas);
            
            bottomLeft = textureFactory.CreateTextureFromContent("resources/backgrounds/grass_bottom_left", textureClampSampler);
            ObjectHandle<SpriteImage> bottomLeft_atlas = AddTextureToUIAtlas(bottomLeft.Ref, bottomLeft.Ref.Width, bottomLeft.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("bottomLeftGrass", bottomLeft_atlas);
            

            //tools
            sprTool_arrow = textureFactory.CreateTextureFromContent("resources/arrow", textureClampSampler);
            ObjectHandle<SpriteImage> arrow_atlas = AddTextureToUIAtlas(sprTool_arrow.Ref, sprTool_arrow.Ref.Width, sprTool_arrow.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset(arrow_spriteEditor, arrow_atlas);
            
            // The pressed back arrow is loaded before the plain one. The blocks don't depend on
            // each other, so only the order of atlas image creation reflects this.
            backArrow_pressed = textureFactory.CreateTextureFromContent("resources/back_arrow_pressed", textureClampSampler);
            ObjectHandle<SpriteImage> backArrow_pressed_atlas = AddTextureToUIAtlas(backArrow_pressed.Ref, backArrow_pressed.Ref.Width, backArrow_pressed.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("sprTool_back_arrow_pressed", backArrow_pressed_atlas);
            
            sprTool_back_arrow = textureFactory.CreateTextureFromContent("resources/back_arrow", textureClampSampler);
            ObjectHandle<SpriteImage> back_arrow_atlas = AddTextureToUIAtlas(sprTool_back_arrow.Ref, sprTool_back_arrow.Ref.Width, sprTool_back_arrow.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("sprTool_back_arrow", back_arrow_atlas);
            
            // The white square from resources/Icons/white_square is packed and registered as
            // "UI_box".
            UI_box = textureFactory.CreateTextureFromContent("resources/Icons/white_square", textureClampSampler);
            ObjectHandle<SpriteImage> ui_box_atlas = AddTextureToUIAtlas(UI_box.Ref, UI_box.Ref.Width, UI_box.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("UI_box", ui_box_atlas);
            
            // The four brush option images come from brush_opt_1 to brush_opt_4. They are keyed
            // "sprTool_brush1" to "sprTool_brush4", which is separate from the main
            // "sprTool_brush" icon further down.
            sprTool_brush1 = textureFactory.CreateTextureFromContent("resources/Icons/brush_opt_1", textureClampSampler);
            ObjectHandle<SpriteImage> brush_opt_1_atlas = AddTextureToUIAtlas(sprTool_brush1.Ref, sprTool_brush1.Ref.Width, sprTool_brush1.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("sprTool_brush1", brush_opt_1_atlas);
            
            sprTool_brush2 = textureFactory.CreateTextureFromContent("resources/Icons/brush_opt_2", textureClampSampler);
            ObjectHandle<SpriteImage> brush_opt_2_atlas = AddTextureToUIAtlas(sprTool_brush2.Ref, sprTool_brush2.Ref.Width, sprTool_brush2.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("sprTool_brush2", brush_opt_2_atlas);
            
            sprTool_brush3 = textureFactory.CreateTextureFromContent("resources/Icons/brush_opt_3", textureClampSampler);
            ObjectHandle<SpriteImage> brush_opt_3_atlas = AddTextureToUIAtlas(sprTool_brush3.Ref, sprTool_brush3.Ref.Width, sprTool_brush3.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("sprTool_brush3", brush_opt_3_atlas);
            
            sprTool_brush4 = textureFactory.CreateTextureFromContent("resources/Icons/brush_opt_4", textureClampSampler);
            ObjectHandle<SpriteImage> brush_opt_4_atlas = AddTextureToUIAtlas(sprTool_brush4.Ref, sprTool_brush4.Ref.Width, sprTool_brush4.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("sprTool_brush4", brush_opt_4_atlas);
            
            sprTool_brush = textureFactory.CreateTextureFromContent("resources/brush", textureClampSampler);
            ObjectHandle<SpriteImage> brush_atlas = AddTextureToUIAtlas(sprTool_brush.Ref, sprTool_brush.Ref.Width, sprTool_brush.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("sprTool_brush", brush_atlas);
            
            sprTool_bucket = textureFactory.CreateTextureFromContent("resources/bucket", textureClampSampler);
            ObjectHandle<SpriteImage> bucket_atlas = AddTextureToUIAtlas(sprTool_bucket.Ref, sprTool_bucket.Ref.Width, sprTool_bucket.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("sprTool_bucket", bucket_atlas);
            
            sprTool_circle = textureFactory.CreateTextureFromContent("resources/circle", textureClampSampler);
            ObjectHandle<SpriteImage> circle_atlas = AddTextureToUIAtlas(sprTool_circle.Ref, sprTool_circle.Ref.Width, sprTool_circle.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("sprTool_circle", circle_atlas);
            
            sprTool_circle_border = textureFactory.CreateTextureFromContent("resources/circle_border", textureClampSampler);
            ObjectHandle<SpriteImage> circle_border_atlas = AddTextureToUIAtlas(sprTool_circle_border.Ref, sprTool_circle_border.Ref.Width, sprTool_circle_border.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("sprTool_circle_border", circle_border_atlas);
            
            sprTool_color_replace = textureFactory.CreateTextureFromContent("resources/color_replace", textureClampSampler);
            ObjectHandle<SpriteImage> color_replace_atlas = AddTextureToUIAtlas(sprTool_color_replace.Ref, sprTool_color_replace.Ref.Width, sprTool_color_replace.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("sprTool_color_replace", color_replace_atlas);
            
            sprTool_copy = textureFactory.CreateTextureFromContent("resources/copy", textureClampSampler);
            ObjectHandle<SpriteImage> copy_atlas = AddTextureToUIAtlas(sprTool_copy.Ref, sprTool_copy.Ref.Width, sprTool_copy.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("sprTool_copy", copy_atlas);
            
            sprTool_draw_line = textureFactory.CreateTextureFromContent("resources/draw_line", textureClampSampler);
            ObjectHandle<SpriteImage> draw_line_atlas = AddTextureToUIAtlas(sprTool_draw_line.Ref, sprTool_draw_line.Ref.Width, sprTool_draw_line.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("sprTool_draw_line", draw_line_atlas);
            
            sprTool_box = textureFactory.CreateTextureFromContent("resources/box", textureClampSampler);
            ObjectHandle<SpriteImage> box_atlas = AddTextureToUIAtlas(sprTool_box.Ref, sprTool_box.Ref.Width, sprTool_box.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("sprTool_box", box_atlas);
            
            // The file is "erase", but the key is "sprTool_eraser", matching the property rather
            // than the file.
            sprTool_eraser = textureFactory.CreateTextureFromContent("resources/erase", textureClampSampler);
            ObjectHandle<SpriteImage> erase_atlas = AddTextureToUIAtlas(sprTool_eraser.Ref, sprTool_eraser.Ref.Width, sprTool_eraser.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("sprTool_eraser", erase_atlas);
            
            // The key "sprTool_eyedrop" is all lowercase after the prefix, while the property is
            // sprTool_eyeDrop. String lookups must use the lowercase form.
            sprTool_eyeDrop = textureFactory.CreateTextureFromContent("resources/eyedrop", textureClampSampler);
            ObjectHandle<SpriteImage> sprTool_eyedrop_atlas = AddTextureToUIAtlas(sprTool_eyeDrop.Ref, sprTool_eyeDrop.Ref.Width, sprTool_eyeDrop.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("sprTool_eyedrop", sprTool_eyedrop_atlas);
            
            // The two mirror images are private and registered under their file names,
            // "mirror_left" and "mirror_right", without the "sprTool_" prefix.
            mirror_left = textureFactory.CreateTextureFromContent("resources/mirror_left", textureClampSampler);
            ObjectHandle<SpriteImage> mirror_left_atlas = AddTextureToUIAtlas(mirror_left.Ref, mirror_left.Ref.Width, mirror_left.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("mirror_left", mirror_left_atlas);
            
            mirror_right = textureFactory.CreateTextureFromContent("resources/mirror_right", textureClampSampler);
            ObjectHandle<SpriteImage> mirror_right_atlas = AddTextureToUIAtlas(mirror_right.Ref, mirror_right.Ref.Width, mirror_right.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("mirror_right", mirror_right_atlas);
            
            // The image read from resources/mirror is registered as "sprTool_tri". The one read
            // from mirror_up, next, is registered as "sprTool_tri_up".
            sprTool_tri = textureFactory.CreateTextureFromContent("resources/mirror", textureClampSampler);
            ObjectHandle<SpriteImage> mirror_atlas = AddTextureToUIAtlas(sprTool_tri.Ref, sprTool_tri.Ref.Width, sprTool_tri.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("sprTool_tri", mirror_atlas);
            
            sprTool_triUp = textureFactory.CreateTextureFromContent("resources/mirror_up", textureClampSampler);
            ObjectHandle<SpriteImage> mirror_up_atlas = AddTextureToUIAtlas(sprTool_triUp.Ref, sprTool_triUp.Ref.Width, sprTool_triUp.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("sprTool_tri_up", mirror_up_atlas);
            
           
            // The profile background and its mask are separate atlas images, keyed
            // "profile_background" and "profile_background_mask". Nothing here combines them.
            profile_background = textureFactory.CreateTextureFromContent("resources/profile_background", textureClampSampler);
            ObjectHandle<SpriteImage> profile_background_atlas = AddTextureToUIAtlas(profile_background.Ref, profile_background.Ref.Width, profile_background.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("profile_background", profile_background_atlas);
            
            // The empty and full images are kept as two atlas entries, "connect_empty" and
            // "connect_full", so either can be fetched by name.
            connect_empty = textureFactory.CreateTextureFromContent("resources/connect_empty", textureClampSampler);
            ObjectHandle<SpriteImage> connect_atlas = AddTextureToUIAtlas(connect_empty.Ref, connect_empty.Ref.Width, connect_empty.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("connect_empty", connect_atlas);

            connect_full = textureFactory.CreateTextureFromContent("resources/connect_full", textureClampSampler);
            ObjectHandle<SpriteImage> connect_full_atlas = AddTextureToUIAtlas(connect_full.Ref, connect_full.Ref.Width, connect_full.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("connect_full", connect_full_atlas);

            profile_background_mask = textureFactory.CreateTextureFromContent("resources/profile_background_mask", textureClampSampler);
            ObjectHandle<SpriteImage> profile_background_mask_atlas = AddTextureToUIAtlas(profile_background_mask.Ref, profile_background_mask.Ref.Width, profile_background_mask.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("profile_background_mask", profile_background_mask_atlas);
            
            // Read from resources/move and keyed "sprTool_move".
            sprTool_move = textureFactory.CreateTextureFromContent("resources/move", textureClampSampler);
            ObjectHandle<SpriteImage> move_atlas = AddTextureToUIAtlas(sprTool_move.Ref, sprTool_move.Ref.Width, sprTool_move.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("sprTool_move", move_atlas);
            
            speedometer = textureFactory.CreateTextureFromContent("resources/Icons/speed", textureClampSampler);
            ObjectHandle<SpriteImage> speedometer_atlas = AddTextureToUIAtlas(speedometer.Ref, speedometer.Ref.Width, speedometer.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset(speedometerIcon, speedometer_atlas);
            
            // The clock icon is packed and keyed by its file name, "clock".
            clock = textureFactory.CreateTextureFromContent("resources/Icons/clock", textureClampSampler);
            ObjectHandle<SpriteImage> clock_atlas = AddTextureToUIAtlas(clock.Ref, clock.Ref.Width, clock.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("clock", clock_atlas);
            
            sprTool_paste = textureFactory.CreateTextureFromContent("resources/paste", textureClampSampler);
            ObjectHandle<SpriteImage> paste_atlas = AddTextureToUIAtlas(sprTool_paste.Ref, sprTool_paste.Ref.Width, sprTool_paste.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("sprTool_paste", paste_atlas);
            
            sprTool_pencil = textureFactory.CreateTextureFromContent("resources/pencil", textureClampSampler);
            ObjectHandle<SpriteImage> pencil_atlas = AddTextureToUIAtlas(sprTool_pencil.Ref, sprTool_pencil.Ref.Width, sprTool_pencil.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("sprTool_pencil", pencil_atlas);
            
            sprTool_redo = textureFactory.CreateTextureFromContent("resources/redo", textureClampSampler);
            ObjectHandle<SpriteImage> redo_atlas = AddTextureToUIAtlas(sprTool_redo.Ref, sprTool_redo.Ref.Width, sprTool_redo.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("sprTool_redo", redo_atlas);

            sprTool_select = textureFactory.CreateTextureFromContent("resources/select", textureClampSampler);
            ObjectHandle<SpriteImage> select_atlas = AddTextureToUIAtlas(sprTool_select.Ref, sprTool_select.Ref.Width, sprTool_select.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("sprTool_select", select_atlas);
           
            // The palette is read from resources/Icons, unlike most sprite tool icons, which come
            // from the content root. It still uses the "sprTool_" key prefix.
            sprTool_palette = textureFactory.CreateTextureFromContent("resources/Icons/palette", textureClampSampler);
            ObjectHandle<SpriteImage> palette_atlas = AddTextureToUIAtlas(sprTool_palette.Ref, sprTool_palette.Ref.Width, sprTool_palette.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("sprTool_palette", palette_atlas);
            
            sprTool_undo = textureFactory.CreateTextureFromContent("resources/undo", textureClampSampler);
            ObjectHandle<SpriteImage> undo_atlas = AddTextureToUIAtlas(sprTool_undo.Ref, sprTool_undo.Ref.Width, sprTool_undo.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("sprTool_undo", undo_atlas);
            
            sprTool_reflect = textureFactory.CreateTextureFromContent("resources/reflect", textureClampSampler);
            ObjectHandle<SpriteImage> reflect_atlas = AddTextureToUIAtlas(sprTool_reflect.Ref, sprTool_reflect.Ref.Width, sprTool_reflect.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("sprTool_reflect", reflect_atlas);
            
            // The small checkerboard icon goes into the atlas and is keyed "checkboardicon". The
            // full checkerboard background in the next block is saved to disk instead.
            icon_checkboardicon = textureFactory.CreateTextureFromContent("resources/checkboard_icon", textureClampSampler);
            ObjectHandle<SpriteImage> checkboardicon_atlas = AddTextureToUIAtlas(icon_checkboardicon.Ref, icon_checkboardicon.Ref.Width, icon_checkboardicon.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("checkboardicon", checkboardicon_atlas);
           
            // Saved to disk and registered as a texture under "checkboard_bg", the same string
            // used for its file location.
            icon_checkBoard = textureFactory.CreateTextureFromContent("resources/checkerboardbackground", textureClampSampler);
            assetCacheSystem.SaveAssetToDisk(icon_checkBoard, filePath.CreateAssetFileLocation<STexture>("checkboard_bg"));
            assetCacheSystem.RegisterSpecialNameForAsset("checkboard_bg", icon_checkBoard);
            
            // The save icon and the save-with-check icon are keyed "saveDiskCheck" and "saveDisk",
            // without the "icon_" prefix used by the properties.
            icon_saveDiskCheck = textureFactory.CreateTextureFromContent("resources/Icons/icon_saveDiskCheck", textureClampSampler);
            ObjectHandle<SpriteImage> saveDiskCheck_atlas = AddTextureToUIAtlas(icon_saveDiskCheck.Ref, icon_saveDiskCheck.Ref.Width, icon_saveDiskCheck.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("saveDiskCheck", saveDiskCheck_atlas);
            
            icon_saveDisk = textureFactory.CreateTextureFromContent("resources/Icons/icon_saveDisk", textureClampSampler);
            ObjectHandle<SpriteImage> saveDisk_atlas = AddTextureToUIAtlas(icon_saveDisk.Ref, icon_saveDisk.Ref.Width, icon_saveDisk.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("saveDisk", saveDisk_atlas);
            
            // The key is the plural "gears", while the file and the property use "gear".
            icon_gear = textureFactory.CreateTextureFromContent("resources/gear", textureClampSampler);
            ObjectHandle<SpriteImage> gear_atlas = AddTextureToUIAtlas(icon_gear.Ref, icon_gear.Ref.Width, icon_gear.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("gears", gear_atlas);
            //Level Editor Tabs
            levelTool_layer1 = textureFactory.CreateTextureFromContent("resources/layer1", textureClampSampler);
            ObjectHandle<SpriteImage> levelTool_layer1_atlas = AddTextureToUIAtlas(levelTool_layer1.Ref, levelTool_layer1.Ref.Width, levelTool_layer1.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("layer1", levelTool_layer1_atlas);
            
            levelTool_layer2 = textureFactory.CreateTextureFromContent("resources/layer2", textureClampSampler);
            ObjectHandle<SpriteImage> levelTool_layer2_atlas = AddTextureToUIAtlas(levelTool_layer2.Ref, levelTool_layer2.Ref.Width, levelTool_layer2.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("layer2", levelTool_layer2_atlas);
            
            levelTool_layer3 = textureFactory.CreateTextureFromContent("resources/layer3", textureClampSampler);
            ObjectHandle<SpriteImage> levelTool_layer3_atlas = AddTextureToUIAtlas(levelTool_layer3.Ref, levelTool_layer3.Ref.Width, levelTool_layer3.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("layer3", levelTool_layer3_atlas);
            
            
            // The constant supplies both the disk location name and the registered key, so the
            // saved file and the lookup name can't drift apart. The registered asset is the
            // STexture, not an atlas image.
            Icon_cardanis = textureFactory.CreateTextureFromContent("resources/Icons/cardanis", textureClampSampler);
            assetCacheSystem.SaveAssetToDisk(Icon_cardanis, filePath.CreateAssetFileLocation<STexture>(cardanisIconName));
            assetCacheSystem.RegisterSpecialNameForAsset(cardanisIconName, Icon_cardanis);

            // The cowcow icon follows the same saved-texture path as cardanis, and both strings
            // come from cowcowIconName.
            Icon_cowcow = textureFactory.CreateTextureFromContent("resources/Icons/cowcow", textureClampSampler);
            assetCacheSystem.SaveAssetToDisk(Icon_cowcow, filePath.CreateAssetFileLocation<STexture>(cowcowIconName));
            assetCacheSystem.RegisterSpecialNameForAsset(cowcowIconName, Icon_cowcow);
           
            // Unlike the cardanis and cowcow icons above it, the smoky icon goes into the atlas.
            // smokyavocadoIconName therefore yields a SpriteImage.
            Icon_smoky = textureFactory.CreateTextureFromContent("resources/Icons/smoky", textureClampSampler);
            ObjectHandle<SpriteImage> Icon_smoky_atlas = AddTextureToUIAtlas(Icon_smoky.Ref, Icon_smoky.Ref.Width, Icon_smoky.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset(smokyavocadoIconName, Icon_smoky_atlas);
            
            // The four sci_run images are loaded one by one. Each gets its own atlas image and
            // key, "sci_run_1" to "sci_run_4".
            Icon_sciRun_1 = textureFactory.CreateTextureFromContent("resources/Icons/sci_run_1", textureClampSampler);
            ObjectHandle<SpriteImage> Icon_sciRun_1_atlas = AddTextureToUIAtlas(Icon_sciRun_1.Ref, Icon_sciRun_1.Ref.Width, Icon_sciRun_1.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("sci_run_1", Icon_sciRun_1_atlas);
            
            Icon_sciRun_2 = textureFactory.CreateTextureFromContent("resources/Icons/sci_run_2", textureClampSampler);
            ObjectHandle<SpriteImage> Icon_sciRun_2_atlas = AddTextureToUIAtlas(Icon_sciRun_2.Ref, Icon_sciRun_2.Ref.Width, Icon_sciRun_2.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("sci_run_2", Icon_sciRun_2_atlas);
            
            Icon_sciRun_3 = textureFactory.CreateTextureFromContent("resources/Icons/sci_run_3", textureClampSampler);
            ObjectHandle<SpriteImage> Icon_sciRun_3_atlas = AddTextureToUIAtlas(Icon_sciRun_3.Ref, Icon_sciRun_3.Ref.Width, Icon_sciRun_3.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("sci_run_3", Icon_sciRun_3_atlas);
            
            Icon_sciRun_4 = textureFactory.CreateTextureFromContent("resources/Icons/sci_run_4", textureClampSampler);
            ObjectHandle<SpriteImage> Icon_sciRun_4_atlas = AddTextureToUIAtlas(Icon_sciRun_4.Ref, Icon_sciRun_4.Ref.Width, Icon_sciRun_4.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("sci_run_4", Icon_sciRun_4_atlas);
            
            charles = textureFactory.CreateTextureFromContent("resources/Storefront/plyaer_jumpanim_fr3", textureClampSampler);
            ObjectHandle<SpriteImage> charles_atlas = AddTextureToUIAtlas(charles.Ref, charles.Ref.Width, charles.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("charles", charles_atlas);
            
            // The game icons from here to priceofwar are read from resources/Icons and keyed by
            // their lowercase file names.
            Icon_bouncer = textureFactory.CreateTextureFromContent("resources/Icons/bouncer", textureClampSampler);
            ObjectHandle<SpriteImage> Icon_bouncer_atlas = AddTextureToUIAtlas(Icon_bouncer.Ref, Icon_bouncer.Ref.Width, Icon_bouncer.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("bouncer", Icon_bouncer_atlas);
            
            Icon_swapper = textureFactory.CreateTextureFromContent("resources/Icons/swapper", textureClampSampler);
            ObjectHandle<SpriteImage> Icon_swapper_atlas = AddTextureToUIAtlas(Icon_swapper.Ref, Icon_swapper.Ref.Width, Icon_swapper.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("swapper", Icon_swapper_atlas);
            
            Icon_SlamMonster = textureFactory.CreateTextureFromContent("resources/Icons/slam", textureClampSampler);
            ObjectHandle<SpriteImage> Icon_SlamMonster_atlas = AddTextureToUIAtlas(Icon_SlamMonster.Ref, Icon_SlamMonster.Ref.Width, Icon_SlamMonster.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("slam", Icon_SlamMonster_atlas);
            
            Icon_puzzle_block = textureFactory.CreateTextureFromContent("resources/Icons/puzzle_block", textureClampSampler);
            ObjectHandle<SpriteImage> Icon_puzzle_block_atlas = AddTextureToUIAtlas(Icon_puzzle_block.Ref, Icon_puzzle_block.Ref.Width, Icon_puzzle_block.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("puzzle_block", Icon_puzzle_block_atlas);
            
            Icon_Checkpoint = textureFactory.CreateTextureFromContent("resources/Icons/checkpoint", textureClampSampler);
            ObjectHandle<SpriteImage> Icon_Checkpoint_atlas = AddTextureToUIAtlas(Icon_Checkpoint.Ref, Icon_Checkpoint.Ref.Width, Icon_Checkpoint.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("checkpoint", Icon_Checkpoint_atlas);
            
            Icon_Portal = textureFactory.CreateTextureFromContent("resources/Icons/portal", textureClampSampler);
            ObjectHandle<SpriteImage> Icon_Portal_atlas = AddTextureToUIAtlas(Icon_Portal.Ref, Icon_Portal.Ref.Width, Icon_Portal.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("portal", Icon_Portal_atlas);
            
            Icon_priceOfWar = textureFactory.CreateTextureFromContent("resources/Icons/priceofwar", textureClampSampler);
            ObjectHandle<SpriteImage> Icon_priceOfWar_atlas = AddTextureToUIAtlas(Icon_priceOfWar.Ref, Icon_priceOfWar.Ref.Width, Icon_priceOfWar.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("priceofwar", Icon_priceOfWar_atlas);
            
            // The wire icons are read from resources/Storefront. Their keys use camelCase
            // "<thing>Wire" names rather than the file names.
            Ico_wire_player = textureFactory.CreateTextureFromContent("resources/Storefront/player_wire", textureClampSampler);
            ObjectHandle<SpriteImage> Ico_wire_player_atlas = AddTextureToUIAtlas(Ico_wire_player.Ref, Ico_wire_player.Ref.Width, Ico_wire_player.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("playerWire", Ico_wire_player_atlas);
            
            Ico_wire_Monster = textureFactory.CreateTextureFromContent("resources/Storefront/slime_wire", textureClampSampler);
            ObjectHandle<SpriteImage> Ico_wire_Monster_atlas = AddTextureToUIAtlas(Ico_wire_Monster.Ref, Ico_wire_Monster.Ref.Width, Ico_wire_Monster.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("slimeWire", Ico_wire_Monster_atlas);
            
            Ico_wire_Block = textureFactory.CreateTextureFromContent("resources/Storefront/block_wire", textureClampSampler);
            ObjectHandle<SpriteImage> Ico_wire_Block_atlas = AddTextureToUIAtlas(Ico_wire_Block.Ref, Ico_wire_Block.Ref.Width, Ico_wire_Block.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("blockWire", Ico_wire_Block_atlas);

            // The profile pictures come from resources/ProfileImages. They are keyed
            // "babby_shark", cryingFishName, "ghost", "turtle" and "cowProfile". The last key
            // differs from its file name, cow.
            babby_shark = textureFactory.CreateTextureFromContent("resources/ProfileImages/babby_shark", textureClampSampler);
            ObjectHandle<SpriteImage> Ico_babby_atlas = AddTextureToUIAtlas(babby_shark.Ref, babby_shark.Ref.Width, babby_shark.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("babby_shark", Ico_babby_atlas);

            cryingfish = textureFactory.CreateTextureFromContent("resources/ProfileImages/cryingfish", textureClampSampler);
            ObjectHandle<SpriteImage> Ico_crying_atlas = AddTextureToUIAtlas(cryingfish.Ref, cryingfish.Ref.Width, cryingfish.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset(cryingFishName, Ico_crying_atlas);

            ghost = textureFactory.CreateTextureFromContent("resources/ProfileImages/ghost", textureClampSampler);
            ObjectHandle<SpriteImage> Ico_ghost_atlas = AddTextureToUIAtlas(ghost.Ref, ghost.Ref.Width, ghost.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("ghost", Ico_ghost_atlas);

            turtle = textureFactory.CreateTextureFromContent("resources/ProfileImages/turtle", textureClampSampler);
            ObjectHandle<SpriteImage> Ico_turle_atlas = AddTextureToUIAtlas(turtle.Ref, turtle.Ref.Width, turtle.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("turtle", Ico_turle_atlas);

            cowProfile = textureFactory.CreateTextureFromContent("resources/ProfileImages/cow", textureClampSampler);
            ObjectHandle<SpriteImage> Ico_cow_atlas = AddTextureToUIAtlas(cowProfile.Ref, cowProfile.Ref.Width, cowProfile.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("cowProfile", Ico_cow_atlas);


            // The decor wire icon is read from flower_wire but keyed "decorWire".
            Ico_wire_Decor = textureFactory.CreateTextureFromContent("resources/Storefront/flower_wire", textureClampSampler);
            ObjectHandle<SpriteImage> Ico_wire_Decor_atlas = AddTextureToUIAtlas(Ico_wire_Decor.Ref, Ico_wire_Decor.Ref.Width, Ico_wire_Decor.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("decorWire", Ico_wire_Decor_atlas);
            
            // The coin wire icon's key comes from coinWireIconName.
            Ico_wire_Coin = textureFactory.CreateTextureFromContent("resources/Storefront/coin_wire", textureClampSampler);
            ObjectHandle<SpriteImage> Ico_wire_Coin_atlas = AddTextureToUIAtlas(Ico_wire_Coin.Ref, Ico_wire_Coin.Ref.Width, Ico_wire_Coin.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset(coinWireIconName, Ico_wire_Coin_atlas);
            
            // The filled and empty stars are separate atlas entries, "star" and "star_empty", so
            // both states can be fetched by name.
            Icon_star = textureFactory.CreateTextureFromContent("resources/Icons/star", textureClampSampler);
            ObjectHandle<SpriteImage> Ico_star_atlas = AddTextureToUIAtlas(Icon_star.Ref, Icon_star.Ref.Width, Icon_star.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("star", Ico_star_atlas);

            Icon_star_Empty = textureFactory.CreateTextureFromContent("resources/Icons/star_empty", textureClampSampler);
            ObjectHandle<SpriteImage> Icon_star_Empty_atlas = AddTextureToUIAtlas(Icon_star_Empty.Ref, Icon_star_Empty.Ref.Width, Icon_star_Empty.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("star_empty", Icon_star_Empty_atlas);

            // Read from the content root rather than from resources/Icons, and keyed by
            // gemIconName.
            Icon_Gem = textureFactory.CreateTextureFromContent("resources/gem", textureClampSampler);
            ObjectHandle<SpriteImage> Icon_Gem_atlas = AddTextureToUIAtlas(Icon_Gem.Ref, Icon_Gem.Ref.Width, Icon_Gem.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset(gemIconName, Icon_Gem_atlas);
            
            // The spikes image is read from Storefront/spikes and keyed "spikesWire". The finish
            // line follows the same "Wire" key scheme.
            Ico_wire_Spikes = textureFactory.CreateTextureFromContent("resources/Storefront/spikes", textureClampSampler);
            ObjectHandle<SpriteImage> Ico_wire_Spikes_atlas = AddTextureToUIAtlas(Ico_wire_Spikes.Ref, Ico_wire_Spikes.Ref.Width, Ico_wire_Spikes.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("spikesWire", Ico_wire_Spikes_atlas);

            Ico_wire_FinishLine = textureFactory.CreateTextureFromContent("resources/Storefront/finishline_wire", textureClampSampler);
            ObjectHandle<SpriteImage> Ico_wire_FinishLine_atlas = AddTextureToUIAtlas(Ico_wire_FinishLine.Ref, Ico_wire_FinishLine.Ref.Width, Ico_wire_FinishLine.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("finishLineWire", Ico_wire_FinishLine_atlas);

            // The four link icons are read from resources/Icons and registered under their
            // lowercase file names.
            Ico_wire_Reddit = textureFactory.CreateTextureFromContent("resources/Icons/reddit", textureClampSampler);
            ObjectHandle<SpriteImage> Ico_wire_Reddit_atlas = AddTextureToUIAtlas(Ico_wire_Reddit.Ref, Ico_wire_Reddit.Ref.Width, Ico_wire_Reddit.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("reddit", Ico_wire_Reddit_atlas);

            Ico_twitter = textureFactory.CreateTextureFromContent("resources/Icons/twitter", textureClampSampler);
            ObjectHandle<SpriteImage> Ico_twitter_atlas = AddTextureToUIAtlas(Ico_twitter.Ref, Ico_twitter.Ref.Width, Ico_twitter.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("twitter", Ico_twitter_atlas);

            Ico_discord = textureFactory.CreateTextureFromContent("resources/Icons/discord", textureClampSampler);
            ObjectHandle<SpriteImage> Ico_discord_atlas = AddTextureToUIAtlas(Ico_discord.Ref, Ico_discord.Ref.Width, Ico_discord.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("discord", Ico_discord_atlas);

            Ico_youtube = textureFactory.CreateTextureFromContent("resources/Icons/youtube", textureClampSampler);
            ObjectHandle<SpriteImage> Ico_youtube_atlas = AddTextureToUIAtlas(Ico_youtube.Ref, Ico_youtube.Ref.Width, Ico_youtube.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("youtube", Ico_youtube_atlas);

            // Read from objectOverviewIcon and keyed "overview".
            Ico_objectOverview = textureFactory.CreateTextureFromContent("resources/Icons/objectOverviewIcon", textureClampSampler);
            ObjectHandle<SpriteImage> ObjectOverview_atlas = AddTextureToUIAtlas(Ico_objectOverview.Ref, Ico_objectOverview.Ref.Width, Ico_objectOverview.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("overview", ObjectOverview_atlas);

            // Kept in a private field, so the "addToList" key is the only way other code can reach
            // this image.
            Ico_addToList = textureFactory.CreateTextureFromContent("resources/Icons/addToList", textureClampSampler);
            ObjectHandle<SpriteImage> addTolist_atlas = AddTextureToUIAtlas(Ico_addToList.Ref, Ico_addToList.Ref.Width, Ico_addToList.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("addToList", addTolist_atlas);

            // Read from resources/barsHorizontal and keyed "bars". The property is Ico_HorzBars.
            Ico_HorzBars = textureFactory.CreateTextureFromContent("resources/barsHorizontal", textureClampSampler);
            ObjectHandle<SpriteImage> HorzBars_atlas = AddTextureToUIAtlas(Ico_HorzBars.Ref, Ico_HorzBars.Ref.Width, Ico_HorzBars.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("bars", HorzBars_atlas);

            // The levels and key icons drop the "icon_" prefix of their file names and are keyed
            // "levels" and "key".
            Ico_levels = textureFactory.CreateTextureFromContent("resources/Icons/icon_levels", textureClampSampler);
            ObjectHandle<SpriteImage> Levels_atlas = AddTextureToUIAtlas(Ico_levels.Ref, Ico_levels.Ref.Width, Ico_levels.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("levels", Levels_atlas);

            Ico_key = textureFactory.CreateTextureFromContent("resources/Icons/icon_key", textureClampSampler);
            ObjectHandle<SpriteImage> Key_atlas = AddTextureToUIAtlas(Ico_key.Ref, Ico_key.Ref.Width, Ico_key.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("key", Key_atlas);

            // The camera icon comes from Storefront, while the music icons after it come from
            // Icons. All three are keyed in lowercase or camelCase.
            Icon_Camera = textureFactory.CreateTextureFromContent("resources/Storefront/camera", textureClampSampler);
            ObjectHandle<SpriteImage> Camera_atlas = AddTextureToUIAtlas(Icon_Camera.Ref, Icon_Camera.Ref.Width, Icon_Camera.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("camera", Camera_atlas);

            Icon_Music = textureFactory.CreateTextureFromContent("resources/Icons/icon_music", textureClampSampler);
            ObjectHandle<SpriteImage> Music_atlas = AddTextureToUIAtlas(Icon_Music.Ref, Icon_Music.Ref.Width, Icon_Music.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("music", Music_atlas);

            Icon_MusicNote = textureFactory.CreateTextureFromContent("resources/Icons/note", textureClampSampler);
            ObjectHandle<SpriteImage> MusicNote_atlas = AddTextureToUIAtlas(Icon_MusicNote.Ref, Icon_MusicNote.Ref.Width, Icon_MusicNote.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("musicNote", MusicNote_atlas);

            // The three upgrade images (health pack, speed boost, damage upgrade) are read from
            // resources/Storefront. They are keyed "healthPack", "speedBoost" and "damageUpgrade",
            // dropping the "icon_" file prefix.
            Ico_health = textureFactory.CreateTextureFromContent("resources/Storefront/icon_healthPack", textureClampSampler);
            ObjectHandle<SpriteImage> Health_atlas = AddTextureToUIAtlas(Ico_health.Ref, Ico_health.Ref.Width, Ico_health.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("healthPack", Health_atlas);

            Ico_speed = textureFactory.CreateTextureFromContent("resources/Storefront/icon_speedBoost", textureClampSampler);
            ObjectHandle<SpriteImage> Speed_atlas = AddTextureToUIAtlas(Ico_speed.Ref, Ico_speed.Ref.Width, Ico_speed.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("speedBoost", Speed_atlas);

            // The share icon is kept in a private field and keyed "share".
            share = textureFactory.CreateTextureFromContent("resources/Icons/share", textureClampSampler);
            ObjectHandle<SpriteImage> share_atlas = AddTextureToUIAtlas(share.Ref, share.Ref.Width, share.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("share", share_atlas);

            Ico_damage = textureFactory.CreateTextureFromContent("resources/Storefront/icon_damageUpgrade", textureClampSampler);
            ObjectHandle<SpriteImage> Damage_atlas = AddTextureToUIAtlas(Ico_damage.Ref, Ico_damage.Ref.Width, Ico_damage.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("damageUpgrade", Damage_atlas);

            // Read from vertical_move_arrows and keyed "vertArrows".
            Ico_VerticalArrows = textureFactory.CreateTextureFromContent("resources/Icons/vertical_move_arrows", textureClampSampler);
            ObjectHandle<SpriteImage> VerticalArrow_atlas = AddTextureToUIAtlas(Ico_VerticalArrows.Ref, Ico_VerticalArrows.Ref.Width, Ico_VerticalArrows.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("vertArrows", VerticalArrow_atlas);

            // Read from icon_background and keyed "background".
            Ico_background = textureFactory.CreateTextureFromContent("resources/Icons/icon_background", textureClampSampler);
            ObjectHandle<SpriteImage> Background_atlas = AddTextureToUIAtlas(Ico_background.Ref, Ico_background.Ref.Width, Ico_background.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("background", Background_atlas);

            // The monster icons keep the property name as their key, for example
            // "Icon_flyingMonster", so lookups must include the "Icon_" prefix.
            Icon_flyingMonster = textureFactory.CreateTextureFromContent("resources/Storefront/flyingMonster", textureClampSampler);
            ObjectHandle<SpriteImage> flying_atlas = AddTextureToUIAtlas(Icon_flyingMonster.Ref, Icon_flyingMonster.Ref.Width, Icon_flyingMonster.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("Icon_flyingMonster", flying_atlas);

            Icon_fightingMonster = textureFactory.CreateTextureFromContent("resources/Storefront/fightingMonster", textureClampSampler);
            ObjectHandle<SpriteImage> fighting_atlas = AddTextureToUIAtlas(Icon_fightingMonster.Ref, Icon_fightingMonster.Ref.Width, Icon_fightingMonster.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("Icon_fightingMonster", fighting_atlas);

            Icon_bossMonster = textureFactory.CreateTextureFromContent("resources/Storefront/bossMonster", textureClampSampler);
            ObjectHandle<SpriteImage> boss_atlas = AddTextureToUIAtlas(Icon_bossMonster.Ref, Icon_bossMonster.Ref.Width, Icon_bossMonster.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("Icon_bossMonster", boss_atlas);

            // The projectile image is read from Storefront/bullet but keyed "projectile".
            Ico_projectile = textureFactory.CreateTextureFromContent("resources/Storefront/bullet", textureClampSampler);
            ObjectHandle<SpriteImage> projectile_atlas = AddTextureToUIAtlas(Ico_projectile.Ref, Ico_projectile.Ref.Width, Ico_projectile.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("projectile", projectile_atlas);

            // Waypoint, spawner, manager, tower and door icons are read from files ending in
            // "Icon". Their keys drop that suffix, for example "waypoint" and "door".
            Ico_waypoint = textureFactory.CreateTextureFromContent("resources/Storefront/waypointIcon", textureClampSampler);
            ObjectHandle<SpriteImage> waypoint_atlas = AddTextureToUIAtlas(Ico_waypoint.Ref, Ico_waypoint.Ref.Width, Ico_waypoint.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("waypoint", waypoint_atlas);

            Ico_spawner = textureFactory.CreateTextureFromContent("resources/Storefront/spawnerIcon", textureClampSampler);
            ObjectHandle<SpriteImage> spawner_atlas = AddTextureToUIAtlas(Ico_spawner.Ref, Ico_spawner.Ref.Width, Ico_spawner.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("spawner", spawner_atlas);

            Ico_manager = textureFactory.CreateTextureFromContent("resources/Storefront/managerIcon", textureClampSampler);
            ObjectHandle<SpriteImage> manager_atlas = AddTextureToUIAtlas(Ico_manager.Ref, Ico_manager.Ref.Width, Ico_manager.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("manager", manager_atlas);

            Ico_tower = textureFactory.CreateTextureFromContent("resources/Storefront/towerIcon", textureClampSampler);
            ObjectHandle<SpriteImage> tower_atlas = AddTextureToUIAtlas(Ico_tower.Ref, Ico_tower.Ref.Width, Ico_tower.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("tower", tower_atlas);

            Ico_levelDoor = textureFactory.CreateTextureFromContent("resources/Storefront/doorIcon", textureClampSampler);
            ObjectHandle<SpriteImage> door_atlas = AddTextureToUIAtlas(Ico_levelDoor.Ref, Ico_levelDoor.Ref.Width, Ico_levelDoor.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("door", door_atlas);

            // The coins icon is keyed by coins_currencyIcon. The token icon is read from token and
            // keyed "tokens", in the plural.
            Ico_coins = textureFactory.CreateTextureFromContent("resources/Icons/coins", textureClampSampler);
            ObjectHandle<SpriteImage> coins_atlas = AddTextureToUIAtlas(Ico_coins.Ref, Ico_coins.Ref.Width, Ico_coins.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset(coins_currencyIcon, coins_atlas);

            Ico_tokens = textureFactory.CreateTextureFromContent("resources/Icons/token", textureClampSampler);
            ObjectHandle<SpriteImage> tokens_atlas = AddTextureToUIAtlas(Ico_tokens.Ref, Ico_tokens.Ref.Width, Ico_tokens.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("tokens", tokens_atlas);

            // The on and off images are separate atlas entries keyed "TV" and "TV_off".
            Ico_TV = textureFactory.CreateTextureFromContent("resources/Icons/television", textureClampSampler);
            ObjectHandle<SpriteImage> TV_atlas = AddTextureToUIAtlas(Ico_TV.Ref, Ico_TV.Ref.Width, Ico_TV.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("TV", TV_atlas);

            Ico_TV_off = textureFactory.CreateTextureFromContent("resources/Icons/television_off", textureClampSampler);
            ObjectHandle<SpriteImage> TV_off_atlas = AddTextureToUIAtlas(Ico_TV_off.Ref, Ico_TV_off.Ref.Width, Ico_TV_off.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("TV_off", TV_off_atlas);


            // This texture takes both paths. It is copied into the atlas and also saved to disk,
            // but the registered name points to the atlas copy. BuildTextureSkins does not use
            // that copy: it slices the STexture held in PocketDev_DefualtSkin.
            PocketDev_DefualtSkin = textureFactory.CreateTextureFromContent("resources/PocketDev_DefaultSkin", textureClampSampler);
            ObjectHandle<SpriteImage> defaultSkin_atlas = AddTextureToUIAtlas(PocketDev_DefualtSkin.Ref, PocketDev_DefualtSkin.Ref.Width, PocketDev_DefualtSkin.Ref.Height);
            // The disk location name and the registered key are both "PocketDev_DefualtSkin",
            // spelled the same way as the property.
            assetCacheSystem.SaveAssetToDisk(PocketDev_DefualtSkin, filePath.CreateAssetFileLocation<STexture>("PocketDev_DefualtSkin"));
            assetCacheSystem.RegisterSpecialNameForAsset("PocketDev_DefualtSkin", defaultSkin_atlas);
            
            // This key has the same filter and address mode as defualtImageSamplerKey. It is used
            // only for the stray icon below.
            TextureSamplerKey pixelSampler = new TextureSamplerKey(TextureFilter.Linear, TextureAddressMode.Clamp);
            // The stray icon is saved to disk and registered as a texture under "strayIcon". It is
            // not copied into the atlas.
            PocketDev_strayIcon = textureFactory.CreateTextureFromContent("resources/Icons/straypixelIcon", pixelSampler);
            assetCacheSystem.SaveAssetToDisk(PocketDev_strayIcon, filePath.CreateAssetFileLocation<STexture>("strayIcon"));
            assetCacheSystem.RegisterSpecialNameForAsset("strayIcon", PocketDev_strayIcon);
            
            PocketDev_pocketIcon = textureFactory.CreateTextureFromContent("resources/Icons/pocketIcon", textureClampSampler);
            ObjectHandle<SpriteImage> pocketIcon_atlas = AddTextureToUIAtlas(PocketDev_pocketIcon.Ref, PocketDev_pocketIcon.Ref.Width, PocketDev_pocketIcon.Ref.Height);

            // The content file is "cloud_backgroud", but both the disk location and the key use
            // "cloud_background". BuildTextureSkins reads this texture directly through the
            // private property.
            CloudBackgroundTexture = textureFactory.CreateTextureFromContent("resources/cloud_backgroud", textureClampSampler);
            assetCacheSystem.SaveAssetToDisk(CloudBackgroundTexture, filePath.CreateAssetFileLocation<STexture>("cloud_background"));
            assetCacheSystem.RegisterSpecialNameForAsset("cloud_background", CloudBackgroundTexture);

            // The trash icon is packed and keyed "trash".
            trashTexture = textureFactory.CreateTextureFromContent("resources/Icons/icon_trash", textureClampSampler);
            ObjectHandle<SpriteImage> trash_atlas = AddTextureToUIAtlas(trashTexture.Ref, trashTexture.Ref.Width, trashTexture.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("trash", trash_atlas);

            // The new-folder icon is saved to disk and registered as a texture. The plain folder
            // and move-folder icons that follow are atlas images.
            newFolderTexture = textureFactory.CreateTextureFromContent("resources/Icons/icon_folderNew", textureClampSampler);
            assetCacheSystem.SaveAssetToDisk(newFolderTexture, filePath.CreateAssetFileLocation<STexture>("icon_folderNew"));
            assetCacheSystem.RegisterSpecialNameForAsset("icon_folderNew", newFolderTexture);

            // Keyed "folder". The property Folder_texture has a private setter.
            Folder_texture = textureFactory.CreateTextureFromContent("resources/Icons/folder", textureClampSampler);
            ObjectHandle<SpriteImage> Folder_atlas = AddTextureToUIAtlas(Folder_texture.Ref, Folder_texture.Ref.Width, Folder_texture.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("folder", Folder_atlas);

            // Kept in a private field and keyed "icon_folderMove", the same string as its file
            // name.
            moveFolderTexture = textureFactory.CreateTextureFromContent("resources/Icons/icon_folderMove", textureClampSampler);
            ObjectHandle<SpriteImage> folderMove_atlas = AddTextureToUIAtlas(moveFolderTexture.Ref, moveFolderTexture.Ref.Width, moveFolderTexture.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("icon_folderMove", folderMove_atlas);

            

            //image previews
            sportsImageTexture = textureFactory.CreateTextureFromContent("resources/Storefront/16x16BIG", textureClampSampler);
            ObjectHandle<SpriteImage> sports_atlas = AddTextureToUIAtlas(sportsImageTexture.Ref, sportsImageTexture.Ref.Width, sportsImageTexture.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("player", sports_atlas);
            
            // The puncher preview uses puncherIconName, so its key is shared with callers through
            // the constant.
            puncherTexture = textureFactory.CreateTextureFromContent("resources/Storefront/puncher", textureClampSampler);
            ObjectHandle<SpriteImage> puncher_atlas = AddTextureToUIAtlas(puncherTexture.Ref, puncherTexture.Ref.Width, puncherTexture.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset(puncherIconName, puncher_atlas);
            
            coin_icon = textureFactory.CreateTextureFromContent("resources/Storefront/Goatratpix", textureClampSampler);
            ObjectHandle<SpriteImage> Goatratpix_atlas = AddTextureToUIAtlas(coin_icon.Ref, coin_icon.Ref.Width, coin_icon.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("Goatratpix", Goatratpix_atlas);
            
            // Read from resources/Icons, unlike the Storefront previews around it, and keyed by
            // its file name, "sheepofthenight".
            sheepofthenight = textureFactory.CreateTextureFromContent("resources/Icons/sheepofthenight", textureClampSampler);
            ObjectHandle<SpriteImage> sheepofthenight_atlas = AddTextureToUIAtlas(sheepofthenight.Ref, sheepofthenight.Ref.Width, sheepofthenight.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("sheepofthenight", sheepofthenight_atlas);
            
            // The file name contains a space, "Green Slime". The content path passes it unchanged,
            // and the image is keyed "slime".
            platformerImageTexture = textureFactory.CreateTextureFromContent("resources/Storefront/Green Slime", textureClampSampler);
            ObjectHandle<SpriteImage> platformer_atlas = AddTextureToUIAtlas(platformerImageTexture.Ref, platformerImageTexture.Ref.Width, platformerImageTexture.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("slime", platformer_atlas);
            
            // The block preview is read from Storefront/grassTOp and keyed "block".
            blockTexture = textureFactory.CreateTextureFromContent("resources/Storefront/grassTOp", textureClampSampler);
            ObjectHandle<SpriteImage> block_atlas = AddTextureToUIAtlas(blockTexture.Ref, blockTexture.Ref.Width, blockTexture.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("block", block_atlas);
            // The game-type preview images come from resources/backgrounds and are keyed
            // "<kind>_image", for example "rpg_image" and "td_image". The completed preview is the
            // exception: it is keyed "rpg_doneImage".
            RPGDoneImageTexture = textureFactory.CreateTextureFromContent("resources/backgrounds/rpg_doneImage", textureClampSampler);
            ObjectHandle<SpriteImage> rpg_doneImage_atlas = AddTextureToUIAtlas(RPGDoneImageTexture.Ref, RPGDoneImageTexture.Ref.Width, RPGDoneImageTexture.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("rpg_doneImage", rpg_doneImage_atlas);

            RPGImageTexture = textureFactory.CreateTextureFromContent("resources/backgrounds/rpg_preview", textureClampSampler);
            ObjectHandle<SpriteImage> rpg_image_atlas = AddTextureToUIAtlas(RPGImageTexture.Ref, RPGImageTexture.Ref.Width, RPGImageTexture.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("rpg_image", rpg_image_atlas);

            platformImageTexture = textureFactory.CreateTextureFromContent("resources/backgrounds/platform_preview", textureClampSampler);
            ObjectHandle<SpriteImage> platform_image_atlas = AddTextureToUIAtlas(platformImageTexture.Ref, platformImageTexture.Ref.Width, platformImageTexture.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("platform_image", platform_image_atlas);

            TDImageTexture = textureFactory.CreateTextureFromContent("resources/backgrounds/towerdefense_preview", textureClampSampler);
            ObjectHandle<SpriteImage> td_image_atlas = AddTextureToUIAtlas(TDImageTexture.Ref, TDImageTexture.Ref.Width, TDImageTexture.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("td_image", td_image_atlas);

            runnerImageTexture = textureFactory.CreateTextureFromContent("resources/backgrounds/runner_preview", textureClampSampler);
            ObjectHandle<SpriteImage> runner_image_atlas = AddTextureToUIAtlas(runnerImageTexture.Ref, runnerImageTexture.Ref.Width, runnerImageTexture.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("runner_image", runner_image_atlas);

            // The blank preview is packed like the others and keyed "blank_image".
            blankImageTexture = textureFactory.CreateTextureFromContent("resources/backgrounds/blank_preview", textureClampSampler);
            ObjectHandle<SpriteImage> blank_image_atlas = AddTextureToUIAtlas(blankImageTexture.Ref, blankImageTexture.Ref.Width, blankImageTexture.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset("blank_image", blank_image_atlas);


            patreonLogo = textureFactory.CreateTextureFromContent("resources/Icons/patreon", textureClampSampler);
            ObjectHandle<SpriteImage> patreonTexture_atlas = AddTextureToUIAtlas(patreonLogo.Ref, patreonLogo.Ref.Width, patreonLogo.Ref.Height);
            assetCacheSystem.RegisterSpecialNameForAsset(patreonName, patreonTexture_atlas);


            // The file is ui_icon, and the key matches it.
            uiEditIcon = textureFactory.CreateTextureFromContent("resources/ui_icon", textureClampSampler);
            ObjectHandle<SpriteImage> ui_edit_atlast = AddTextureToUIAtlas(uiEditIcon.Ref, uiEditIcon.Ref.Width, uiEditIcon.Ref.Height);//its used for editor, but its global
            assetCacheSystem.RegisterSpecialNameForAsset("ui_icon", ui_edit_atlast);

            // Resumes the asset saving paused at the top of the method. Every AddTextureToUIAtlas
            // call above runs while saving is paused, so the atlas tool handles the whole batch
            // when saving resumes.
            spriteAtlasTool.UnPauseAssetSaving(true);
        }

        /// <summary>
        /// Builds the panel skins. BuildJustTextures must have run first on this instance, because
        /// both textures used here are assigned only there. The theme is passed unchanged into each
        /// nine-slice construction.
        /// </summary>
        public void BuildTextureSkins(UITheme defaultTheme)
        {
            // The sheet is passed as an STexture handle, not as its atlas copy. Every panel built
            // from it below uses the same arguments, except the seventh, which is (0,0) here. The
            // constructed element is handed straight to RequestHandleForAsset, so the property
            // holds a cache handle.
            DefaultWhitePanel = assetCacheSystem.RequestHandleForAsset<SkinLayoutElement>(SkinLayoutElement.ConstructNineSpliceLayoutFromTexture(defaultTheme, PocketDev_DefualtSkin, new Point(8,8), new Point(32,32), new Vector2(1,1), new Vector2(1,1),
                new Point(0, 0), new Point(0, 0), assetCacheSystem));

            // Same arguments as DefaultWhitePanel except the seventh, which is (48,0).
            WhiteDropShadow = assetCacheSystem.RequestHandleForAsset<SkinLayoutElement>(SkinLayoutElement.ConstructNineSpliceLayoutFromTexture(defaultTheme, PocketDev_DefualtSkin, new Point(8, 8), new Point(32, 32), new Vector2(1, 1), new Vector2(1, 1),
                new Point(48, 0), new Point(0, 0), assetCacheSystem));

            // Same arguments again, with (96,0) as the seventh argument. Across the six panels,
            // the seventh argument's coordinates step by 48.
            RoundEdgeWhitePanel = assetCacheSystem.RequestHandleForAsset<SkinLayoutElement>(SkinLayoutElement.ConstructNineSpliceLayoutFromTexture(defaultTheme, PocketDev_DefualtSkin, new Point(8, 8), new Point(32, 32), new Vector2(1, 1), new Vector2(1, 1),
                new Point(96, 0), new Point(0, 0), assetCacheSystem));

            // The seventh argument here is (0,96).
            GrayTransparentPanel = assetCacheSystem.RequestHandleForAsset<SkinLayoutElement>(SkinLayoutElement.ConstructNineSpliceLayoutFromTexture(defaultTheme, PocketDev_DefualtSkin, new Point(8, 8), new Point(32, 32), new Vector2(1, 1), new Vector2(1, 1),
                new Point(0, 96), new Point(0, 0), assetCacheSystem));
            
            // The seventh argument here is (48,48).
            GreyRoundedPanel = assetCacheSystem.RequestHandleForAsset<SkinLayoutElement>(SkinLayoutElement.ConstructNineSpliceLayoutFromTexture(defaultTheme, PocketDev_DefualtSkin, new Point(8, 8), new Point(32, 32), new Vector2(1, 1), new Vector2(1, 1),
                new Point(48,48), new Point(0, 0), assetCacheSystem));

            // The seventh argument here is (96,48). This is the last of the six panels built from
            // the default skin sheet in this method.
            GrayInsetPanel = assetCacheSystem.RequestHandleForAsset<SkinLayoutElement>(SkinLayoutElement.ConstructNineSpliceLayoutFromTexture(defaultTheme, PocketDev_DefualtSkin, new Point(8, 8), new Point(32, 32), new Vector2(1, 1), new Vector2(1, 1),
                new Point(96, 48), new Point(0, 0), assetCacheSystem));

            // The cloud background has two cache handles. The TextureRegion over
            // CloudBackgroundTexture is requested as a handle first, and the SkinLayoutElement
            // that wraps it is requested as a second handle. If CloudBackgroundTexture has not
            // been loaded yet, this region is built from an unassigned handle.
            CloudBackgound = assetCacheSystem.RequestHandleForAsset<SkinLayoutElement>(new SkinLayoutElement(assetCacheSystem.RequestHandleForAsset<TextureRegion>(new TextureRegion(CloudBackgroundTexture, 0, 0, 315, 158)),
                new Vector4(0, 0, 1, 1)));
        }

        
        /// <summary>
        /// Builds a SpriteImage in the sprite atlas tool and copies the whole texture into it.
        /// </summary>
        /// <param name="texture"></param>
        /// <returns></returns>
        private ObjectHandle<SpriteImage> AddTextureToUIAtlas(STexture texture, int width, int height)
        {
            // Only the width is passed when creating the image. Every caller passes the texture's
            // own Width, so it matches the copy below.
            ObjectHandle<SpriteImage> returnImage = spriteAtlasTool.CreateSpriteImageForAsset(width, false);
            // The copy reads the texture's own Width and Height. For a 24×16 icon, the rectangle
            // is (0,0,24,16), and the width 24 goes with the colour array, so all 384 pixels are
            // copied.
            spriteAtlasTool.CopyToImage(returnImage.Ref, texture.GetColorArrayReference(), texture.Width, new Rectangle(0, 0, texture.Width, texture.Height), false);
            // Returns the atlas image handle. BuildJustTextures registers this handle under a
            // special name; it does not register the source texture.
            return returnImage;
        }
    }
}

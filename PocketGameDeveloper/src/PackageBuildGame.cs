using System;
using System.Collections.Generic;
using System.IO;
using AndroidStandIn;
using CaldaTra.AndroidImplementation;
using CaldaTra.Engine;
using CaldaTra.Engine.Input;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using CaldaTra.Performance;
using CaldaTra.Platform;
using CaldaTra.UI.UIRendering;
using Microsoft.Xna.Framework;
using PocketGameDeveloper.src.GameObjects;
using PocketGameDeveloper.src.UI.Themes;

namespace PocketGameDeveloper
{
    /// <summary>
    /// Makes the app's own package: the game "PocketGameDeveloper" that Game1 loads from this
    /// assembly's manifest resources. It runs the project's builders in an engine set up as Game1
    /// sets it up (the theme, its fonts and texture skins, saved as "UITheme" so that the theme is
    /// the asset at offset 0 of that file; then the overlays and game templates), saves the game
    /// and copies its files into the output folder, which the project embeds. The textures need the
    /// graphics device, so the window opens for one frame.
    /// </summary>
    public class PackageBuildGame : Game
    {
        public const string CommandLineSwitch = "--build-package";
        public const string PackageName = "PocketGameDeveloper";

        IFileSystemAccessor fileAccessor;
        string outputFolder;

        public PackageBuildGame(IFileSystemAccessor fileAccessor, string outputFolder)
        {
            new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            this.fileAccessor = fileAccessor;
            this.outputFolder = outputFolder;
        }

        /// <summary>
        /// The device keeps the game being built in a folder of its own, so that nothing a run of
        /// the app left there ends up in the package.
        /// </summary>
        public static void BuildPackage(string outputFolder)
        {
            string deviceFolder = Path.Combine(Path.GetTempPath(), "pocketgamedeveloper-package-" + Environment.ProcessId);
            Device.RootFolder = deviceFolder;

            Activity1 activity = new Activity1();
            ActivityHost.Attach(activity);
            using (PackageBuildGame game = new PackageBuildGame(new AndroidFileSystemAccessor(activity, activity), Path.GetFullPath(outputFolder)))
            {
                game.Run();
            }
            Directory.Delete(deviceFolder, true);
        }

        protected override void LoadContent()
        {
            var context = new Context(this, Content, GraphicsDevice, Services, fileAccessor, Window);
            var engine = new EngineInstance(context, new TouchObject(), true, new ILogWriter[] { new AndroidLogWriter() }, new StrayProtoBufSerializer(), new LoggingAnalyticsSystem(), new UserSettingsDictionarySystem(), new PerfMonitorSystem(), new Dictionary<Type, ISystem>());

            var assetCache = engine.GetSystem<IAssetCacheSystem>();
            var filePaths = engine.GetSystem<IFilePathSystem>();
            assetCache.LoadGame(PackageName, true, new FileDriveTypeDefinition(FileDriveType.Packaged), true);

            UITheme theme = new DefaultThemeBuilder(engine).BuildTheme(out DefaultTextureSkinBuilder skins);
            assetCache.SaveAssetToDisk(theme, filePaths.CreateAssetFileLocation<UITheme>("UITheme"));
            new TemplateGameTypeBuilder().BuildObjects(engine);
            assetCache.SaveGame();

            if (Directory.Exists(outputFolder))
            {
                Directory.Delete(outputFolder, true);
            }
            CopyFolder(filePaths.GameDirectory(), outputFolder);
            Exit();
        }

        static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
            {
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            }
            foreach (string folder in Directory.GetDirectories(from))
            {
                CopyFolder(folder, Path.Combine(to, Path.GetFileName(folder)));
            }
        }
    }
}

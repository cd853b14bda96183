/*
 * Maps each asset type to a file extension and a subdirectory, and builds asset paths from them
 * relative to the current game folder. The table is filled in the constructor. The game folder and
 * drive are set later through SetGameDirectory, and the file-system accessor is only fetched in
 * PostInitialize, so existence checks and default locations need that step first. It also tests
 * whether a folder looks like a game, and joins path parts with its own separator character.
 */
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Animation;
using CaldaTra.Platform;
using System;
using System.Text;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.UI;
using CaldaTra.Engine.Audio;
using CaldaTra.Scripting.ExecutionGraphs;
using CaldaTra.UI.UIRendering;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff;


namespace CaldaTra.Engine.Systems
{
  public class FilePathSystem : IFilePathSystem
  {
    //This must match the character used in the MSBuild scripts for the reported friendly file paths
    public const char PlatformIndependentSeparator = '`';


    private string gameDirectory;
    private FileDriveTypeDefinition driveLocation;

    /// <summary>
    /// Both tables are filled together by RegisterAssetExtensionAndDirectory, so a type present in
    /// one is present in the other.
    /// </summary>
    private Dictionary<Type, string> typeToExtension;
    private Dictionary<Type, string> typeToDirectory;

    //Really this is important, not the names... doesn't hurt to use it though
    public const string AssetCacheFilename = "AssetCache";
    public const string TypeManifestFilename = "TypeManifest";
    public const string PropertySystemFilename = "PropertySystem";

    public const string AssetCacheExtension = "asmnf";
    public const string TypeManifestExtension = "tpmnf";
    public const string PropertySystemExtension = "propsys";

    public const string UIThemeExtension = "uitheme";

    public const string AudioClipExtension = "aucl";
    public const string RawAudioSourceExtension = "raus";
    public const string ComposedAudioClipExtension = "caucl";

    public const string StateGraphExtension = "stgr";
    public const string StateGraph2Extension = "stgrt";
    public const string ExecGraphExtension = "exgr";

    public const string AudioDirectory = "Audio";


    private IFileSystemAccessor fileSystem;

    public FilePathSystem()
    {
      typeToExtension = new Dictionary<Type, string>();
      typeToDirectory = new Dictionary<Type, string>();
      // Until SetGameDirectory is called, game-specific paths come out relative, because combining
      // with an empty directory returns the other part unchanged.
      gameDirectory = string.Empty;

      registerKnownAssetTypes();
    }

    public void Initialize(ISystemProvider provider) { }
    public void PostInitialize(ISystemProvider provider)
    {
      fileSystem = provider.GetSystem<IFileSystemAccessor>();
    }

    private void registerKnownAssetTypes()
    {
      RegisterAssetExtensionAndDirectory(typeof(STexture), "stex", "Textures");
      RegisterAssetExtensionAndDirectory(typeof(SpriteAtlas), "sprt", "Sprites");
      RegisterAssetExtensionAndDirectory(typeof(SpriteAnimationCollection), "sanim", "SpriteAnimations");
      RegisterAssetExtensionAndDirectory(typeof(SpriteAnimation), "spranim", "SpriteAnimations");
      RegisterAssetExtensionAndDirectory(typeof(Scene), "scn", "Scenes");
      RegisterAssetExtensionAndDirectory(typeof(Shader), "shdr", "Shaders");
      RegisterAssetExtensionAndDirectory(typeof(Material), "mtrl", "Materials");
      RegisterAssetExtensionAndDirectory(typeof(SModel), "mdl", "Models");
      RegisterAssetExtensionAndDirectory(typeof(TextureFontContainer), "fnt", "Fonts");
      RegisterAssetExtensionAndDirectory(typeof(PrefabWrapper), "prfb", "Prefabs");
      RegisterAssetExtensionAndDirectory(typeof(AssetPackageItem), "aspkg", "AssetPackages");

      RegisterAssetExtensionAndDirectory(typeof(UITheme), UIThemeExtension, "UIThemes");
      RegisterAssetExtensionAndDirectory(typeof(UIScreen), "uiscrn", "UIScreens");

      // The manifest types have an empty directory, so their files sit at the game folder's root:
      // FormAssetPath<AssetManifest>("AssetCache") gives "AssetCache.asmnf".
      RegisterAssetExtensionAndDirectory(typeof(AssetManifest), AssetCacheExtension, string.Empty);
      RegisterAssetExtensionAndDirectory(typeof(TypeManifest), TypeManifestExtension, string.Empty);
      RegisterAssetExtensionAndDirectory(typeof(PropertySystem), PropertySystemExtension, string.Empty);

      RegisterAssetExtensionAndDirectory(typeof(RawAudioSource), RawAudioSourceExtension, AudioDirectory);
      RegisterAssetExtensionAndDirectory(typeof(AudioClip), AudioClipExtension, AudioDirectory);
      RegisterAssetExtensionAndDirectory(typeof(ComposedMusicAudioClip), ComposedAudioClipExtension, AudioDirectory);

      RegisterAssetExtensionAndDirectory(typeof(StateGraph), StateGraphExtension, "StateGraphs");
      RegisterAssetExtensionAndDirectory(typeof(StateGraphV2), StateGraph2Extension, "StateGraphs");
      RegisterAssetExtensionAndDirectory(typeof(ExecutionGraph), ExecGraphExtension, "ExecGraphs");
    }


    public void SetGameDirectory(string gameDirectory, FileDriveTypeDefinition gameDriveLocation)
    {
      this.gameDirectory = gameDirectory;
      this.driveLocation = gameDriveLocation;
    }

    public string GameDirectory()
    {
      return gameDirectory;
    }

    public FileDriveTypeDefinition GameDriveLocation()
    {
      return driveLocation;
    }

    public string DefaultGameLocation(FileDriveType driveType)
    {
      return fileSystem.DefaultGameLocation(driveType);
    }

    /// <summary>
    /// Bridges a Type known only at run time to the generic overload. It finds a method of this
    /// name with a single string parameter and invokes it for that type.
    /// </summary>
    public SerializedFileLocation CreateAssetFileLocation(string name, Type t)
    {
      MethodInfo method = typeof(FilePathSystem).GetRuntimeMethod("CreateAssetFileLocation", new[] { typeof(string) });
      method = method.MakeGenericMethod(t);
      return (SerializedFileLocation)method.Invoke(this, new object[] { name });
    }

    /// <summary>
    /// Uses the drive set by SetGameDirectory, or a default FileDriveTypeDefinition before that.
    /// </summary>
    public SerializedFileLocation CreateAssetFileLocation<T>(string name) where T : ISerializableReferenceAsset
    {
      return this.CreateAssetFileLocation<T>(name, this.driveLocation);
    }

    public SerializedFileLocation CreateAssetFileLocation<T>(string name, FileDriveTypeDefinition location) where T : ISerializableReferenceAsset
    {
      string filePath = this.FormAssetPath<T>(name);
      return new SerializedFileLocation(location, filePath);
    }

    public SerializedFileLocation CreateDuplicateSafeAssetFileLocation<T>(string name) where T : ISerializableReferenceAsset
    {
      string filePath = this.FormDuplicateSafeAssetPath<T>(name, driveLocation);
      return new SerializedFileLocation(driveLocation, filePath);
    }


    public string FormGameSpecificAssetPath<T>(string name) where T : ISerializableReferenceAsset
    {
      string assetPath = this.FormAssetPath<T>(name);
      return Path.Combine(gameDirectory, assetPath);
    }

    public string FormGameSpecificAssetTypeDirectory<T>() where T : ISerializableReferenceAsset
    {
      string dir = this.AssetSubdirectory<T>();
      return Path.Combine(gameDirectory, dir);
    }

    /// <summary>
    /// For STexture and the name "Hero" this joins Textures and "Hero.stex" with the platform's
    /// directory separator.
    /// </summary>
    public string FormAssetPath<T>(string name) where T : ISerializableReferenceAsset
    {
      string extension = this.FileExtension<T>();
      string dir = this.AssetSubdirectory<T>();

      return Path.Combine(dir, name + "." + extension);
    }

    /// <summary>
    /// Tries the plain name first, then appends _1, _2 and so on: if "Textures/Hero.stex" exists on
    /// that drive, the result is "Textures/Hero_1.stex". The check uses the relative path, and the
    /// loop runs until a free name is found.
    /// </summary>
    public string FormDuplicateSafeAssetPath<T>(string name, FileDriveTypeDefinition location) where T : ISerializableReferenceAsset
    {
      string extension = this.FileExtension<T>();
      string extUse = "." + extension;
      string dir = this.AssetSubdirectory<T>();

      string targetPath = Path.Combine(dir, name);
      string append = "";
      int i = 0;
      string final = targetPath + append + extUse;
      while (fileSystem.FileExists(final, location))
      {
        i++;
        append = "_" + i.ToString();
        final = targetPath + append + extUse;
      }

      return final;
    }

    public string FormExtendedName<T>(string name) where T : ISerializableReferenceAsset
    {
      string dir = AssetSubdirectory<T>();
      return Path.Combine(dir, name);
    }

    public string FileExtension<T>()
    {
      // An unregistered type throws KeyNotFoundException; there is no fallback extension.
      return typeToExtension[typeof(T)];
    }

    public string AssetSubdirectory<T>()
    {
      return typeToDirectory[typeof(T)];
    }

    public void RegisterAssetExtensionAndDirectory(Type assetType, string extension, string directory)
    {
      // Dictionary.Add throws ArgumentException when the type is already registered, and that
      // includes the built-in types.
      typeToExtension.Add(assetType, extension);
      typeToDirectory.Add(assetType, directory);
    }


    /// <summary>
    /// Any one of the three manifest files on the packaged drive is enough for the folder to count
    /// as a game.
    /// </summary>
    public bool IsPossibleGameDirectory(string pathToGameFolder)
    {
      string assetCachePath = Path.Combine(pathToGameFolder, AssetCacheFilename + "." + AssetCacheExtension);
      string propSystemPath = Path.Combine(pathToGameFolder, PropertySystemFilename + "." + PropertySystemExtension);
      string typeManifestPath = Path.Combine(pathToGameFolder, TypeManifestFilename + "." + TypeManifestExtension);

      bool cache = fileSystem.FileExists(assetCachePath, new FileDriveTypeDefinition(FileDriveType.Packaged));
      bool prop = fileSystem.FileExists(propSystemPath, new FileDriveTypeDefinition(FileDriveType.Packaged));
      bool type = fileSystem.FileExists(typeManifestPath, new FileDriveTypeDefinition(FileDriveType.Packaged));

      return cache || prop || type;
    }


    /// <summary>
    /// Joins parts with the backtick separator, adding it only where a part does not already end
    /// with one: ("a", "b`", "c") gives "a`b`c". The last part gets no trailing separator, and an
    /// empty argument list throws IndexOutOfRangeException.
    /// </summary>
    public string PlatformIndependentPathCombine(params string[] args)
    {
      StringBuilder builder = new StringBuilder();

      int argLength = args.Length;
      for (int i = 0; i < argLength - 1; ++i)
      {
        string part = args[i];
        builder.Append(part);

        if (!part.EndsWith(PlatformIndependentSeparator.ToString(), StringComparison.InvariantCulture))
        {
          builder.Append(PlatformIndependentSeparator);
        }
      }
      builder.Append(args[argLength - 1]);

      return builder.ToString();
    }
  }
}

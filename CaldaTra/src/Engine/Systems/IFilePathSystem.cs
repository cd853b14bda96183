/*
 * Contract for building asset file locations and paths. The game directory and its drive are set
 * together through SetGameDirectory, asset types are registered with an extension and a
 * subdirectory, and the Create and Form methods turn an asset name and type into
 * SerializedFileLocation values or path strings.
 */
using CaldaTra.Engine.Referencing;
using System;
using CaldaTra.Engine.Serialization;
using CaldaTra.Platform;

namespace CaldaTra.Engine.Systems
{
    /// <summary>
    /// Provides and expects cross-platform supported directories. Also still handling some game-logic
    /// of where to stick files because ugh.
    /// </summary>
    public interface IFilePathSystem : ISystem
    {
        void SetGameDirectory(string gameDirectory, FileDriveTypeDefinition driveLocation);

        string GameDirectory();

        /// <summary>
        /// Returns the drive set by SetGameDirectory, the one the game's files are read from.
        /// </summary>
        FileDriveTypeDefinition GameDriveLocation();

        /// <summary>
        /// This overload takes a runtime Type for callers that only know the asset type at runtime;
        /// the generic forms constrain T to ISerializableReferenceAsset at compile time.
        /// </summary>
        SerializedFileLocation CreateAssetFileLocation(string name, Type t);

        SerializedFileLocation CreateAssetFileLocation<T>(string name) where T : ISerializableReferenceAsset;

        SerializedFileLocation CreateAssetFileLocation<T>(string name, FileDriveTypeDefinition location) where T : ISerializableReferenceAsset;

        SerializedFileLocation CreateDuplicateSafeAssetFileLocation<T>(string name) where T : ISerializableReferenceAsset;

        string FormGameSpecificAssetPath<T>(string name) where T : ISerializableReferenceAsset;

        string FormGameSpecificAssetTypeDirectory<T>() where T : ISerializableReferenceAsset;

        string FormAssetPath<T>(string name) where T : ISerializableReferenceAsset;

        string FormDuplicateSafeAssetPath<T>(string name, FileDriveTypeDefinition location) where T : ISerializableReferenceAsset;

        string FormExtendedName<T>(string name) where T : ISerializableReferenceAsset;

        string FileExtension<T>();

        string DefaultGameLocation(FileDriveType driveType);

        string AssetSubdirectory<T>();

        /// <summary>
        /// Takes params string[], so any number of path segments can be passed as separate
        /// arguments.
        /// </summary>
        string PlatformIndependentPathCombine(params string[] args);

        /// <summary>
        /// Registers an extension and a directory for each asset Type; FileExtension&lt;T&gt; and
        /// AssetSubdirectory&lt;T&gt; take the type as a generic argument instead.
        /// </summary>
        void RegisterAssetExtensionAndDirectory(Type assetType, string extension, string directory);


        bool IsPossibleGameDirectory(string pathToGameFolder);
    }
}

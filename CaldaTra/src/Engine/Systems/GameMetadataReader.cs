/*
 * Loads the key-value metadata from a game folder's GameMetadata.json once, at construction, and
 * serves a few known keys as properties. Any failure to read or parse the file leaves an empty set
 * and ActuallyHasMetadata false. SetKeyAndSave changes one key and writes the whole set back as
 * JSON.
 */
using CaldaTra.Platform;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;


namespace CaldaTra.Engine.Systems
{
  public class GameMetadataReader
  {
    private Dictionary<string, string> loadedMetadata;
    private IFileSystemAccessor fileSystem;

    public bool ActuallyHasMetadata { get; private set; }

    public string UniqueGameId
    {
      get
      {
        string value;
        // Unlike the other properties, a missing id falls back to Guid.Empty in string form rather
        // than null.
        if (!loadedMetadata.TryGetValue("UniqueGameId", out value))
          return System.Guid.Empty.ToString();
        return value;
      }
    }

    public string GameFriendlyName
    {
      get
      {
        string value;
        if (!loadedMetadata.TryGetValue("GameName", out value))
          return null;
        return value;
      }
    }


    public string GameDeveloperName
    {
      get
      {
        string value;
        if (!loadedMetadata.TryGetValue("DeveloperName", out value))
          return null;
        return value;
      }
    }


    public string StartingSceneID
    {
      get
      {
        string value;
        if (!loadedMetadata.TryGetValue("StartingScene", out value))
          return null;
        return value;
      }
    }


    public GameMetadataReader(ISystemProvider systemProvider, string pathToGame)
    {
      fileSystem = systemProvider.GetSystem<IFileSystemAccessor>();
      LoadMetadata(pathToGame);
    }


    /// <summary>
    /// The path is not stored, so callers pass the game folder again. If loading had failed, the
    /// written file holds only the keys set since then.
    /// </summary>
    public void SetKeyAndSave(string pathToGame, string key, string value)
    {
      loadedMetadata[key] = value;

      string metadataPath = Path.Combine(pathToGame, "GameMetadata.json");
      using (Stream stream = fileSystem.FileWriteStream(metadataPath, new FileDriveTypeDefinition()))
      {
        DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(Dictionary<string, string>));
        jsonSerializer.WriteObject(stream, loadedMetadata);
      }
    }


    private void LoadMetadata(string pathToGame)
    {
      string metadataPath = Path.Combine(pathToGame, "GameMetadata.json");
      // A missing file, an unreadable stream and malformed JSON all end in the catch below, so
      // construction does not throw from here.
      try
      {
        using (Stream stream = fileSystem.FileReadStream(metadataPath, new FileDriveTypeDefinition()))
        {
          DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(Dictionary<string, string>));
          object obj = jsonSerializer.ReadObject(stream);
          loadedMetadata = obj as Dictionary<string, string>;
          ActuallyHasMetadata = true;
        }
      }
      catch (Exception)
      {
        loadedMetadata = new Dictionary<string, string>();
        ActuallyHasMetadata = false;
      }
    }
  }
}

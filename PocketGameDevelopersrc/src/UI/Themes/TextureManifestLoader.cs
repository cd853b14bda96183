/*
 * Loads a JSON texture manifest embedded in an assembly and turns each entry into a texture, then
 * into an atlas sprite, a saved and registered raw texture, or both. LoadEmbeddedManifest first
 * reads and deserializes the manifest, then validates every entry before creating any texture.
 * Each entry gets a sampler and a texture from the factory, which is handed to the caller's
 * callback before the output steps run. An exception in any entry is wrapped with that entry's key
 * and content path and ends the loop, leaving earlier entries already assigned and registered.
 */
using Microsoft.Xna.Framework.Graphics;
using CaldaTra.Engine.AssetManagement;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Systems;
using CaldaTra.Graphics;
using System.Reflection;
using System.Text.Json;

namespace PocketGameDeveloper.src.UI.Themes
{
    public class TextureManifestLoader
    {
        private readonly TextureFactory textureFactory;
        private readonly IAssetCacheSystem assetCacheSystem;
        private readonly IFilePathSystem filePathSystem;
        /// <summary>
        /// Receives the created texture plus its width and height and returns a sprite handle; it
        /// is called only for AtlasSprite or Both entries.
        /// </summary>
        private readonly Func<STexture, int, int, CaldaTra.Engine.Referencing.ObjectHandle<SpriteImage>> atlasAdder;

        public TextureManifestLoader(
            TextureFactory textureFactory,
            IAssetCacheSystem assetCacheSystem,
            IFilePathSystem filePathSystem,
            Func<STexture, int, int, CaldaTra.Engine.Referencing.ObjectHandle<SpriteImage>> atlasAdder)
        {
            ArgumentNullException.ThrowIfNull(textureFactory);
            ArgumentNullException.ThrowIfNull(assetCacheSystem);
            ArgumentNullException.ThrowIfNull(filePathSystem);
            ArgumentNullException.ThrowIfNull(atlasAdder);

            this.textureFactory = textureFactory;
            this.assetCacheSystem = assetCacheSystem;
            this.filePathSystem = filePathSystem;
            this.atlasAdder = atlasAdder;
        }

        /// <summary>
        /// Because validation covers the whole manifest up front, a null entry, blank key or path,
        /// or duplicate key anywhere fails before any texture is created or any callback runs.
        /// </summary>
        public void LoadEmbeddedManifest(
            Assembly sourceAssembly,
            string resourceNameSuffix,
            Action<string, CaldaTra.Engine.Referencing.ObjectHandle<STexture>> assignLoadedTexture)
        {
            ArgumentNullException.ThrowIfNull(sourceAssembly);
            ArgumentNullException.ThrowIfNull(assignLoadedTexture);
            if (string.IsNullOrWhiteSpace(resourceNameSuffix))
                throw new ArgumentException("Manifest resource suffix is required.", nameof(resourceNameSuffix));

            TextureManifestDefinition manifest = ReadManifest(sourceAssembly, resourceNameSuffix);
            ValidateManifest(manifest);

            foreach (TextureManifestEntry entry in manifest.Entries)
            {
                try
                {
                    // An enum value outside the two known samplers makes ResolveSampler throw,
                    // which the catches below wrap with this entry's key.
                    TextureSamplerKey sampler = ResolveSampler(entry.Sampler);
                    CaldaTra.Engine.Referencing.ObjectHandle<STexture> textureHandle =
                        textureFactory.CreateTextureFromContent(entry.ContentPath, sampler);

                    // The callback runs before the atlas and save steps, so if one of those fails,
                    // the caller still holds this entry's texture.
                    assignLoadedTexture(entry.Key, textureHandle);

                    // Both satisfies this check and the RawTexture check below, so such an entry
                    // is added to the atlas and also saved to disk.
                    if (entry.OutputMode == TextureManifestOutputMode.AtlasSprite ||
                        entry.OutputMode == TextureManifestOutputMode.Both)
                    {
                        // The sprite spans the full texture, since the texture's own width and
                        // height are passed as the sprite size.
                        var spriteHandle = atlasAdder(textureHandle.Ref, textureHandle.Ref.Width, textureHandle.Ref.Height);
                        // The sprite handle is registered under the entry key, not under
                        // SaveAssetName.
                        assetCacheSystem.RegisterSpecialNameForAsset(entry.Key, spriteHandle);
                    }

                    if (entry.OutputMode == TextureManifestOutputMode.RawTexture ||
                        entry.OutputMode == TextureManifestOutputMode.Both)
                    {
                        // A blank SaveAssetName falls back to Key; for a Both entry without a save
                        // name, the same name is then passed to both registrations, first with the
                        // sprite and then with the texture.
                        string saveName = string.IsNullOrWhiteSpace(entry.SaveAssetName) ? entry.Key : entry.SaveAssetName;
                        assetCacheSystem.SaveAssetToDisk(
                            textureHandle,
                            filePathSystem.CreateAssetFileLocation<STexture>(saveName));
                        // Registration happens only after SaveAssetToDisk returns, so a failed
                        // save leaves this name unregistered.
                        assetCacheSystem.RegisterSpecialNameForAsset(saveName, textureHandle);
                    }
                }
                catch (FileNotFoundException ex)
                {
                    // Every catch below builds the same message, so any failure surfaces as
                    // InvalidOperationException naming the entry, with the cause kept as the inner
                    // exception.
                    throw new InvalidOperationException(
                        $"Failed to process manifest texture entry '{entry.Key}' at content path '{entry.ContentPath}'.",
                        ex);
                }
                catch (DirectoryNotFoundException ex)
                {
                    throw new InvalidOperationException(
                        $"Failed to process manifest texture entry '{entry.Key}' at content path '{entry.ContentPath}'.",
                        ex);
                }
                catch (ArgumentException ex)
                {
                    throw new InvalidOperationException(
                        $"Failed to process manifest texture entry '{entry.Key}' at content path '{entry.ContentPath}'.",
                        ex);
                }
                catch (InvalidOperationException ex)
                {
                    throw new InvalidOperationException(
                        $"Failed to process manifest texture entry '{entry.Key}' at content path '{entry.ContentPath}'.",
                        ex);
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException(
                        $"Failed to process manifest texture entry '{entry.Key}' at content path '{entry.ContentPath}'.",
                        ex);
                }
            }
        }

        /// <summary>
        /// The suffix match ignores case and takes the first matching name, so when several
        /// resources share the suffix, the order returned by GetManifestResourceNames decides which
        /// one is read.
        /// </summary>
        private static TextureManifestDefinition ReadManifest(Assembly sourceAssembly, string resourceNameSuffix)
        {
            string[] resourceNames = sourceAssembly.GetManifestResourceNames();
            string? resourceName = resourceNames.FirstOrDefault(x => x.EndsWith(resourceNameSuffix, StringComparison.OrdinalIgnoreCase));
            if (resourceName == null)
                throw new InvalidOperationException($"Could not find texture manifest resource ending with '{resourceNameSuffix}'.");

            using Stream? resourceStream = sourceAssembly.GetManifestResourceStream(resourceName);
            if (resourceStream == null)
                throw new InvalidOperationException($"Manifest resource stream not found for '{resourceName}'.");

            // Property names match regardless of case and enums are read by name; a missing
            // Sampler or OutputMode field deserializes to the first member, PointClamp or
            // AtlasSprite.
            TextureManifestDefinition? manifest = JsonSerializer.Deserialize<TextureManifestDefinition>(resourceStream, new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true,
                Converters =
                {
                    new System.Text.Json.Serialization.JsonStringEnumConverter()
                }
            });

            // Deserialize returns null when the resource holds the JSON literal null.
            if (manifest == null)
                throw new InvalidOperationException($"Failed to deserialize texture manifest '{resourceName}'.");

            return manifest;
        }

        private static void ValidateManifest(TextureManifestDefinition manifest)
        {
            ArgumentNullException.ThrowIfNull(manifest);
            // A manifest with no entries list fails here with ArgumentNullException rather than
            // the InvalidOperationException used for entry problems.
            ArgumentNullException.ThrowIfNull(manifest.Entries);

            // Keys are compared ignoring case, so "Button" and "button" count as duplicates.
            HashSet<string> keys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (TextureManifestEntry entry in manifest.Entries)
            {
                if (entry == null)
                    throw new InvalidOperationException("Manifest contains a null entry.");
                if (string.IsNullOrWhiteSpace(entry.Key))
                    throw new InvalidOperationException("Manifest contains an entry with empty key.");
                if (string.IsNullOrWhiteSpace(entry.ContentPath))
                    throw new InvalidOperationException($"Manifest entry '{entry.Key}' has empty content path.");
                if (!keys.Add(entry.Key))
                    throw new InvalidOperationException($"Manifest contains duplicate key '{entry.Key}'.");
            }
        }

        /// <summary>
        /// Maps manifest sampler names to a filter and address mode, both clamping at edges; for
        /// example, LinearClamp becomes Linear filtering with Clamp addressing.
        /// </summary>
        private static TextureSamplerKey ResolveSampler(TextureManifestSampler sampler)
        {
            return sampler switch
            {
                TextureManifestSampler.PointClamp => new TextureSamplerKey(TextureFilter.Point, TextureAddressMode.Clamp),
                TextureManifestSampler.LinearClamp => new TextureSamplerKey(TextureFilter.Linear, TextureAddressMode.Clamp),
                _ => throw new InvalidOperationException($"Unsupported texture sampler '{sampler}'.")
            };
        }
    }

    /// <summary>
    /// One manifest row; Key must be non-blank and unique ignoring case, ContentPath non-blank, and
    /// SaveAssetName may be blank.
    /// </summary>
    public class TextureManifestEntry
    {
        public string Key { get; set; }
        public string ContentPath { get; set; }
        public TextureManifestSampler Sampler { get; set; }
        public TextureManifestOutputMode OutputMode { get; set; }
        public string SaveAssetName { get; set; }
    }

    public class TextureManifestDefinition
    {
        public int Version { get; set; }
        public List<TextureManifestEntry> Entries { get; set; }
    }

    /// <summary>
    /// Chooses whether an entry becomes an atlas sprite, a saved raw texture, or both.
    /// </summary>
    public enum TextureManifestOutputMode
    {
        AtlasSprite,
        RawTexture,
        Both
    }

    /// <summary>
    /// Sampler names accepted in the manifest.
    /// </summary>
    public enum TextureManifestSampler
    {
        PointClamp,
        LinearClamp
    }
}

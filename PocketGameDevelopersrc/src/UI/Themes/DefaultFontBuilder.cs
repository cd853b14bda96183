/*
 * Builds the default UI font from seven Arial sprite fonts, saves it to disk and registers it
 * under a special name. The constructor resolves the needed systems from the provider once, and
 * GenerateFonts uses them. UIFont stays null until GenerateFonts has run, so it must be called
 * before UIFont is read.
 */
using CaldaTra.Engine.AssetManagement;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using System.Collections.Generic;

namespace PocketGameDeveloper.src.UI.Themes
{
	public class DefaultFontBuilder
	{
		public ObjectHandle<TextureFontContainer> UIFont { get; private set; }

		private ISystemProvider systemProvider;
		private IAssetFactorySystem assetFactorySystem;
		private ISerializationSystem serializationSystem;
		private IAssetCacheSystem assetCacheSystem;
		private IFilePathSystem filePathSystem;

		public DefaultFontBuilder(ISystemProvider systemProvider)
		{
			this.systemProvider = systemProvider;
			assetFactorySystem = systemProvider.GetSystem<IAssetFactorySystem>();
			serializationSystem = systemProvider.GetSystem<ISerializationSystem>();
			assetCacheSystem = systemProvider.GetSystem<IAssetCacheSystem>();
			filePathSystem = systemProvider.GetSystem<IFilePathSystem>();
		}

		public void GenerateFonts()
		{
			// Each key matches the number in its sprite font path, 24 through 72 in steps of 8.
			UIFont = assetFactorySystem.AssetFactory<TextureFontFactory>().ConstructTextureFontContainerFromSpriteFonts(new Dictionary<int, string>()
			{
				{24, @"Fonts\Arial24"},
				{32, @"Fonts\Arial32"},
				{40, @"Fonts\Arial40"},
				{48, @"Fonts\Arial48"},
				{56, @"Fonts\Arial56"},
				{64, @"Fonts\Arial64"},
				{72, @"Fonts\Arial72"}
			});

			// The asset file is named UIFont, while the cache name is DefaultFont.
			assetCacheSystem.SaveAssetToDisk(UIFont, filePathSystem.CreateAssetFileLocation<TextureFontContainer>("UIFont"));
			assetCacheSystem.RegisterSpecialNameForAsset("DefaultFont", UIFont);
		}
	}
}

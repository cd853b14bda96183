/*
 * Carries the game picker's result back to its caller: either an existing game's metadata, or a
 * request for a new game with a chosen asset pack and a default-objects flag. Result tells which
 * set of properties the constructor filled.
 */
using PocketGameDeveloper.src.LoadedGameModels;
using CaldaTra.Engine.ContentTypes;

namespace PocketGameDeveloper.src.UI.Screens.GameCreation
{
    public class ExistingGamePickerIntentResult
    {
        public enum ResultType
        {
            NewGame,
            ExistingGame,
            /// <summary>
            /// Shares NewGame's value, so a comparison against either name matches the same result.
            /// </summary>
            NewGameTemplate = NewGame
        }

        public ResultType Result { get; set; }

        public GameMetadataBL ExistingGamePicked { get; set; }

        public bool UseDefaultObjectsInNewGame { get; set; }

        public AssetPackageItem NewGamePickedAssetPack { get; set; }

        public ExistingGamePickerIntentResult(GameMetadataBL existingGamePicked)
        {
            this.Result = ResultType.ExistingGame;
            this.ExistingGamePicked = existingGamePicked;
        }

        public ExistingGamePickerIntentResult(bool useDefaultObjects, AssetPackageItem pickedAssetPack)
        {
            this.Result = ResultType.NewGame;
            this.UseDefaultObjectsInNewGame = useDefaultObjects;
            this.NewGamePickedAssetPack = pickedAssetPack;
        }
    }
}

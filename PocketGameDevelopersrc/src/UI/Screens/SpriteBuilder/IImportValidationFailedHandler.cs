/*
 * Contract called when a sprite animation package fails validation; it receives the manifest path
 * and the validation results and returns a string.
 */
using CaldaTra.Engine.Animation;
using static CaldaTra.Engine.Animation.SpriteAnimationExporterImporter;

namespace PocketGameDeveloper.src.UI.Screens.SpriteBuilder {
    public interface IImportValidationFailedHandler {
        string HandleImportFailed(string pathToManifest, ValidateSpriteAnimationsPackageResults validateResults);
    }
}

/*
 * Constant page identifiers for the level editor and the sprite editor screens.
 */
namespace PocketGameDeveloper.src {
    public static class PageNames {
        public const string LevelEditor = "LevelEditor";
        public const string SpriteEditor = "SpriteEditor";
    }
}

/*
 * Holds the string names of analytics events and their attribute keys, plus two helpers. Each
 * helper bundles game-creation or game-load details into a key/value dictionary and passes it to
 * the analytics system's LogCustom under the matching event name. Callers supply the analytics
 * system, and nothing is stored here.
 */
using CaldaTra.Engine.Systems;
using System.Collections.Generic;

namespace PocketGameDeveloper.src
{
    public static class AnalyticsConsts
    {
        public const string EventNamePageEnter = "PageEnter";
        public const string EventAttributePageName = "PageName";

        public const string EventNamePageLeave = "PageLeave";
        public const string EventAttributePageLeaveDuration = "PageDuration";
        public const string EventNameFeedbackClicked = "FeedbackClicked";

        public const string EventNameSpriteBrushChanged = "SpriteBrushChanged";
        public const string EventAttributeOldSpriteBrush = "OldSpriteBrush";
        public const string EventAttributeNewSpriteBrush = "NewSpriteBrush";
        public const string EventAttributeSpriteBrushTransition = "SpriteBrushTransition";

        public const string EventNameNewGameCreated = "NewGameCreated";
        /// <summary>
        /// The new-game and game-loaded events both use the key string "GameType", so a value under
        /// that key is the game type whichever of the two events it came from.
        /// </summary>
        public const string NewGameCreatedAttributeGameType = "GameType";
        public const string NewGameCreatedAttributeNumberOfExistingGames = "ExistingGameCount";
        public const string EventNameGameLoaded = "ExistingGameLoaded";
        public const string GameLoadedAttributeGameType = "GameType";
        public const string GameLoadedAttributeAvailableEntityCount = "AvailableEntities";
        public const string GameLoadedAttributeEntitiesInLevelCount = "LevelEntityCount";
        public const string GameLoadedAttributeGameId = "GameId";

        /// <summary>
        /// Logs one NewGameCreated event with two attributes; the count goes into the object-valued
        /// dictionary as an int, not as text.
        /// </summary>
        public static void AnalyticsNewGameCreated(IAnalyticsSystem analytics, string gameType, int numberOfExistingGames)
        {
            analytics.LogCustom(EventNameNewGameCreated, new Dictionary<string, object>()
            {
                { NewGameCreatedAttributeGameType, gameType },
                { NewGameCreatedAttributeNumberOfExistingGames, numberOfExistingGames }
            });
        }

        /// <summary>
        /// Logs one ExistingGameLoaded event with four attributes: the two counts go in as ints and
        /// the game id goes in as given.
        /// </summary>
        public static void AnalyticsExistingGameLoaded(IAnalyticsSystem analytics, string gameType, int availableEntities, int levelEntitiesCount, string gameId)
        {
            analytics.LogCustom(EventNameGameLoaded, new Dictionary<string, object>()
            {
                { GameLoadedAttributeGameType, gameType },
                { GameLoadedAttributeAvailableEntityCount, availableEntities },
                { GameLoadedAttributeEntitiesInLevelCount, levelEntitiesCount },
                { GameLoadedAttributeGameId, gameId }
            });
        }
    }
}

/*
 * Defines the play screen's view model and a nested level model, both raising change notifications
 * when their properties are written. PlayScreenModel exposes a conflict phrase and a current
 * level, each writable only from inside the class. LevelModel groups a level's action list,
 * numeric id, conflict phrase and a phrase-map string. It also has a public dictionary mapping
 * ints to LevelModel instances.
 */
using Microsoft.Xna.Framework.Graphics;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Platform;
using CaldaTra.Structures;
using System.Collections.Generic;

namespace PocketGameDeveloper.src.UI.Screens.TUTRIAL.Screens
{
    public class PlayScreenModel : BasePropertyChangeNotifier
    {
        private string conflict;

        public string Conflict
        {
            get
            {
                return this.conflict;
            }
            private set
            {
                this.conflict = value;
                this.NotifyPropertyChange(nameof(Conflict));
            }
        }

        private LevelModel currentLevel;

        public LevelModel CurrentLevel
        {
            get
            {
                return this.currentLevel;
            }
            private set
            {
                this.currentLevel = value;
                this.NotifyPropertyChange(nameof(CurrentLevel));
            }
        }

        /// <summary>
        /// Sets Conflict through its private setter rather than the field, so a notification for
        /// Conflict fires during construction.
        /// </summary>
        public PlayScreenModel(ISystemProvider systemProvider)
        {
            Conflict = "This is the default phrase.";
        }

        /// <summary>
        /// Nested in PlayScreenModel, so outside code names it PlayScreenModel.LevelModel, as the
        /// main menu does when casting its DataContext.
        /// </summary>
        public class LevelModel : BasePropertyChangeNotifier
        {
            private NotifyingList<string> actionList;


            public NotifyingList<string> ActionList
            {
                get
                {
                    return this.actionList;
                }
                private set
                {
                    this.actionList = value;
                    this.NotifyPropertyChange(nameof(ActionList));
                }
            }

            private int levelID;


            public int LevelID
            {
                get
                {
                    return this.levelID;
                }
                private set
                {
                    this.levelID = value;
                    this.NotifyPropertyChange(nameof(LevelID));
                }
            }

            private string conflictPhrase;

            public string ConflictPhrase
            {
                get
                {
                    return this.conflictPhrase;
                }
                private set
                {
                    this.conflictPhrase = value;
                    this.NotifyPropertyChange(nameof(ConflictPhrase));
                }
            }

            private string mapOfPhrases;

            public string MapOfPhrases
            {
                get
                {
                    return this.mapOfPhrases;
                }
                private set
                {
                    this.mapOfPhrases = value;
                    this.NotifyPropertyChange(nameof(MapOfPhrases));
                }
            }
            /// <summary>
            /// An instance field, so every LevelModel starts with its own empty map rather than
            /// sharing one.
            /// </summary>
            public Dictionary<int, LevelModel> idlevelmap = new Dictionary<int, LevelModel>();

            /// <summary>
            /// Adds the given entries to a new NotifyingList rather than keeping the caller's List
            /// object, so later edits to that List do not reach ActionList. Fields are written
            /// directly, so no notifications fire, and MapOfPhrases stays null.
            /// </summary>
            public LevelModel(List<string> actionList, int levelID, string conflictPhrase, ISystemProvider systemProvider)
            {
                this.actionList = new NotifyingList<string>();
                this.actionList.AddRange(actionList);
                this.levelID = levelID;
                this.conflictPhrase = conflictPhrase;
            }
        }

    }
}

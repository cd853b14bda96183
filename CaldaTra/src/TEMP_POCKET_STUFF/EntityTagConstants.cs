/*
 * Assigns six game roles (player, monster, environment block, boss, collectable, projectile) to
 * the generic engine tags Tag10 through Tag15 and pairs each role with a display name.
 * PopulateToolWithPocketDefaults registers those names with the editor's tag tool, so the tags
 * appear under readable names.
 */
using CaldaTra.Engine.Entities;

namespace CaldaTra.TEMP_POCKET_STUFF
{
    public static class EntityTagConstants
    {
        #region Entity Tags

        /// <summary>
        /// Each role uses a distinct engine tag; changing one value here moves that role to a
        /// different tag everywhere the constant is used, and as a C# const it is compiled into
        /// referencing code.
        /// </summary>
        public const EntityTags PocketPlayerTag = EntityTags.Tag10;
        public const EntityTags PocketMonsterTag = EntityTags.Tag11;
        public const EntityTags PocketEnvironmentBlockTag = EntityTags.Tag12;
        public const EntityTags PocketBossTag = EntityTags.Tag13;
        public const EntityTags PocketCollectableTag = EntityTags.Tag14;
        public const EntityTags PocketProjectileTag = EntityTags.Tag15;

        #endregion

        #region Tag Names

        /// <summary>
        /// Display names shown in the editor, matched to the tags above by the calls below.
        /// </summary>
        public const string TagNamePlayer = "Player";
        public const string TagNameMonster = "Monster";
        public const string TagNameEnvironmentBlock = "Environment Block";
        public const string TagNameBoss = "Boss";
        public const string TagNameCollectable = "Collectable";
        public const string TagNameProjectile = "Projectile";

        #endregion

        /// <summary>
        /// Populates a given EntityTagTool with Pocket tag names, so the editor can show them with user-defined names
        /// </summary>
        public static void PopulateToolWithPocketDefaults(Engine.EditorTools.EntityTagTool tool)
        {
            // One call per role; a new role needs a tag constant, a name constant and a matching
            // call here.
            tool.SetTagName(PocketPlayerTag, TagNamePlayer);
            tool.SetTagName(PocketMonsterTag, TagNameMonster);
            tool.SetTagName(PocketEnvironmentBlockTag, TagNameEnvironmentBlock);
            tool.SetTagName(PocketBossTag, TagNameBoss);
            tool.SetTagName(PocketCollectableTag, TagNameCollectable);
            tool.SetTagName(PocketProjectileTag, TagNameProjectile);
        }
    }
}

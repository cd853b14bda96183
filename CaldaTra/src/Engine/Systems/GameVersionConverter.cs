/*
 * Migrates a game's sprite animation data from version 0 or 1 to version 2. ConvertGame backs up
 * the game directory, runs the conversion, and reports the result through the analytics system,
 * rethrowing any failure. The conversion has two passes. First it visits prefab assets whose root
 * entity has a sprite animator, copies each animation in the attached collection into that
 * prefab's sprite animation tool, and records old-to-new pairs. Then it visits scenes, clears
 * their collections, and repoints default and property-bag animation references through that
 * mapping. The scene pass only reads the mapping the prefab pass built, so the order matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.TEMP_POCKET_STUFF;

namespace CaldaTra.Engine.Systems
{
    public static class GameVersionConverter
    {
        /// <summary>
        /// Backs up the game and converts its sprite animations from version 0/1 to version 2.
        /// </summary>
        public static void ConvertGame(ISystemProvider systemProvider, IAssetCacheSystem assetCache, int currentVersion)
        {
            //does the update version equal the number specified here with the update logic
            if(currentVersion == 0 || currentVersion == 1)
            {
                // Any other version, including 2, falls through without a backup or any change.
                // This method never writes the new version number itself.
                IFilePathSystem pathSystem = systemProvider.GetSystem<IFilePathSystem>();
                string gamePath = pathSystem.GameDirectory();
                // The backup is taken before any asset is changed.
                AssetCacheSystem.DoGameBackup(systemProvider, gamePath);
                try
                {
                    GameVersionConverter.ConvertCaldaTraV1_V2(systemProvider, assetCache);
                }
                catch (System.Exception e)
                {
                    // The failure path logs an event keyed by the game's unique id, sets a crash
                    // key such as "Convert 1 to 2", and records the exception. "throw;" then
                    // rethrows it with its original stack trace.
                    systemProvider.GetSystem<IAnalyticsSystem>().LogCustom("GameConversionFailed", new Dictionary<string, object>()
                        {
                            { "GameId", systemProvider.GetSystem<IGameMetadataSystem>().UniqueGameId }
                        });

                    systemProvider.GetSystem<IAnalyticsSystem>().CrashSetString("Scenario", "Convert " + currentVersion + " to 2");
                    systemProvider.GetSystem<IAnalyticsSystem>().CrashRecordException(e);
                    throw;
                }

                // Reached only when the conversion returned without throwing.
                systemProvider.GetSystem<IAnalyticsSystem>().LogCustom("GameConversionSuccess", new Dictionary<string, object>()
                    {
                        { "GameId", systemProvider.GetSystem<IGameMetadataSystem>().UniqueGameId }
                    });
            }
        }

        //going from v1 spritesheet stuff to v2 spritesheet stuff
        public static void ConvertCaldaTraV1_V2(ISystemProvider systemProvider, IAssetCacheSystem assetCache)
        {
            ILogSystem logSystem = systemProvider.GetSystem<ILogSystem>();
            // Logged at critical level, so the conversion shows up even with quieter log settings.
            logSystem.LogCritical("Converting game {0} from v1 to v2", logSystem.GameName);
            //alright this is what we're doing, finding all animations
            IEditorToolsSystem editorTools = systemProvider.GetSystem<IEditorToolsSystem>();

            //all prefab assets with their prefab roots being a sprite animator
            System.Collections.Generic.HashSet<ulong> spriteAnimatorAssets = assetCache.AllAssetIdsOfType<PrefabWrapper>();
            //this system is a bit greedy, but we're looking for the new animations to come out in another way than the sprite animator
            System.Collections.Generic.Dictionary<SpriteAnimation, SpriteAnimation> oldAnimToNewAnim = new System.Collections.Generic.Dictionary<SpriteAnimation, SpriteAnimation>();
            // Records every tool whose saving was paused, so each one can be unpaused after the
            // loop, once all prefabs have been processed.
            System.Collections.Generic.List<CaldaTra.Engine.EditorTools.SpriteAnimationTool> toolsCreated = new System.Collections.Generic.List<CaldaTra.Engine.EditorTools.SpriteAnimationTool>();

            // Paired with FinishToolTransaction after the prefab loop. The scene pass runs outside
            // the transaction.
            editorTools.BeginToolTransaction();
            // Every PrefabWrapper asset id is visited; the checks below narrow this to prefab
            // roots that carry a sprite animator.
            foreach (var toolAssetId in spriteAnimatorAssets)
            {
                //only looking for prefabs where the root is a prefab wrapper with sprite animator
                ulong assetGroupId = assetCache.AssetGroupIdForAsset(toolAssetId);
                var group = assetCache.AssetsInAssetGroup(assetGroupId);
                // Index 0 means the asset is first in its group, which is treated as the prefab
                // root. For a group [A, B, C], only A passes; an id not in the group gets -1 and
                // is skipped.
                int assetIndex = group.IndexOf(toolAssetId);

                //if its the root of the prefab and its an animator
                if (assetIndex == 0)
                {
                    var prefabRootRef = assetCache.LoadObject<PrefabWrapper>(toolAssetId);
                    if (prefabRootRef != null && prefabRootRef.ReferenceIsValid)
                    {
                        // The as-cast gives null when the wrapped object is not an entity handle,
                        // and the prefab is then skipped.
                        var entity = prefabRootRef.Ref.WrappedObject as ObjectHandle<EntityBase>;
                        if (entity != null && entity.ReferenceIsValid && entity.Ref.HasComponent<CSpriteAnimator>())
                        {
                            var compRef = entity.Ref.GetComponent<CSpriteAnimator>();
                            if(compRef != null && compRef.ReferenceIsValid)
                            {
                                // If no tool is returned, the prefab is not changed or resaved at
                                // all.
                                var spriteAnimatorToolRef = editorTools.GetToolWithAssetState<CaldaTra.Engine.EditorTools.SpriteAnimationTool>(entity.Ref);
                                if(spriteAnimatorToolRef != null)
                                {
                                    // Added before pausing, so every paused tool is later
                                    // unpaused.
                                    toolsCreated.Add(spriteAnimatorToolRef);
                                    //this is where we do our update stuff!
                                    spriteAnimatorToolRef.PauseAssetSaving();

                                    //if the animation collection is set, move its animations over to the tool
                                    Property<ObjectHandle<SpriteAnimationCollection>> collection = null;
                                    try
                                    {
                                        // A missing or differently typed property makes
                                        // GetProperty throw; that case is treated the same as
                                        // having no collection.
                                        collection = compRef.Ref.GetProperty<ObjectHandle<SpriteAnimationCollection>>("SpriteAnimationCollection");
                                    }
                                    catch (System.Exception) { collection = null; }

                                    // The collection is cleared only after all of its animations
                                    // have been duplicated. Prefabs without one still have their
                                    // references repointed below.
                                    if (collection != null && collection.Value != null && collection.Value.ReferenceIsValid)
                                    {
                                        var oldCollection = collection.Value;
                                        int newDefaultFrameAnimation = oldCollection.Ref.DefaultAnimationFrameDimensions;
                                        // The collection's default frame dimensions become the
                                        // tool's default before the animations are copied.
                                        spriteAnimatorToolRef.AssetDefaultFrameAnimation = newDefaultFrameAnimation;
                                        foreach (var oldAnim in oldCollection.Ref.NamesToSpriteAnimations.Values)
                                        {
                                            if (oldAnim != null && oldAnim.ReferenceIsValid)
                                            {
                                                var newAnim = spriteAnimatorToolRef.DuplicateAnimation(oldAnim.Ref);
                                                // Keyed by the old animation object. If the same old
                                                // animation sits in two prefabs' collections, the
                                                // later prefab's copy replaces the earlier mapping
                                                // entry.
                                                oldAnimToNewAnim[oldAnim.Ref] = newAnim;
                                            }
                                        }

                                        //"delete" the animation collection
                                        compRef.Ref.SetValue<ObjectHandle<SpriteAnimationCollection>>("SpriteAnimationCollection", null);
                                    }

                                    //use the mapping to update the default animation (if appropriate)
                                    if (compRef.Ref.DefaultAnimation != null && compRef.Ref.DefaultAnimation.ReferenceIsValid)
                                    {
                                        var oldDefaultAnim = compRef.Ref.DefaultAnimation.Ref;
                                        if (oldDefaultAnim != null)
                                        {
                                            SpriteAnimation oldToNewAnim = null;
                                            // A default animation that was not in this or an
                                            // earlier prefab's collection has no entry, so it is
                                            // left as is and only logged.
                                            if (oldAnimToNewAnim.TryGetValue(oldDefaultAnim, out oldToNewAnim))
                                            {
                                                // The new animation is wrapped in a fresh handle
                                                // from the asset cache rather than assigned
                                                // directly.
                                                compRef.Ref.DefaultAnimation = assetCache.RequestHandleForAsset<SpriteAnimation>(oldToNewAnim);
                                            }
                                            else
                                            {
                                                logSystem.LogCritical("COULDnT FIND NEW ANIM FOR OLD DEFAULT ONE OF {0}", oldDefaultAnim.SerializedAssetId);
                                            }
                                        }
                                    }

                                    //use the mapping to update any sprite animation references that are in the prop baggy bag
                                    if(entity.Ref.HasComponent<CPropertyBag>())
                                    {
                                        var props = entity.Ref.GetComponent<CPropertyBag>();
                                        if(props != null && props.ReferenceIsValid)
                                        {
                                            foreach(var prop in props.Ref.AllProperties)
                                            {
                                                // An exact type match: properties holding any other
                                                // handle type, including other animation types, are
                                                // not touched.
                                                if (prop.ValueType.Equals(typeof(ObjectHandle<SpriteAnimation>)))
                                                {
                                                    var ohAnim = prop.BaseValue as ObjectHandle<SpriteAnimation>;
                                                    if(ohAnim != null && ohAnim.ReferenceIsValid)
                                                    {
                                                        SpriteAnimation newToOldAnim = null;
                                                        // A lookup miss keeps the old reference and logs the
                                                        // property name with the old animation's asset id.
                                                        if (oldAnimToNewAnim.TryGetValue(ohAnim.Ref, out newToOldAnim))
                                                        {
                                                            prop.BaseValue = assetCache.RequestHandleForAsset<SpriteAnimation>(newToOldAnim);
                                                        }
                                                        else
                                                        {
                                                            logSystem.LogCritical("COULDnT FIND NEW ANIM FOR OLD PROPBAG {0} OLDREF: {1}", prop.BaseMetadata.Name, ohAnim.Ref.SerializedAssetId);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // Saves the changed component. At this point the tool's own
                                    // saving is still paused.
                                    assetCache.ResaveAsset(compRef, false);
                                }

                            }
                        }
                    }
                }
            }

            foreach(var newTool in toolsCreated)
            {
                // Saving resumes only after every prefab has been processed, which keeps the tools
                // from saving partway through the migration.
                newTool.UnPauseAssetSaving();
            }

            // Prefab duplication is finished here, so from now on oldAnimToNewAnim is only read.
            editorTools.FinishToolTransaction();
            //Scene all types get the django treatment, doesn't need NEW animation info generation, going to be a little simpler than the prefabbers did
            System.Collections.Generic.HashSet<ulong> scenesAssets = assetCache.AllAssetIdsOfType<CaldaTra.Engine.ContentTypes.Scene>();
            foreach (var sceneId in scenesAssets)
            {
                var sceneRef = assetCache.LoadObject<Scene>(sceneId);
                // Entities are changed in place, and the scene is resaved only when it has at
                // least one entity.
                if (sceneRef != null && sceneRef.ReferenceIsValid)
                {
                    //for every entity in the scene
                    foreach (var entity in sceneRef.Ref.Entities)
                    {
                        // Null or invalid entity handles, and entities without an animator, are
                        // skipped.
                        if (entity != null && entity.ReferenceIsValid && entity.Ref.HasComponent<CSpriteAnimator>())
                        {
                            var compRef = entity.Ref.GetComponent<CSpriteAnimator>();
                            if (compRef != null && compRef.ReferenceIsValid)
                            {
                                //King Django style, we're just killing animation here.
                                Property<ObjectHandle<SpriteAnimationCollection>> collection = null;
                                try
                                {
                                    // Same guarded lookup as in the prefab pass. Here a missing
                                    // property just means there is nothing to clear.
                                    collection = compRef.Ref.GetProperty<ObjectHandle<SpriteAnimationCollection>>("SpriteAnimationCollection");
                                }
                                catch (System.Exception) { collection = null; }
                                if (collection != null)
                                {
                                    // Unlike the prefab pass, no animations are copied out first.
                                    // A scene reference can only move to an animation that the
                                    // prefab pass already created.
                                    collection.BaseValue = null;
                                }

                                if (compRef.Ref.DefaultAnimation != null && compRef.Ref.DefaultAnimation.ReferenceIsValid)
                                {
                                    var oldDefaultAnimRef = compRef.Ref.DefaultAnimation;
                                    SpriteAnimation newToOldAnim = null;
                                    // The else branch below is reached when the handle's target is
                                    // not in the mapping.
                                    if (oldDefaultAnimRef != null && oldDefaultAnimRef.ReferenceIsValid && oldAnimToNewAnim.TryGetValue(oldDefaultAnimRef.Ref, out newToOldAnim))
                                    {
                                        compRef.Ref.DefaultAnimation = assetCache.RequestHandleForAsset<SpriteAnimation>(newToOldAnim);
                                    }
                                    else if (oldDefaultAnimRef != null)
                                    {
                                        // This log uses the handle's serialized reference id,
                                        // whereas the prefab pass logs the animation's asset id.
                                        logSystem.LogCritical("SCENE COULDnT FIND NEW ANIM FOR OLD DEFAULT ONE OF {0}", oldDefaultAnimRef.SerializedReferenceId);
                                    }
                                }

                                if (entity.Ref.HasComponent<CPropertyBag>())
                                {
                                    var props = entity.Ref.GetComponent<CPropertyBag>();
                                    if (props != null && props.ReferenceIsValid)
                                    {
                                        foreach (var prop in props.Ref.AllProperties)
                                        {
                                            if (prop.ValueType.Equals(typeof(ObjectHandle<SpriteAnimation>)))
                                            {
                                                var ohAnim = prop.BaseValue as ObjectHandle<SpriteAnimation>;
                                                SpriteAnimation newToOldAnim = null;
                                                // Handles that are present but invalid also end up
                                                // in the else branch and are logged rather than
                                                // changed.
                                                if (ohAnim != null && ohAnim.ReferenceIsValid && oldAnimToNewAnim.TryGetValue(ohAnim.Ref, out newToOldAnim))
                                                {
                                                    prop.BaseValue = assetCache.RequestHandleForAsset<SpriteAnimation>(newToOldAnim);
                                                }
                                                else if (ohAnim != null)
                                                {
                                                    logSystem.LogCritical("SCENE COULDnT FIND NEW ANIM FOR OLD PROPBAG {0} OLDREF: {1}", prop.BaseMetadata.Name, ohAnim.SerializedReferenceId);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    //finished a scene, lets save it, after resetting the entities for it, since we don't want to save it otherwise
                    if(sceneRef.Ref.Entities.Count > 0)
                        assetCache.ResaveAsset(sceneRef, false);
                }
            }

            // A final save after both passes. Per-asset resaves above only cover the assets that
            // were changed.
            assetCache.SaveGame();
        }
    }
}

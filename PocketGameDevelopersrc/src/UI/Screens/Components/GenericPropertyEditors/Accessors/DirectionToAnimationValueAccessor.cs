/*
 * Lets one animation editor drive a per-direction animation table as if it were a single value. A
 * read shows the animation stored under a chosen direction key. A write points every direction's
 * entry at the same new animation, rebuilt as a reference from its serialized asset id and the
 * given system provider.
 */
using System.Collections.Generic;
using System.Linq;
using CaldaTra.Engine.Animation;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Referencing;

namespace PocketGameDeveloper.src.UI.Screens.Components.GenericPropertyEditors.Accessors
{
    public class DirectionToAnimationValueAccessor : IGenericValueAccessor<SpriteAnimation>
    {
        private Dictionary<Vector2, ScriptedSpriteAnimationToPlay> valueDict;

        private Vector2 defaultGetKey;

        private ISystemProvider loadedGameProvider;

        public DirectionToAnimationValueAccessor(Dictionary<Vector2, ScriptedSpriteAnimationToPlay> value, Vector2 defaultGetKey, ISystemProvider loadedGameProvider)
        {
            this.valueDict = value;
            this.defaultGetKey = defaultGetKey;
            this.loadedGameProvider = loadedGameProvider;
        }

        public SpriteAnimation GetValue()
        {
            ScriptedSpriteAnimationToPlay anim;
            if (!valueDict.TryGetValue(defaultGetKey, out anim))
            {
                // If the key is missing, this falls back to whichever entry the dictionary
                // enumerates first. An empty dictionary makes the [0] index throw
                // ArgumentOutOfRangeException.
                return valueDict.Values.ToList()[0].AnimationToPlay.ReferencedAsset;
            }
            return anim.AnimationToPlay.ReferencedAsset;
        }

        public void SetValue(SpriteAnimation value)
        {
            // Only entry values change here, never keys, so the enumeration stays valid. After a
            // write, GetValue returns the new animation whichever key it finds.
            foreach (KeyValuePair<Vector2, ScriptedSpriteAnimationToPlay> d in valueDict)
            {
                d.Value.AnimationToPlay = new CaldaTra.Engine.Referencing.SafeLoadAssetReference<SpriteAnimation>(value.SerializedAssetId, loadedGameProvider);
            }
        }
    }
}

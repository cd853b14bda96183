/*
 * Edits a script property that names an audio clip to play and whether it loops, and creates an
 * empty one if the property holds none. refreshAudioToolData reads the clip name and preview icon
 * from the clip's editor tool state whenever a loaded clip is present. New clips arrive through
 * the picker flow: HandleLaunchPicker tags the transition with this property's metadata name, and
 * HandlePickerReturnedResult hands a matching result to HandleNewAudioClip. A preview stops any
 * earlier preview, and Update cuts it off after two seconds.
 */
using Microsoft.Xna.Framework;
using PocketGameDeveloper.src.UI.Screens.Modules;
using CaldaTra.Engine;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Audio;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.EditorTools;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Properties.Animation;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.TEMP_POCKET_STUFF.ScriptingPropertyWrappers;
using CaldaTra.UI;
using System;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models
{
    public class GenericAudioPropertyEditorModel : EditablePropertyModel
    {
        Property<AudioClipToPlayScriptProperty> scriptedAudioToPlay;
        /// <summary>
        /// Replacing the whole script value can change whether a clip is set, hence the second
        /// event; the rest of the class reads Value without a null check and relies on the
        /// constructor having filled it.
        /// </summary>
        public AudioClipToPlayScriptProperty ScriptedAudioToPlay { get { return scriptedAudioToPlay.Value; } set { scriptedAudioToPlay.Value = value; NotifyPropertyChange(nameof(ScriptedAudioToPlay)); NotifyPropertyChange(nameof(AudioClipIsNull)); } }

        string clipName;
        public string ClipName { get { return clipName; } set { clipName = value; NotifyPropertyChange(nameof(ClipName)); } }

        string texturePath;
        public string TexturePath { get { return texturePath; } set { texturePath = value; NotifyPropertyChange(nameof(TexturePath)); } }

        ObjectHandle<SpriteImage> previewImage;
        public ObjectHandle<SpriteImage> PreviewImage { get { return previewImage; } set { previewImage = value; NotifyPropertyChange(nameof(PreviewImage)); } }

        bool loopTheAudio;
        /// <summary>
        /// The loop flag is kept in two places: the local field for binding and the Loop flag on
        /// the script value itself.
        /// </summary>
        public bool LoopTheAudio { get { return loopTheAudio; } set { loopTheAudio = value; scriptedAudioToPlay.Value.Loop = value; NotifyPropertyChange(nameof(LoopTheAudio)); } }

        /// <summary>
        /// A reference whose load failed counts as no clip; preview, loop toggle and refresh use
        /// the same test.
        /// </summary>
        public bool AudioClipIsNull { get { return scriptedAudioToPlay.Value.ClipToPlay == null || scriptedAudioToPlay.Value.ClipToPlay.LoadFailed; } }

        ISystemProvider systemProvider;

        public GenericAudioPropertyEditorModel(Property<AudioClipToPlayScriptProperty> prop, ISystemProvider loadedGameEngine, string actualFriendlyName, string toolTip, ISystemProvider systemProvider) : base(loadedGameEngine, systemProvider)
        {
            this.systemProvider = systemProvider;

            this.scriptedAudioToPlay = prop;
            if(scriptedAudioToPlay.Value == null)
            {
                // Filling a null value here lets every later member dereference
                // scriptedAudioToPlay.Value directly.
                scriptedAudioToPlay.Value = new AudioClipToPlayScriptProperty(loadedGameEngine);
            }
            this.PropertyFriendlyName = actualFriendlyName;
            this.PropertyToolTip = toolTip;

            refreshAudioToolData();
            // Assigning through the property copies the stored loop flag into the local field,
            // even when no clip is loaded and the refresh skipped it.
            LoopTheAudio = scriptedAudioToPlay.Value.Loop;
            NotifyPropertyChange(nameof(AudioClipIsNull));
        }

        PlayingAudioClip currentPlayingClip;
        public void HandlePreviewClick(object src, ScreenLocationClickedArgs args)
        {
            if (ScriptedAudioToPlay == null || ScriptedAudioToPlay.ClipToPlay == null || ScriptedAudioToPlay.ClipToPlay.LoadFailed)
                return;

            // Any preview still playing is stopped first, so previews from this editor don't
            // overlap, and the new one is tracked for Update.
            if (currentPlayingClip != null)
            {
                currentPlayingClip.Stop();
                currentPlayingClip = null;
            }

            // Starting playback sets the flag that Update watches in order to cut the preview
            // short.
            currentPlayingClip = LoadedGameEngine.GetSystem<IAudioManagerSystem>().PlayAudioClip(ScriptedAudioToPlay.ClipToPlay.ReferencedAsset, false, false);
            playing = true;
        }

        public void HandleLoopToggle(object src, ScreenLocationClickedArgs args)
        {
            if (ScriptedAudioToPlay == null || ScriptedAudioToPlay.ClipToPlay == null || ScriptedAudioToPlay.ClipToPlay.LoadFailed)
                return;

            // The LoopTheAudio setter flips both the local field and the script value's Loop flag.
            LoopTheAudio = !LoopTheAudio;
        }

        void HandleNewAudioClip(IAudioClip toSet)
        {
            // Clearing only drops the clip reference; ClipName and PreviewImage keep the previous
            // clip's values.
            if(toSet == null)
            {
                scriptedAudioToPlay.Value.ClipToPlay = null;
                NotifyPropertyChange(nameof(AudioClipIsNull));
                return;
            }
            // The clip is stored by its serialized asset id, wrapped in a SafeLoadAssetReference,
            // and then the name and icon are refreshed from it.
            scriptedAudioToPlay.Value.ClipToPlay = new SafeLoadAssetReference<IAudioClip>(toSet.SerializedAssetId, LoadedGameEngine);
            refreshAudioToolData();
            NotifyPropertyChange(nameof(AudioClipIsNull));
        }

        void refreshAudioToolData()
        {
            // Does nothing without a loaded clip, leaving the name, icon and preview as they were.
            if(scriptedAudioToPlay.Value.ClipToPlay != null && !scriptedAudioToPlay.Value.ClipToPlay.LoadFailed)
            {
                string iconPath = "soundwave";

                AudioClipTool soundData = LoadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<AudioClipTool>(scriptedAudioToPlay.Value.ClipToPlay.ReferencedAsset);
                if (soundData.HasName())
                    ClipName = soundData.GetName();
                else
                {
                    IAudioClip audioClipRef = scriptedAudioToPlay.Value.ClipToPlay.ReferencedAsset;
                    ClipName = audioClipRef.Name;
                    // The fallback name is written back into the tool state, so the next refresh
                    // finds HasName true.
                    soundData.SetName(ClipName);
                }

                if (soundData.HasIconPath())
                {
                    // This is stored on the field, so no TexturePath change event is raised;
                    // unlike the single-clip editor, composed music gets no special icon here.
                    texturePath = soundData.GetIconPath();
                    iconPath = texturePath;
                }

                LoopTheAudio = scriptedAudioToPlay.Value.Loop;

                PreviewImage = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>(iconPath);
            }
        }

        bool playing = false;

        /// <summary>
        /// Cuts a preview off once its position passes two seconds, but only when this is called;
        /// it also clears the tracked clip and the flag so the check stops.
        /// </summary>
        public void Update(GameTime time)
        {
            if (playing)
            {
                if (currentPlayingClip != null && currentPlayingClip.CurrentPosition.TotalSeconds > 2f)
                {
                    currentPlayingClip.Stop();
                    currentPlayingClip = null;
                    playing = false;
                }
            }
        }

        public void HandleLaunchPicker(object src, ScreenLocationClickedArgs args)
        {
            // Unlike the single-clip editor, this picker includes music; the tapped control
            // supplies the screen manager, so src must be a UIControl.
            UI.Screens.Modules.GenericAudioClipPickerModel dataModel = new UI.Screens.Modules.GenericAudioClipPickerModel("Pick a sound effect", ((UIControl)src).ScreenManager.Ref, LoadedGameEngine, systemProvider, showMusic: true);
            UI.Screens.Modules.GenericAudioClipPickerScreen newScreen = new UI.Screens.Modules.GenericAudioClipPickerScreen(dataModel, systemProvider);
            newScreen.DataContext = dataModel;

            // Create the next screen :)
            ObjectHandle<UIScreen> loadScreen = ((UIControl)src).ScreenManager.Ref.ActivateNewScreen();
            // The intent below carries this property's metadata name, so the result can be matched
            // back to this editor on return.
            loadScreen.Ref.AddChild(newScreen);

            // Define Transition Intent
            TransitionIntent p = new TransitionIntent(5987, scriptedAudioToPlay.Metadata.Name);

            // Transition!
            ((UIControl)src).ScreenManager.Ref.TransitionToWithIntent(loadScreen, null, null, p);
        }

        public void HandlePickerReturnedResult(object src, EventArgs args)
        {
            // The sender must be the intent itself; a sender of any other type makes the cast
            // throw.
            TransitionIntent intent = (TransitionIntent)src;
            if (intent == null)
                return;

            if (intent.IntentResult == TransitionIntentResult.Value)
            {
                // Is it us that we went ?
                if (scriptedAudioToPlay.Metadata.Name.Equals(intent.SourceValue))
                {
                    // A null result passes through the cast and clears the clip in
                    // HandleNewAudioClip, while a result that is not an IAudioClip makes the cast
                    // throw.
                    IAudioClip result = (IAudioClip)intent.ResultValue;
                    HandleNewAudioClip(result);
                }
            }
        }
    }
}

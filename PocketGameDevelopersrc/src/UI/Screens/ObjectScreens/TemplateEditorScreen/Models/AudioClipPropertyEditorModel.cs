/*
 * Edits a property that holds a handle to an audio clip, exposing the clip, its display name, a
 * null flag and a preview icon for binding. The constructor and the picker result path both take
 * the clip name and icon from the editor tool state attached to the clip asset, and fall back to
 * the clip's own name and a default icon. A new clip is chosen through a picker screen:
 * HandleLaunchPicker tags the transition with this property's metadata name, and
 * HandlePickerReturnedResult only applies a result whose source value matches that name. Tapping
 * the preview plays the clip when its handle is valid.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine;
using CaldaTra.Engine.Audio;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.EditorTools;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Properties.Animation;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using System;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models
{
    public class AudioClipPropertyEditorModel : EditablePropertyModel
    {
        Property<ObjectHandle<AudioClip>> audioClipValue;
        /// <summary>
        /// Writes through to the wrapped property so the edit lands on the underlying object, then
        /// also raises change events for the name and the null flag, because both are computed from
        /// this value.
        /// </summary>
        public ObjectHandle<AudioClip> AudioClipValue { get { return audioClipValue.Value; } set { audioClipValue.Value = value; NotifyPropertyChange(nameof(AudioClipValue)); NotifyPropertyChange(nameof(AudioClipName)); NotifyPropertyChange(nameof(AudioClipIsNull)); } }

        ObjectHandle<SpriteImage> previewImage;
        public string AudioClipName { 
            get 
            { 
                // Both checks are needed because a handle can be present but point to nothing
                // valid; in that case the name falls back to the placeholder while
                // AudioClipIsNull, which tests only for null, still reads false.
                if(audioClipValue.Value != null && audioClipValue.Value.ReferenceIsValid)
                    return audioClipValue.Value.Ref.Name;
                return "Not Set";
            } 
         }
        public ObjectHandle<SpriteImage> PreviewImage { get { return previewImage; } set { previewImage = value; NotifyPropertyChange(nameof(PreviewImage)); } }

        string clipName;
        public string ClipName { get { return clipName; } set { clipName = value; NotifyPropertyChange(nameof(ClipName)); } }
        public bool AudioClipIsNull { get { return audioClipValue.Value == null ? true : false; } }
        /// <summary>
        /// Engine whose systems supply the editor tool state; the same instance is also handed to
        /// the base constructor.
        /// </summary>
        ISystemProvider loadedGameEngine;

        public AudioClipPropertyEditorModel(Property<ObjectHandle<AudioClip>> prop, ISystemProvider loadedGameEngine, string  actualFriendlyName, string toolTip, ISystemProvider systemProvider)
            : base(loadedGameEngine, systemProvider)
        {
            // appSystemProvider is assigned before anything below uses it, since the picker launch and result
            // handling pass or read it.
            appSystemProvider = systemProvider;
            audioClipValue = prop;
            PropertyFriendlyName = actualFriendlyName;
            PropertyToolTip = toolTip;
            this.loadedGameEngine = loadedGameEngine;
            // The icon is chosen in three steps, each able to override the last: the default name,
            // then any icon path the tool stores, then "music" for a composed music clip, so a
            // composed clip whose tool stores its own icon still shows "music".
            string iconPath = "soundwave";
            if (prop.Value != null)
            {
                // The name comes from the tool state when it has one, otherwise from the clip
                // itself; it is set on the field, so no change event is raised here.
                AudioClipTool soundData = loadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<AudioClipTool>(audioClipValue.Value.BaseRef);
                if (soundData.HasName())
                    clipName = soundData.GetName();
                else
                {
                    IAudioClip audioClipRef = (IAudioClip)audioClipValue.Value.BaseRef;
                    clipName = audioClipRef.Name;
                }

                if (soundData.HasIconPath())
                {
                    iconPath = soundData.GetIconPath();
                }

                // This is an exact type comparison, so a class derived from ComposedMusicAudioClip
                // keeps the earlier icon.
                if (audioClipValue.Value.BaseRef.GetType() == typeof(ComposedMusicAudioClip))
                {
                    iconPath = "music";
                }

                PreviewImage = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>(iconPath);
            }
        }

        public void SetObject(AudioClip audioClipToSet)
        {
            // Only the handle and its derived name and null flag change here; ClipName and
            // PreviewImage keep their earlier values, unlike the picker result path, which
            // refreshes both.
            AudioClipValue = LoadedGameEngine.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<AudioClip>(audioClipToSet);
        }

        public void HandlePreviewClick(object src, ScreenLocationClickedArgs args)
        {
            // Playing needs a live reference, so both a null handle and one whose target is no
            // longer valid are ignored.
            if(AudioClipValue == null || !AudioClipValue.ReferenceIsValid)
            {
                return;
            }
            LoadedGameEngine.GetSystem<IAudioManagerSystem>().PlayAudioClip(AudioClipValue.Ref, false, false);
        }

        public void HandleLaunchPicker(object src, ScreenLocationClickedArgs args)
        {
            // The picker is told to hide music and shows the given message when it has no sounds;
            // the screen manager comes from the tapped control, so src must be a UIControl.
            UI.Screens.Modules.GenericAudioClipPickerModel dataModel = new UI.Screens.Modules.GenericAudioClipPickerModel("You don't have any sounds yet." + Environment.NewLine + "Tap 'New Sound' or 'New Song' to make one.", ((UIControl)src).ScreenManager.Ref, LoadedGameEngine, appSystemProvider, showMusic: false);
            UI.Screens.Modules.GenericAudioClipPickerScreen newScreen = new UI.Screens.Modules.GenericAudioClipPickerScreen(dataModel, appSystemProvider);
            newScreen.DataContext = dataModel;

            // Create the next screen :)
            ObjectHandle<UIScreen> loadScreen = ((UIControl)src).ScreenManager.Ref.ActivateNewScreen();
            // The picker sits on a freshly activated screen, and the intent below carries this
            // property's metadata name as its source value so the returning result can be matched
            // back to this editor.
            loadScreen.Ref.AddChild(newScreen);

            // Define Transition Intent
            TransitionIntent p = new TransitionIntent(5987, audioClipValue.Metadata.Name);

            // Transition!
            ((UIControl)src).ScreenManager.Ref.TransitionToWithIntent(loadScreen, null, null, p);
        }

        public void HandlePickerReturnedResult(object src, EventArgs args)
        {
            // The intent itself arrives as the sender; a sender of any other type makes the cast
            // throw, and only a null one is skipped.
            TransitionIntent intent = (TransitionIntent)src;
            if (intent == null)
                return;

            // Only results that carry a value are applied, and only when their source value names
            // this property, so a result launched for a different property is ignored.
            if(intent.IntentResult == TransitionIntentResult.Value)
            {
                // Is it us that we went ?
                if (audioClipValue.Metadata.Name.Equals(intent.SourceValue))
                {
                    // Ok, we are your referenced model. Set it.
                    if(intent.ResultValue == null)
                    {
                        // A null result clears the property, while ClipName and PreviewImage are
                        // left as they were.
                        AudioClipValue = null;
                    }
                    else
                    {
                        // This uses the same name and icon logic as the constructor, but assigns
                        // through the properties so the bound view is notified of the new name and
                        // icon.
                        AudioClipValue = LoadedGameEngine.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<AudioClip>((AudioClip)intent.ResultValue);
                        string iconPath = "soundwave";
                        AudioClipTool soundData = loadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<AudioClipTool>(audioClipValue.Value.BaseRef);
                        if (soundData.HasName())
                            ClipName = soundData.GetName();
                        else
                        {
                            IAudioClip audioClipRef = (IAudioClip)audioClipValue.Value.BaseRef;
                            ClipName = audioClipRef.Name;
                        }
                        if (soundData.HasIconPath())
                        {
                            iconPath = soundData.GetIconPath();
                        }
                        if (audioClipValue.Value.BaseRef.GetType() == typeof(ComposedMusicAudioClip))
                        {
                            iconPath = "music";
                        }
                        PreviewImage = appSystemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>(iconPath);
                    }
                }
            }
        }
    }
}

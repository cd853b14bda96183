using System;
using CaldaTra.Engine.Audio;
using CaldaTra.Engine.EditorTools;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.UI;
using Microsoft.Xna.Framework.Audio;

namespace PocketGameDeveloper.src.UI.Screens.AudioEditor
{
    /// <summary>
    /// Backs the sound effect editor: the generator buttons make new SFXR settings, the spinners
    /// edit them, Test plays the clip and the back button saves it into the loaded game.
    /// </summary>
    public class AudioEditorModel : BasePropertyChangeNotifier, ITransitionEventDataContext
    {
        /// <summary>
        /// The frequency spinner runs from 0 to 60; BaseFreq is in Hz, so one spinner unit is
        /// 50 Hz (0 to 3000 Hz). The other spinners are already in the settings' units: slide in
        /// semitones per second, envelope times in seconds, volume and vibrato depth as fractions,
        /// vibrato speed in cycles per second.
        /// </summary>
        private const float HzPerFrequencyUnit = 50f;

        private ISystemProvider loadedGame;
        private ISystemProvider systemProvider;
        private ScreenManager screenManager;
        private TransitionIntent sourceIntent;

        private SFXRParamsGenerator generator;
        private AudioClip clip;
        private AudioClipTool audioTool;
        private PlayingAudioClip playingClip;

        private NotifyingList<AudioGeneratorButtonVM> genButtons;
        public NotifyingList<AudioGeneratorButtonVM> GenButtons { get => genButtons; set { genButtons = value; NotifyPropertyChange(); } }

        private bool audioClipReady;
        public bool AudioClipReady { get => audioClipReady; set { audioClipReady = value; NotifyPropertyChange(); } }

        private string currentSFXName;
        public string CurrentSFXName { get => currentSFXName; set { currentSFXName = value; NotifyPropertyChange(); } }

        private bool showSaveState;
        public bool ShowSaveState { get => showSaveState; set { showSaveState = value; NotifyPropertyChange(); } }

        private string saveState;
        public string SaveState { get => saveState; set { saveState = value; NotifyPropertyChange(); } }

        public float BaseFreq { get => clip == null ? 0f : clip.parms.BaseFreq / HzPerFrequencyUnit; set => ChangeParams(p => p.BaseFreq = value * HzPerFrequencyUnit); }
        public float FreqSlide { get => clip == null ? 0f : clip.parms.FreqSlide; set => ChangeParams(p => p.FreqSlide = value); }
        public float EnvAttack { get => clip == null ? 0f : clip.parms.EnvAttack; set => ChangeParams(p => p.EnvAttack = value); }
        public float EnvDecay { get => clip == null ? 0f : clip.parms.EnvDecay; set => ChangeParams(p => p.EnvDecay = value); }
        public float EnvSustain { get => clip == null ? 0f : clip.parms.EnvSustain; set => ChangeParams(p => p.EnvSustain = value); }
        public float Volume { get => clip == null ? 0f : clip.parms.Volume; set => ChangeParams(p => p.Volume = value); }
        public float VibratoAmount { get => clip == null ? 0f : clip.parms.VibratoAmount; set => ChangeParams(p => p.VibratoAmount = value); }
        public float VibratoSpeed { get => clip == null ? 0f : clip.parms.VibratoSpeed; set => ChangeParams(p => p.VibratoSpeed = value); }

        /// <summary>
        /// clipToEdit is null for a new sound; the clip is then made and saved on the first
        /// generator press.
        /// </summary>
        public AudioEditorModel(ISystemProvider loadedGame, ISystemProvider systemProvider, ObjectHandle<AudioClip> clipToEdit)
        {
            this.loadedGame = loadedGame;
            this.systemProvider = systemProvider;
            this.generator = new SFXRParamsGenerator();

            GenButtons = new NotifyingList<AudioGeneratorButtonVM>();
            GenButtons.Add(new AudioGeneratorButtonVM("Coin", "coins", SFXRParamsGenerator.SoundType.PickupCoin, this, systemProvider));
            GenButtons.Add(new AudioGeneratorButtonVM("Laser", "laser", SFXRParamsGenerator.SoundType.LaserShoot, this, systemProvider));
            GenButtons.Add(new AudioGeneratorButtonVM("Explosion", "explosion", SFXRParamsGenerator.SoundType.Explosion, this, systemProvider));
            GenButtons.Add(new AudioGeneratorButtonVM("Power Up", "speedBoost", SFXRParamsGenerator.SoundType.Powerup, this, systemProvider));
            GenButtons.Add(new AudioGeneratorButtonVM("Hit", "knock", SFXRParamsGenerator.SoundType.HitHurt, this, systemProvider));
            GenButtons.Add(new AudioGeneratorButtonVM("Jump", "jump", SFXRParamsGenerator.SoundType.Jump, this, systemProvider));
            GenButtons.Add(new AudioGeneratorButtonVM("Select", "audioCheckmark", SFXRParamsGenerator.SoundType.BlipSelect, this, systemProvider));
            GenButtons.Add(new AudioGeneratorButtonVM("Random", "question", SFXRParamsGenerator.SoundType.Random, this, systemProvider));

            SaveState = "";
            CurrentSFXName = "New Sound";

            if (clipToEdit != null)
            {
                clip = clipToEdit.Ref;
                audioTool = loadedGame.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<AudioClipTool>(clip);
                CurrentSFXName = audioTool.GetName() ?? clip.Name ?? CurrentSFXName;
                AudioClipReady = true;
            }
        }

        /// <summary>
        /// Replaces the settings with a fresh random sound of the pressed generator's kind.
        /// </summary>
        public void GenerateNewSound(Enum type)
        {
            SFXRSoundParams parms = generator.Generate((SFXRParamsGenerator.SoundType)type);

            if (clip == null)
            {
                clip = new AudioClip(parms, CurrentSFXName, loadedGame);
                // The file is named after the asset id, so each new sound takes its own id (and file) first.
                clip.SerializedAssetId = loadedGame.GetSystem<IAssetCacheSystem>().RequestAssetId();
                loadedGame.GetSystem<IAssetCacheSystem>().SaveAssetToDisk(clip, loadedGame.GetSystem<IFilePathSystem>().CreateAssetFileLocation<AudioClip>(clip.SerializedAssetId.ToString() + "_Audio"));
                audioTool = loadedGame.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<AudioClipTool>(clip);
                audioTool.SetName(CurrentSFXName);
                AudioClipReady = true;
            }

            ChangeParams(p => clip.parms = parms);

            NotifyPropertyChange(nameof(BaseFreq));
            NotifyPropertyChange(nameof(FreqSlide));
            NotifyPropertyChange(nameof(EnvAttack));
            NotifyPropertyChange(nameof(EnvDecay));
            NotifyPropertyChange(nameof(EnvSustain));
            NotifyPropertyChange(nameof(Volume));
            NotifyPropertyChange(nameof(VibratoAmount));
            NotifyPropertyChange(nameof(VibratoSpeed));

            PlayClip();
        }

        /// <summary>
        /// Applies one change to the settings and rebuilds the clip's sound from them.
        /// </summary>
        private void ChangeParams(Action<SFXRSoundParams> change)
        {
            if (clip == null) return;

            change(clip.parms);

            // A null buffer is regenerated from parms on the next read.
            clip.Buffer = null;
            clip.BufferHasChanged = true;
            int length = clip.Buffer.Length;
            clip.ClipDuration = SoundEffect.GetSampleDuration(length, clip.SampleRate, clip.AudioChannel);
            clip.RawAudioEndTime = clip.ClipDuration;
            clip.BufferIndexEnd = length;
            clip.BufferIndexLength = length;

            SaveState = "Not saved yet";
            ShowSaveState = true;
        }

        private void PlayClip()
        {
            if (playingClip != null)
            {
                playingClip.Stop();
            }
            playingClip = loadedGame.GetSystem<IAudioManagerSystem>().PlayAudioClip(clip, false, false);
        }

        public void RenameAudio(string newName)
        {
            CurrentSFXName = newName;
            if (clip == null) return;
            clip.Name = newName;
            audioTool.SetName(newName);
        }

        public void CallPlay(object sender, ScreenLocationClickedArgs e)
        {
            if (clip == null) return;
            PlayClip();
        }

        /// <summary>
        /// Saves the clip (when one was made) and goes back to the sound picker.
        /// </summary>
        public void CallSaveOrBack(object sender, ScreenLocationClickedArgs e)
        {
            if (playingClip != null)
            {
                playingClip.Stop();
                playingClip = null;
            }

            if (clip != null)
            {
                loadedGame.GetSystem<IAssetCacheSystem>().ResaveAsset(clip, true);
            }

            screenManager.TransitionBackReturningIntent(null, null, sourceIntent, true);
        }

        public void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
            this.screenManager = screenManager;
            this.sourceIntent = intent;
        }

        public void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {
        }
    }
}

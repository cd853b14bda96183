/*
 * Turns audio clips into SoundEffect objects, plays instances of them, and tracks each playback
 * through a PlayingAudioClip handle. PlayAudioClip builds or reuses a cached SoundEffect from the
 * clip's cropped buffer, creates an instance, and pairs it with a private wrapper that reacts to
 * the handle's play, pause and stop events by driving the native instance and a stopwatch.
 * UpdatePlayingAudio is meant to run repeatedly: it refreshes each handle's status and position,
 * drops wrappers whose native instance has stopped, and disposes queued sound effects that no live
 * instance still uses. Initialize must run before the other members, since they rely on the
 * provider and logger it stores.
 */
using Microsoft.Xna.Framework.Audio;
using CaldaTra.Engine.Systems;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace CaldaTra.Engine.Audio
{
    public class AudioManagerSystem : IAudioManagerSystem
    {
        /// <summary>
        /// Binds one native instance to one handle; every state change happens in handlers for the
        /// handle's events, and the stopwatch is the only source of play position used by
        /// UpdatePlayingAudio.
        /// </summary>
        private class SoundEffectInstanceManagedWrapper
        {
            public SoundEffectInstance NativeInstance { get; set; }
            public Stopwatch TimerStopWatch { get; set; }
            public PlayingAudioClip AudioClip { get; set; }
            public SoundEffect SourceNativeInstance { get; set; }

            /// <summary>
            /// Static, so one flag is shared by every wrapper of every clip; it turns true after
            /// the first successful Play or Resume, is never reset here, and is only reported in
            /// crash data.
            /// </summary>
            private static bool SoundHasPlayed = false;
            private ISystemProvider systemProvider;
            private IAnalyticsSystem analytics;

            /// <summary>
            /// Leaves all properties null and subscribes to no events.
            /// </summary>
            public SoundEffectInstanceManagedWrapper()
            {

            }

            public SoundEffectInstanceManagedWrapper(SoundEffectInstance nativeInstace, SoundEffect sourceNativeInstance, Stopwatch timerStopWatch, PlayingAudioClip audioClip, ISystemProvider systemProvider)
            {
                NativeInstance = nativeInstace;
                TimerStopWatch = timerStopWatch;
                AudioClip = audioClip;
                SourceNativeInstance = sourceNativeInstance;
                this.systemProvider = systemProvider;
                analytics = systemProvider.GetSystem<IAnalyticsSystem>();

                // The handle's delegates now reference this wrapper, which stays reachable from
                // the handle until HandleDispose removes them.
                AudioClip.OnClipPlay += AudioClip_OnClipPlay;
                AudioClip.OnClipPause += AudioClip_OnClipPause;
                AudioClip.OnClipStop += AudioClip_OnClipStop;
            }

            private void AudioClip_OnClipPlay(object sender, EventArgs e)
            {
                HandlePlay();
            }

            private void AudioClip_OnClipPause(object sender, EventArgs e)
            {
                HandlePause();
            }

            private void AudioClip_OnClipStop(object sender, EventArgs e)
            {
                HandleStop();
            }

            /// <summary>
            /// Only detaches the three handlers; afterwards Play, Pause or Stop on the handle no
            /// longer reach the native instance. UpdatePlayingAudio calls this once the instance
            /// has stopped.
            /// </summary>
            public void HandleDispose()
            {
                AudioClip.OnClipPlay -= AudioClip_OnClipPlay;
                AudioClip.OnClipPause -= AudioClip_OnClipPause;
                AudioClip.OnClipStop -= AudioClip_OnClipStop;
            }

            private void HandlePlay()
            {
                // Initialized starts from the beginning with Play, Paused continues with Resume,
                // and any other status (Playing, Stopped, Finished) is only logged. If the native
                // call throws, status rolls back to Paused, so a later play attempt takes the
                // Resume branch.
                if (AudioClip.Status == PlayingAudioClip.ClipStatus.Initialized)
                {
                    bool successfullyPlayed = false;
                    try
                    {
                        AudioClip.Status = PlayingAudioClip.ClipStatus.Playing;
                        NativeInstance.Play();
                        // Started after the native call, and not reset on resume, so elapsed time
                        // keeps adding up across pauses and follows the played time.
                        TimerStopWatch.Start();

                        successfullyPlayed = true;
                    }
                    catch (Exception e)
                    {
                        AudioClip.Status = PlayingAudioClip.ClipStatus.Paused;
                        if (TimerStopWatch.IsRunning)
                        {
                            TimerStopWatch.Stop();
                        }
                        RecordException(e);
                    }

                    if (successfullyPlayed)
                    {
                        SoundHasPlayed = true;
                    }

                }
                else if (AudioClip.Status == PlayingAudioClip.ClipStatus.Paused)
                {
                    bool successfullyPlayed = false;
                    try
                    {
                        AudioClip.Status = PlayingAudioClip.ClipStatus.Playing;
                        NativeInstance.Resume();
                        TimerStopWatch.Start();

                        successfullyPlayed = true;
                    }
                    catch (Exception e)
                    {
                        AudioClip.Status = PlayingAudioClip.ClipStatus.Paused;
                        if (TimerStopWatch.IsRunning)
                        {
                            TimerStopWatch.Stop();
                        }
                        RecordException(e);
                    }

                    if (successfullyPlayed)
                    {
                        SoundHasPlayed = true;
                    }
                }
                else
                {
                    // For example, calling play twice in a row: the second call finds Playing and
                    // is logged without restarting.
                    analytics.CrashLog($"Called play on an audio clip in state {AudioClip.Status}");
                }
            }

            private void HandlePause()
            {
                // Even if the native Pause throws, the handle still ends Paused with the stopwatch
                // halted, so status and timer agree on a pause.
                if (AudioClip.Status == PlayingAudioClip.ClipStatus.Playing)
                {
                    try
                    {
                        NativeInstance.Pause();
                        AudioClip.Status = PlayingAudioClip.ClipStatus.Paused;
                        if (TimerStopWatch.IsRunning)
                        {
                            TimerStopWatch.Stop();
                        }
                    }
                    catch (Exception e)
                    {
                        AudioClip.Status = PlayingAudioClip.ClipStatus.Paused;
                        if (TimerStopWatch.IsRunning)
                        {
                            TimerStopWatch.Stop();
                        }
                        analytics.CrashLog($"Encountered exception while pausing");
                        RecordException(e);
                    }
                }
                else
                {
                    analytics.CrashLog($"Called pause on audio clip in state {AudioClip.Status}");
                }
            }

            private void HandleStop()
            {
                // Initialized, Stopped and Finished clips are ignored without logging; a failure
                // still marks the clip Stopped.
                if (AudioClip.Status == PlayingAudioClip.ClipStatus.Playing || AudioClip.Status == PlayingAudioClip.ClipStatus.Paused)
                {
                    try
                    {
                        NativeInstance.Stop();
                        AudioClip.Status = PlayingAudioClip.ClipStatus.Stopped;
                        if (TimerStopWatch.IsRunning)
                        {
                            TimerStopWatch.Stop();
                        }
                    }
                    catch (Exception e)
                    {
                        AudioClip.Status = PlayingAudioClip.ClipStatus.Stopped;
                        if (TimerStopWatch.IsRunning)
                        {
                            TimerStopWatch.Stop();
                        }
                        analytics.CrashLog($"Encountered exception while stopping");
                        RecordException(e);
                    }
                }
            }

            /// <summary>
            /// Stores the native state ("Null" when there is no instance), the handle's position
            /// and the shared played flag as crash keys before recording the exception, then writes
            /// a critical log; the message says play even when reached from pause or stop.
            /// </summary>
            private void RecordException(Exception e)
            {
                string nativeAudioClipState = "Null";
                if (NativeInstance != null)
                {
                    nativeAudioClipState = NativeInstance.State.ToString();
                }
                IAnalyticsSystem analytics = systemProvider.GetSystem<IAnalyticsSystem>();
                analytics.CrashSetString("AudioClipState", nativeAudioClipState);
                analytics.CrashSetString("AudioClipPosition", AudioClip.CurrentPosition.ToString());
                analytics.CrashSetString("AudioHasPlayed", SoundHasPlayed.ToString());

                analytics.CrashRecordException(e);

                ILogSystem logger = systemProvider.GetSystem<ILogSystem>();
                logger.LogCritical("Failed to play sound {0} in state {1} at position {2} with exception {3}", AudioClip, nativeAudioClipState, AudioClip.CurrentPosition.ToString(), e.ToString());
            }
        }

        /// <summary>
        /// Keyed by clip; non one-off plays reuse the stored effect until the clip reports
        /// BufferHasChanged.
        /// </summary>
        private Dictionary<IAudioClip, SoundEffect> soundEffectCache;
        /// <summary>
        /// Scratch list reused across updates so removals happen after the scan, not during it.
        /// </summary>
        private List<SoundEffectInstanceManagedWrapper> toRemoveCache;
        private ISystemProvider systemProvider;
        private ILogSystem log;
        
        /// <summary>
        /// Effects waiting for disposal; each stays queued until an update finds no live instance
        /// using it.
        /// </summary>
        private List<SoundEffect> updatedSoundEffectsToDispose;
        /// <summary>
        /// Scratch copy of the disposable subset, so the queue isn't changed while it is being
        /// scanned.
        /// </summary>
        private List<SoundEffect> updatedSoundEffectsToDisposeInner;
        /// <summary>
        /// Rebuilt every update from the source effects of instances not yet stopped.
        /// </summary>
        private HashSet<SoundEffect> currentlyUsedSoundEffects;

        /// <summary>
        /// Map and list hold the same wrappers; the list gives UpdatePlayingAudio an indexed loop,
        /// and both are pruned together.
        /// </summary>
        private Dictionary<PlayingAudioClip, SoundEffectInstanceManagedWrapper> MapToNativeSoundEffectInstances { get; set; }
        private List<SoundEffectInstanceManagedWrapper> nativeSoundEffectInstances { get; set; }

        public AudioManagerSystem()
        {
            MapToNativeSoundEffectInstances = new Dictionary<PlayingAudioClip, SoundEffectInstanceManagedWrapper>();
            nativeSoundEffectInstances = new List<SoundEffectInstanceManagedWrapper>();
            soundEffectCache = new Dictionary<IAudioClip, SoundEffect>();
            toRemoveCache = new List<SoundEffectInstanceManagedWrapper>();
            updatedSoundEffectsToDispose = new List<SoundEffect>();
            updatedSoundEffectsToDisposeInner = new List<SoundEffect>();
            currentlyUsedSoundEffects = new HashSet<SoundEffect>();
        }

        public void Initialize(ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;
            log = systemProvider.GetSystem<ILogSystem>();
        }

        public void PostInitialize(ISystemProvider systemProvider)
        {

        }

        /// <summary>
        /// Clips absent from the cache, such as never played or only played as one-off, are
        /// ignored. The cache entry is left in place; the effect is disposed by a later update once
        /// unused.
        /// </summary>
        public void QueueAudioClipForDisposal(IAudioClip toDispose)
        {
            SoundEffect audioClipSoundEffect;
            if (!soundEffectCache.TryGetValue(toDispose, out audioClipSoundEffect))
            {
                return;
            }

            updatedSoundEffectsToDispose.Add(audioClipSoundEffect);
        }

        public PlayingAudioClip PlayAudioClip(IAudioClip clipToPlay, bool loop = false, bool fireAsOneOff = false)
        {
            SoundEffect soundEffect;
            // Rebuilds when the clip isn't cached or its buffer was edited since the last build.
            if (!soundEffectCache.TryGetValue(clipToPlay, out soundEffect) || clipToPlay.BufferHasChanged)
            {
                byte[] audioBuffer = clipToPlay.Buffer;

                int sampleRate = clipToPlay.SampleRate;
                AudioChannels channelSetup = clipToPlay.AudioChannel;
                // These are byte offsets for the crop window. For example, 1 second at 44100 Hz
                // stereo 16-bit gives 176400 bytes. They are rounded to whole samples and kept
                // inside the buffer, since the time to bytes round trip can land one byte short
                // and SoundEffect refuses a part sample. Only the bytes inside this window are
                // passed to SoundEffect below.
                int blockAlign = (int)channelSetup * 2;
                // For stereo, blockAlign is 2 * 2 = 4; a byte count of 176401 becomes (176401 + 2)
                // / 4 * 4 = 176400. The end time must not map before the start, or cropSize is
                // negative and the allocation throws.
                int audioCropStartPosition = Math.Min(audioBuffer.Length, (SoundEffect.GetSampleSizeInBytes(clipToPlay.RawAudioStartTime, sampleRate, channelSetup) + blockAlign / 2) / blockAlign * blockAlign);
                int audioCropEndPosition = Math.Min(audioBuffer.Length, (SoundEffect.GetSampleSizeInBytes(clipToPlay.RawAudioEndTime, sampleRate, channelSetup) + blockAlign / 2) / blockAlign * blockAlign);
                int cropSize = audioCropEndPosition - audioCropStartPosition;

                byte[] rawPlayingBuffer = new byte[cropSize];
                Array.Copy(audioBuffer, audioCropStartPosition, rawPlayingBuffer, 0, cropSize);

                // Only non-null on a cache hit with a changed buffer; the old effect is queued
                // rather than disposed now because live instances may still play it.
                if (soundEffect != null)
                {
                    log.LogInfoSource($"Buffer for audioclip {clipToPlay.SerializedAssetId} has been updated, caching old sound effect to dispose", "AudioManager");
                    updatedSoundEffectsToDispose.Add(soundEffect);
                }

                soundEffect = new SoundEffect(rawPlayingBuffer, sampleRate, channelSetup);

                // A one-off effect is queued at once and not cached, so it is disposed at the
                // first update after its instance stops, and the next play of the clip builds a
                // new one.
                if (fireAsOneOff)
                {
                    updatedSoundEffectsToDispose.Add(soundEffect);
                    soundEffectCache.Remove(clipToPlay);
                }
                else
                {
                    soundEffectCache[clipToPlay] = soundEffect;
                }
                clipToPlay.BufferHasChanged = false;
            }

            // A new instance per call, so several plays of one clip can overlap and share one
            // SoundEffect.
            SoundEffectInstance instance = soundEffect.CreateInstance();
            instance.IsLooped = loop;

            PlayingAudioClip playingAudioClip = new PlayingAudioClip(clipToPlay, loop);
            SoundEffectInstanceManagedWrapper soundEffectInstanceManagedWrapper = new SoundEffectInstanceManagedWrapper(instance, soundEffect, new Stopwatch(), playingAudioClip, systemProvider);


            MapToNativeSoundEffectInstances[playingAudioClip] = soundEffectInstanceManagedWrapper;
            nativeSoundEffectInstances.Add(soundEffectInstanceManagedWrapper);

            // The wrapper already listens to this handle, so playback starts through its play
            // handler; the handle is returned even if that failed and left it Paused.
            playingAudioClip.Play();

            return playingAudioClip;
        }

        /// <summary>
        /// Order matters: positions are refreshed and the used set rebuilt first, stopped wrappers
        /// are removed next, and only then are queued effects checked against the fresh used set.
        /// </summary>
        public void UpdatePlayingAudio()
        {
            currentlyUsedSoundEffects.Clear();

            for (int i = 0; i < nativeSoundEffectInstances.Count; i++)
            {
                SoundEffectInstanceManagedWrapper wrapper = nativeSoundEffectInstances[i];
                SoundState state = wrapper.NativeInstance.State;
                PlayingAudioClip.ClipStatus wrapperState = wrapper.AudioClip.Status;
                if (wrapper.AudioClip.Status == PlayingAudioClip.ClipStatus.Playing)
                {
                    // A clip marked Playing whose instance reports Stopped has reached its natural
                    // end, so it becomes Finished with its position at the effect's full duration.
                    if (wrapper.NativeInstance.State == SoundState.Stopped) //Playback has ended
                    {
                        wrapper.AudioClip.Status = PlayingAudioClip.ClipStatus.Finished;
                        wrapper.AudioClip.CurrentPosition = wrapper.SourceNativeInstance.Duration;
                    }
                    else
                    {
                        TimeSpan playPosition = wrapper.TimerStopWatch.Elapsed;

                        if (wrapper.AudioClip.IsLooping)
                        {
                            // Wraps elapsed time into the clip length, e.g. 7.5 s elapsed on a 3 s
                            // looping clip gives 1.5 s.
                            while (playPosition >= wrapper.AudioClip.ClipBeingPlayed.ClipDuration)
                            {
                                playPosition -= wrapper.AudioClip.ClipBeingPlayed.ClipDuration;
                            }
                        }
                        wrapper.AudioClip.CurrentPosition = playPosition;
                    }
                }
                // Removal depends only on the native state, so stopped, finished and
                // failed-to-start instances are all dropped, whatever the handle's status.
                if (wrapper.NativeInstance.State == SoundState.Stopped)
                {
                    toRemoveCache.Add(wrapper);
                }
                else
                {
                    // Paused instances count as in use too, which keeps their source effect from
                    // disposal.
                    currentlyUsedSoundEffects.Add(wrapper.SourceNativeInstance);
                }
            }

            for (int i = 0; i < toRemoveCache.Count; i++)
            {
                SoundEffectInstanceManagedWrapper wrapper = toRemoveCache[i];
                MapToNativeSoundEffectInstances.Remove(wrapper.AudioClip);
                nativeSoundEffectInstances.Remove(wrapper);
                wrapper.HandleDispose();
            }
            toRemoveCache.Clear();

            updatedSoundEffectsToDisposeInner.Clear();
            for (int i = 0; i < updatedSoundEffectsToDispose.Count; i++)
            {
                SoundEffect effect = updatedSoundEffectsToDispose[i];
                // An effect still used by a playing or paused instance stays queued for a later
                // update.
                if (!currentlyUsedSoundEffects.Contains(effect))
                {
                    updatedSoundEffectsToDisposeInner.Add(effect);
                }
            }

            for (int i = 0; i < updatedSoundEffectsToDisposeInner.Count; i++)
            {
                SoundEffect effect = updatedSoundEffectsToDisposeInner[i];
                log.LogInfoSource($"Disposing unused soundeffect {effect.Name} for audioclip", "AudioManager");
                // Taken off the queue before Dispose so the next update doesn't find it again.
                updatedSoundEffectsToDispose.Remove(effect);
                effect.Dispose();
            }
        }
    }
}

/*
 * Plays named sound effects from a content-loaded table, where each name maps to one or more
 * weighted sound files. Initialize must be called once to build the singleton before Instance is
 * used. LoadContent can then preload every non-dialog file. PlayEffect picks a file at random,
 * throttles repeats, and either plays the file through XNA or hands dialog to the platform sound
 * provider. Update must run every frame, because it stores the game time used for throttling and
 * changes the volume of instances registered through FadeIn and FadeOut; most load and playback
 * errors are caught and ignored.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using SerializationTypes;
using Tanks2Engine.Utilities;
using Tanks2WP8.Platform;
using SoundEffect = Microsoft.Xna.Framework.Audio.SoundEffect;

namespace MelneLor.Sounds
{
    public class SoundManager
    {
        /// <summary>
        /// Effect definitions keyed by name; a later definition with the same name replaces an
        /// earlier one.
        /// </summary>
        private readonly Dictionary<string, SerializationTypes.SoundEffect> _effects
            = new Dictionary<string, SerializationTypes.SoundEffect>();

        private readonly ContentManager _content;

        /// <summary>
        /// Cache of loaded XNA effects keyed by file path, shared by every effect name that uses
        /// the same file.
        /// </summary>
        private readonly Dictionary<string, SoundEffect> _soundEffects = new Dictionary<string, SoundEffect>();
        private readonly FastRandom _random = new FastRandom();
        /// <summary>
        /// Instances that are currently fading: true means fading in and false means fading out.
        /// </summary>
        private Dictionary<SoundEffectInstance, bool> _fadingSoundEffects;
        /// <summary>
        /// Game time, in seconds, at which each effect name last played; PlayEffect uses it to
        /// throttle repeats.
        /// </summary>
        private Dictionary<string, double> _soundEffectLog;
        private double _currentGameTime;

        private SoundManager(ContentManager content, IEnumerable<SerializationTypes.SoundEffect> sounds)
        {
            _content = content;
            foreach (SerializationTypes.SoundEffect effect in sounds)
            {
                _effects[effect.Name] = effect;
            }

            _fadingSoundEffects = new Dictionary<SoundEffectInstance, bool>();
            _soundEffectLog = new Dictionary<string, double>();
        }

        public static SoundManager Instance { get; private set; }

        public static void Initialize(ContentManager contentManager)
        {
            Instance = new SoundManager(contentManager, contentManager.Load<SerializationTypes.SoundEffect[]>("Sounds\\Sounds"));
        }

        public void Update(GameTime gameTime)
        {
            // PlayEffect's throttling sees only the time stored by the latest Update.
            _currentGameTime = gameTime.TotalGameTime.TotalSeconds;

            // Update fading sound effects
            List<SoundEffectInstance> toRemove = new List<SoundEffectInstance>();
            foreach (SoundEffectInstance curEffect in _fadingSoundEffects.Keys)
            {
                // Volume moves by 1.5 per second of elapsed time. A fade-in from 0 reaches full
                // volume after about 0.67 s, and at 60 frames per second each frame adds 0.025.
                if (_fadingSoundEffects[curEffect] && curEffect.Volume < 1)
                {
                    curEffect.Volume =
                        (float)Math.Min(1, curEffect.Volume + 1.5 * gameTime.ElapsedGameTime.TotalSeconds);
                }
                if (!_fadingSoundEffects[curEffect])
                {
                    curEffect.Volume =
                        (float)Math.Max(0, curEffect.Volume - 1.5 * gameTime.ElapsedGameTime.TotalSeconds);
                    // A fully faded instance is stopped and disposed, and callers must not use it
                    // afterwards. It is removed only after the loop, because the dictionary can't
                    // change while its keys are being enumerated.
                    if (curEffect.Volume == 0)
                    {
                        curEffect.Stop();
                        curEffect.Dispose();
                        toRemove.Add(curEffect);
                    }
                }
            }
            foreach (SoundEffectInstance remove in toRemove)
            {
                _fadingSoundEffects.Remove(remove);
            }
        }

        /// <summary>
        /// Returns a new instance of a randomly chosen file for the effect, for callers that
        /// control playback themselves, for example when fading it. It returns null when sounds are
        /// off or the file can't be loaded.
        /// </summary>
        public SoundEffectInstance GetSoundEffectInstance(string effectName)
        {
            if (PlatformDependencies.Settings.PlaySounds)
            {
                SerializationTypes.SoundEffect effect;
                SoundDefinition sound = LookupSoundDefinition(effectName, out effect);
                Logger.Instance.Assert(!effect.IsDialog, "Can't get sound effect instance from dialog type");
                try
                {
                    SoundEffect soundEffect = LoadSoundEffect(sound.SoundPath);
                    if (soundEffect != null)
                    {
                        return soundEffect.CreateInstance();
                    }
                }
                catch
                {
                }
            }
            return null;
        }

        public void FadeIn(SoundEffectInstance sound)
        {
            try
            {
                _fadingSoundEffects.Add(sound, true);
                // When the platform flag is set, the sound starts at full volume and Update leaves
                // it there; otherwise Update ramps it up from 0. If the instance is already
                // registered, Add throws and the catch leaves the instance as it was.
                sound.Volume = PlatformDependencies.FadeInIsBroken ? 1f : 0;
                if (sound.State != SoundState.Playing)
                    sound.Play();
            }
            catch
            { 
            }
        }

        public void FadeOut(SoundEffectInstance sound)
        {
            try
            {
                // Switches a fading-in instance to fading out, or starts tracking an instance that
                // was never faded in.
                if (_fadingSoundEffects.ContainsKey(sound))
                {
                    _fadingSoundEffects[sound] = false;
                }
                else
                {
                    _fadingSoundEffects.Add(sound, false);
                }
            }
            catch
            {
            }
        }

        public bool PlayEffect(string effectName)
        {
            if (effectName != null && PlatformDependencies.Settings.PlaySounds)
            {
                bool soundEffectLogContains = _soundEffectLog.ContainsKey(effectName);
                // The same name is not replayed within 0.2 s of game time. Example: after a play
                // at 10.0, a request at 10.1 is refused and one at 10.25 plays.
                if (!soundEffectLogContains || Math.Abs(_soundEffectLog[effectName] - _currentGameTime) > 0.2)
                {
                    SerializationTypes.SoundEffect effect;
                    SoundDefinition sound = LookupSoundDefinition(effectName, out effect);

                    // Nothing is logged or played if the name is unknown or the weighted pick
                    // found no file.
                    if (effect != null && sound != null)
                    {
                        if (effect.IsDialog)
                        {
                            PlayDialog(sound.SoundPath);
                        }
                        else
                        {
                            PlaySoundEffect(sound.SoundPath);
                        }
                        
                        if (soundEffectLogContains)
                            _soundEffectLog[effectName] = _currentGameTime;
                        else
                            _soundEffectLog.Add(effectName, _currentGameTime);

                        // True means the sound was dispatched, not that playback succeeded,
                        // because play errors are caught further down.
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Lazy iterator: files load only as the caller enumerates it, with one yield per
        /// non-dialog file. The caller can use the count to drive a progress display and spread the
        /// loading over frames.
        /// </summary>
        public IEnumerable<int> LoadContent()
        {
            foreach (string effectName in _effects.Keys)
            {
                SerializationTypes.SoundEffect effect = _effects[effectName];
                if (!effect.IsDialog)
                {
                    foreach (SoundDefinition sound in effect.Sounds)
                    {
                        LoadSoundEffect(sound.SoundPath);
                        yield return 1;
                    }
                }
            }
        }

        /// <summary>
        /// Makes a weighted random pick among the effect's files. Example: with probabilities 0.5,
        /// 0.3 and 0.2 and a draw of 0.65, 0.65 is not below 0.5, so 0.15 remains; that is below
        /// 0.3, so the second file is picked. If the probabilities add up to less than the draw, or
        /// the name is unknown, null is returned.
        /// </summary>
        private SoundDefinition LookupSoundDefinition(string effectName, out SerializationTypes.SoundEffect effect)
        {
            if (_effects.TryGetValue(effectName, out effect))
            {
                double randomValue = _random.NextDouble();
                foreach (SoundDefinition sound in effect.Sounds)
                {
                    if (randomValue < sound.Probability)
                        return sound;
                    randomValue -= sound.Probability;
                }
            }
            else
            {
                Logger.Instance.Assert(false, "Could not find effect " + effectName);
            }
            return null;
        }

        private SoundEffect LoadSoundEffect(string soundPath)
        {
            try
            {
                SoundEffect soundEffect;
                // A failed load is not cached, so a later call tries the file again.
                if (!_soundEffects.TryGetValue(soundPath, out soundEffect))
                {
                    soundEffect = _content.Load<SoundEffect>("Sounds\\" + soundPath);
                    _soundEffects[soundPath] = soundEffect;
                }
                return soundEffect;
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Dialog lines bypass the XNA cache and go to the platform sound provider by path.
        /// </summary>
        private void PlayDialog(string soundPath)
        {
            PlatformDependencies.SoundProvider.PlaySound(soundPath);
        }

        /// <summary>
        /// SoundEffect.Play creates and releases its own instance, so nothing is kept here.
        /// </summary>
        private void PlaySoundEffect(string soundPath)
        {
            try
            {
                SoundEffect soundEffect = LoadSoundEffect(soundPath);
                if (soundEffect != null)
                {
                    soundEffect.Play();
                }
            }
            catch
            {
            }
        }
    }
}

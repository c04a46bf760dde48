using System;
using MelneLor.GameStateManagement;
using Microsoft.Xna.Framework.Audio;
using Tanks2Engine.Utilities;
using Tanks2WP8.Platform;

namespace Tanks2WP8.Android
{
    /// <summary>
    /// Plays dialog lines and the looping theme ("Sounds\Theme") through MonoGame's audio, loaded
    /// with the game's content manager, which is reached through the screen manager.
    /// </summary>
    public class AndroidSoundProvider : ISoundProvider
    {
        private SoundEffectInstance _theme;
        private bool _themeEnabled;

        public void PlaySound(string name)
        {
            try
            {
                ScreenManager.Instance.Game.Content.Load<SoundEffect>("Sounds\\" + name).Play();
            }
            catch (Exception e)
            {
                Logger.Instance.LogUnexpectedException("AndroidSoundProvider.PlaySound", e);
            }
        }

        /// <summary>
        /// Called every frame, so the theme only starts or stops when the wanted state changes.
        /// </summary>
        public void SetThemeMusicEnabled(bool enabled)
        {
            if (enabled == _themeEnabled)
                return;

            _themeEnabled = enabled;
            try
            {
                if (enabled)
                {
                    if (_theme == null)
                    {
                        _theme = ScreenManager.Instance.Game.Content.Load<SoundEffect>("Sounds\\Theme").CreateInstance();
                        _theme.IsLooped = true;
                    }

                    _theme.Play();
                }
                else if (_theme != null)
                {
                    _theme.Stop();
                }
            }
            catch (Exception e)
            {
                Logger.Instance.LogUnexpectedException("AndroidSoundProvider.SetThemeMusicEnabled", e);
            }
        }

        /// <summary>
        /// The theme holds while the activity is in the background.
        /// </summary>
        public void OnPause()
        {
            if (_theme != null && _theme.State == SoundState.Playing)
                _theme.Pause();
        }

        public void OnResume()
        {
            if (_theme != null && _theme.State == SoundState.Paused)
                _theme.Resume();
        }
    }
}

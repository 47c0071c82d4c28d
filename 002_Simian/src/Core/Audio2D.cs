/*
 * Wraps an XACT audio engine for music and sound effects. LoadContent must run before playback. It
 * opens the engine, a music wave bank, an effects wave bank and one sound bank. If any of those
 * steps throws, the engine field is set to null, and then Update, GetCue, PlayCue by name and
 * StopAllCues do nothing. Music is a single tracked cue, while effects play fire-and-forget,
 * optionally positioned against the shared Listener, and Update must be called each frame to drive
 * the engine.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace Simian.Core
{
    public class Audio2D
    {
        /// <summary>
        /// Faces down negative Z with Y up, and every positioned cue is computed against this one
        /// listener.
        /// </summary>
        public AudioListener Listener
        {
            get;
            private set;
        }

        private float _musicVolume;
        private float _sfxVolume;
        private SoundBank _soundBank;
        private WaveBank _musicWaveBank;
        private WaveBank _sfxWaveBank;
        private AudioEngine _audioEngine;
        private Cue _music;

        public float MusicVolume
        {
            get
            {
                return _musicVolume;
            }
            set
            {
                _musicVolume = value;
                if (_audioEngine != null)
                {
                    // The category volume applies on top of each cue's own Volume variable. Before
                    // LoadContent only the field is stored, and LoadContent then overwrites it
                    // with 1.
                    _audioEngine.GetCategory("Music").SetVolume(_musicVolume);
                }
            }
        }
        public float SfxVolume
        {
            get
            {
                return _sfxVolume;
            }
            set
            {
                _sfxVolume = value;
                if (_audioEngine != null)
                {
                    // Effects belong to the Default category, which StopAllCues also stops.
                    _audioEngine.GetCategory("Default").SetVolume(_sfxVolume);
                }
            }
        }
        
        public Audio2D()
        {
            Listener = new AudioListener();
            Listener.Forward = new Vector3(0, 0, -1);
            Listener.Up = new Vector3(0, 1, 0);
        }

        public void LoadContent()
        {
            try
            {
                _audioEngine = new AudioEngine(@"Content\Audio\audio.xgs");
                // The offset and packet-size arguments open the music as a streaming wave bank,
                // while the effects bank is loaded whole.
                _musicWaveBank = new WaveBank(_audioEngine, @"Content\Audio\musicwavebank.xwb", 0, 16);
                _sfxWaveBank = new WaveBank(_audioEngine, @"Content\Audio\sfxwavebank.xwb");
                _soundBank = new SoundBank(_audioEngine, @"Content\Audio\soundbank.xsb");
                _audioEngine.Update();

                // defaults:
                MusicVolume = 1f;
                SfxVolume = 1f;
            }
            catch
            {
                // Banks created before the failure stay in their fields, but the methods that
                // check the engine treat the audio as absent.
                _audioEngine = null;
            }
        }

        public void Update()
        {
            if (_audioEngine != null)
            {
                _audioEngine.Update();
            }
        }

        public void PlayMusic(string sSoundName)
        {
            try
            {
                if (_music != null)
                {
                    // Asking again for the track that is still playing leaves it running rather
                    // than restarting it.
                    if (_music.Name == sSoundName && !_music.IsStopped)
                    {
                        return;
                    }
                    _music.Stop(AudioStopOptions.Immediate);
                }
                // A fresh cue is fetched for each track change.
                _music = _soundBank.GetCue(sSoundName);
                if (_music != null)
                {
                    _music.SetVariable("Volume", MusicVolume);
                    _music.Play();
                }
            }
            catch
            {
            }
        }
        public void StopMusic()
        {
            _music.Stop(AudioStopOptions.Immediate);
        }
        /// <summary>
        /// True pauses and false resumes.
        /// </summary>
        public void PauseMusic(bool bPause)
        {
            if (bPause)
            {
                _music.Pause();
            }
            else
            {
                _music.Resume();
            }
        }

        /// <summary>
        /// Null when the audio did not load.
        /// </summary>
        public Cue GetCue(string cueName)
        {
            return _audioEngine != null ? _soundBank.GetCue(cueName) : null;
        }
        public void PlayCue(string cueName)
        {
            if (_audioEngine != null)
            {
                _soundBank.PlayCue(cueName);
            }
        }
        public void PlayCue(string cueName, AudioEmitter emitter)
        {
            // The per-cue volume defaults to the effects volume.
            PlayCue(cueName, emitter, SfxVolume);
        }
        public void PlayCue(string cueName, AudioEmitter emitter, float volume)
        {
            try
            {
                // A missing cue, or a sound bank that never loaded, throws here and is swallowed,
                // so the call is silent.
                Cue cue = _soundBank.GetCue(cueName);

                cue.SetVariable("Volume", volume);
                cue.Apply3D(Listener, emitter);

                cue.Play();
            }
            catch
            {
            }
        }
        public void StopAllCues()
        {
            if (_audioEngine != null)
            {
                // Only the Default category is stopped, so the music keeps playing.
                _audioEngine.GetCategory("Default").Stop(AudioStopOptions.Immediate);
            }
        }
    }
}

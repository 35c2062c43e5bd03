/*
 * Drives music and sound effects from GameController events. When enabled it subscribes to stats,
 * antibody, game-end and biomass events, and snapshots the infection and mutation counts so that
 * only later rises make sounds. It also subscribes to StateChanged on the scene's cells and starts
 * the game loop. Music runs on one looping source whose volume is changed by one fade coroutine at
 * a time, while effects are one-shots on a second source with jittered pitch. RestartForNewRun
 * redoes the snapshot and the cell subscriptions for a new run.
 */
using System.Collections;
using System.Collections.Generic;
using Nositel.Gameplay;
using UnityEngine;

namespace Nositel.Audio
{
    [DisallowMultipleComponent]
    public sealed class GameAudioController : MonoBehaviour
    {
        [Header("Refs")]
        [SerializeField] private GameController _game;

        [Header("Sources")]
        [SerializeField] private AudioSource _musicSource;
        [SerializeField] private AudioSource _sfxSource;

        [Header("Music Clips")]
        [SerializeField] private AudioClip _menuLoop;
        [SerializeField] private AudioClip _gameLoop;
        [SerializeField] private AudioClip _resultsLoop;

        [Header("SFX Clips")]
        [SerializeField] private AudioClip _sfxInfect;
        [SerializeField] private AudioClip _sfxMutate;
        [SerializeField] private AudioClip _sfxDeath;
        [SerializeField] private AudioClip _sfxAntibodiesOn;
        [SerializeField] private AudioClip _sfxAntibodiesOff;
        [SerializeField] private AudioClip _sfxCollapse;
        [SerializeField] private AudioClip _sfxUiClick;
        [SerializeField] private AudioClip _sfxBiomassPickup;

        [Header("Volumes")]
        [SerializeField, Range(0f, 1f)] private float _musicVolume = 0.35f;
        [SerializeField, Range(0f, 1f)] private float _sfxVolume = 0.7f;

        [Header("Pitch Variation")]
        [SerializeField, Range(0f, 0.2f)] private float _pitchJitter = 0.05f;

        [Header("Fades (unscaled)")]
        [SerializeField, Min(0f)] private float _musicFadeIn = 0.6f;
        [SerializeField, Min(0f)] private float _musicFadeOut = 0.35f;

        /// <summary>
        /// Last infection and mutation counts heard; OnStatsChanged plays a sound only when the
        /// live count rises above these.
        /// </summary>
        private int _prevInfections;
        private int _prevMutations;

        /// <summary>
        /// Cells whose StateChanged this component is subscribed to, kept so each one is subscribed
        /// once and can be unsubscribed later.
        /// </summary>
        private readonly List<Cell> _trackedCells = new List<Cell>();
        private Coroutine _musicFade;

        private void Awake()
        {
            // Runs first because the settings below assume both sources exist.
            EnsureSources();

            _musicSource.loop = true;
            _musicSource.playOnAwake = false;
            _musicSource.spatialBlend = 0f;

            _sfxSource.loop = false;
            _sfxSource.playOnAwake = false;
            _sfxSource.spatialBlend = 0f;

            // Music starts silent, so the first SwitchMusic fades it in from 0 to the music
            // volume.
            _musicSource.volume = 0f;
        }

        private void OnEnable()
        {
            if (_game == null) return;

            _game.StatsChanged += OnStatsChanged;
            _game.AntibodiesChanged += OnAntibodiesChanged;
            _game.GameEnded += OnGameEnded;
            _game.BiomassCollected += OnBiomassCollected;

            // Snapshots the current counts so progress made before enabling doesn't play sounds on
            // the next stats event.
            _prevInfections = _game.Infections;
            _prevMutations = _game.Mutations;

            TrackAllCells();
            PlayGameMusic();
        }

        private void OnDisable()
        {
            if (_game == null) return;

            _game.StatsChanged -= OnStatsChanged;
            _game.AntibodiesChanged -= OnAntibodiesChanged;
            _game.GameEnded -= OnGameEnded;
            _game.BiomassCollected -= OnBiomassCollected;

            UntrackAllCells();
        }

        /// <summary>
        /// With the default effect volume of 0.7 a click plays at 0.455.
        /// </summary>
        public void PlayUiClick() => PlayOneShot(_sfxUiClick, _sfxVolume * 0.65f);

        private void OnBiomassCollected() => PlayOneShot(_sfxBiomassPickup, _sfxVolume * 0.8f);

        public void PlayMenuMusic()
        {
            if (_menuLoop == null) return;
            SwitchMusic(_menuLoop);
        }

        public void PlayGameMusic()
        {
            if (_gameLoop == null) return;
            SwitchMusic(_gameLoop);
        }

        public void PlayResultsMusic()
        {
            if (_sfxSource != null) _sfxSource.Stop();
            if (_resultsLoop == null) return;

            // Unlike SwitchMusic this always restarts the results clip and fades to 60% of the
            // music volume over a fixed 0.4 s, so 0.35 gives 0.21.
            _musicSource.clip = _resultsLoop;
            _musicSource.loop = true;
            _musicSource.Play();
            FadeMusicTo(_musicVolume * 0.6f, 0.4f);
        }

        public void FadeOutMusic() => FadeMusicTo(0f, _musicFadeOut);

        /// <summary>
        /// Several increments between two events play one sound: with a snapshot of 3 and a count
        /// of 5, one infect sound plays and the snapshot becomes 5.
        /// </summary>
        private void OnStatsChanged()
        {
            if (_game.Infections > _prevInfections)
            {
                PlayOneShot(_sfxInfect, _sfxVolume);
                _prevInfections = _game.Infections;
            }

            if (_game.Mutations > _prevMutations)
            {
                PlayOneShot(_sfxMutate, _sfxVolume);
                _prevMutations = _game.Mutations;
            }

            // Rescans the scene so that cells spawned since the last scan also report deaths.
            TrackAllCells();
        }

        private void OnAntibodiesChanged(bool active)
        {
            PlayOneShot(active ? _sfxAntibodiesOn : _sfxAntibodiesOff, _sfxVolume * 0.9f);
        }

        private void OnGameEnded()
        {
            if (_sfxSource != null) _sfxSource.Stop();

            PlayResultsMusic();

            // Played after the stops above, which would cut it.
            PlayOneShot(_sfxCollapse, _sfxVolume);
        }

        private void TrackAllCells()
        {
            if (_game == null) return;

            var cells = UnityEngine.Object.FindObjectsByType<Cell>(FindObjectsSortMode.None);
            foreach (var c in cells)
            {
                if (c == null) continue;
                // Skipping known cells keeps one subscription per cell; a second subscription
                // would play each death sound twice.
                if (_trackedCells.Contains(c)) continue;

                _trackedCells.Add(c);
                c.StateChanged += OnCellStateChanged;
            }

            // Walks backwards so RemoveAt doesn't shift entries not yet checked; destroyed cells
            // compare equal to null here.
            for (int i = _trackedCells.Count - 1; i >= 0; i--)
            {
                if (_trackedCells[i] == null) _trackedCells.RemoveAt(i);
            }
        }

        private void UntrackAllCells()
        {
            for (int i = 0; i < _trackedCells.Count; i++)
            {
                var c = _trackedCells[i];
                if (c == null) continue;
                c.StateChanged -= OnCellStateChanged;
            }

            _trackedCells.Clear();
        }

        private void OnCellStateChanged(Cell cell, CellType from, CellType to)
        {
            // Only transitions into Dead make a sound.
            if (to == CellType.Dead)
                PlayOneShot(_sfxDeath, _sfxVolume * 0.9f);
        }

        private void EnsureSources()
        {
            if (_musicSource == null)
            {
                _musicSource = gameObject.AddComponent<AudioSource>();
                _musicSource.name = "MusicSource";
            }

            if (_sfxSource == null)
            {
                _sfxSource = gameObject.AddComponent<AudioSource>();
                _sfxSource.name = "SfxSource";
            }
        }

        private void SwitchMusic(AudioClip clip)
        {
            // Asking for the clip already set does nothing, so repeated calls don't restart the
            // fade.
            if (_musicSource.clip == clip) return;

            _musicSource.clip = clip;
            if (!_musicSource.isPlaying) _musicSource.Play();

            // The fade starts from the current volume, so after FadeOutMusic the new clip rises
            // from 0 over _musicFadeIn seconds.
            FadeMusicTo(_musicVolume, _musicFadeIn);
        }

        private void FadeMusicTo(float volume, float duration)
        {
            // Stopping the old fade first keeps two coroutines from writing the volume; the new
            // fade starts wherever the old one left off.
            if (_musicFade != null) StopCoroutine(_musicFade);
            _musicFade = StartCoroutine(FadeAudioSource(_musicSource, volume, duration));
        }

        private IEnumerator FadeAudioSource(AudioSource source, float to, float duration)
        {
            if (source == null) yield break;

            float from = source.volume;
            // A zero duration sets the volume at once instead of dividing by zero below.
            if (duration <= 0f)
            {
                source.volume = to;
                yield break;
            }

            float t = 0f;
            while (t < duration)
            {
                // Unscaled time keeps fades running while Time.timeScale is 0. From 0 to 0.35 over
                // 0.6 s, the volume after 0.3 s is 0.175.
                t += Time.unscaledDeltaTime;
                source.volume = Mathf.Lerp(from, to, t / duration);
                yield return null;
            }

            source.volume = to;
        }

        private void PlayOneShot(AudioClip clip, float volume)
        {
            if (clip == null || _sfxSource == null) return;

            // 0.7 × 0.9 gives 0.63; products above 1 are capped at 1.
            volume = Mathf.Clamp01(volume);

            // With a jitter of 0.05 the pitch lands between 0.95 and 1.05 for this one shot. It is
            // not restored: the source's pitch also applies to one-shots still playing.
            _sfxSource.pitch = 1f + Random.Range(-_pitchJitter, _pitchJitter);
            _sfxSource.PlayOneShot(clip, volume);
        }

        public void RestartForNewRun()
        {
            if (_game == null) return;

            if (_sfxSource != null)
            {
                _sfxSource.mute = false;
                _sfxSource.Stop();
            }

            // Re-snapshots the counts so the new run's starting values don't trigger infect or
            // mutate sounds.
            _prevInfections = _game.Infections;
            _prevMutations = _game.Mutations;

            // Unsubscribes and then rescans, so cells from the previous run are dropped and the
            // current ones are subscribed once.
            UntrackAllCells();
            TrackAllCells();

            // If the source still holds the results clip, this switches back to the game loop and
            // fades it in.
            PlayGameMusic();
        }
    }
}

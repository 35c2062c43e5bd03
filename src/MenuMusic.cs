/*
 * Plays looping 2D music on the required AudioSource. It starts silent and fades up to the target
 * volume on Awake, and FadeOutAndStop fades it to silence and stops playback. Every fade goes
 * through FadeTo, which cancels any running fade so only one coroutine writes the volume. Fades
 * use unscaled time, so they still advance when Time.timeScale is zero.
 */
using System.Collections;
using UnityEngine;

[DisallowMultipleComponent]
[RequireComponent(typeof(AudioSource))]
public sealed class MenuMusic : MonoBehaviour
{
    [Header("Volume")]
    [SerializeField, Range(0f, 1f)]
    private float _targetVolume = 0.35f;

    [Header("Fades (unscaled seconds)")]
    [SerializeField, Min(0f)]
    private float _fadeIn = 0.6f;
    [SerializeField, Min(0f)]
    private float _fadeOut = 0.35f;

    private AudioSource _source;
    private Coroutine _fade;

    private void Awake()
    {
        _source = GetComponent<AudioSource>();
        _source.loop = true;
        _source.playOnAwake = false;
        _source.spatialBlend = 0f;     // 2D
        _source.volume = 0f;
        _source.Play();

        FadeTo(_targetVolume, _fadeIn);
    }

    public void FadeOutAndStop() => FadeTo(0f, _fadeOut, stopAfter: true);

    private void FadeTo(float volume, float duration, bool stopAfter = false)
    {
        // A new fade reads the current volume as its start, so interrupting a fade partway
        // continues from where it left off without a jump.
        if (_fade != null) StopCoroutine(_fade);
        _fade = StartCoroutine(FadeRoutine(volume, duration, stopAfter));
    }

    private IEnumerator FadeRoutine(float to, float duration, bool stopAfter)
    {
        var from = _source.volume;
        if (duration <= 0f)
        {
            _source.volume = to;
            if (stopAfter && to <= 0f) _source.Stop();
            _fade = null;
            yield break;
        }

        var t = 0f;
        while (t < duration)
        {
            t += Time.unscaledDeltaTime;
            // Lerp clamps t / duration to 1, so an overshooting last frame lands exactly on the
            // target. For example, a 0.35 s fade at 0.1 s frames reaches t = 0.4 and clamps.
            _source.volume = Mathf.Lerp(from, to, t / duration);
            yield return null;
        }
        _source.volume = to;
        if (stopAfter && to <= 0f) _source.Stop();
        _fade = null;
    }
}

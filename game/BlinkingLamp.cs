using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// Blinking lamp.
/// </summary>
public class BlinkingLamp : MonoBehaviour
{
    #region Fields

    /// <summary>
    /// The play on awake.
    /// </summary>
    [SerializeField]
    bool _playOnAwake;

    /// <summary>
    /// The blinking image.
    /// </summary>
    [SerializeField]
    Image _blinkingImage;

    /// <summary>
    /// The speed.
    /// </summary>
    [SerializeField]
    float _speed;

    /// <summary>
    /// The _should blink.
    /// </summary>
    bool _shouldBlink;

    /// <summary>
    /// The blink phase counter.
    /// </summary>
    float _counter;
    #endregion

    #region Internal Methods

    public void OnEnable()
    {
        // Re-enabling restarts blinking if it was playing, since disabling the object stops its
        // coroutine.
        if (_playOnAwake || _shouldBlink)
            StartBlinking();
    }

    /// <summary>
    /// Starts the blinking.
    /// </summary>
    public void StartBlinking()
    {
        _counter = 0;
        _shouldBlink = true;
        // A blink already running, or not yet ended by StopBlinking, is stopped so only one
        // advances the phase.
        StopAllCoroutines();
        StartCoroutine(Blink());
    }

    /// <summary>
    /// Stops the blinking.
    /// </summary>
    public void StopBlinking()
    {
        _shouldBlink = false;
        // Clear hides the image once the loop sees the flag on its next frame.
        _blinkingImage.color = Color.clear;
    }


    /// <summary>
    /// Blink this instance.
    /// </summary>
    private IEnumerator Blink()
    {
        var lampColor = Color.white;
        while (_shouldBlink)
        {
            // The sine changes sign every 1 / speed seconds, so a speed of 2 lights the lamp for
            // half a second and dims it for half a second.
            _counter += Time.deltaTime * _speed * Mathf.PI;
            lampColor.a = Mathf.Sin(_counter) > 0 ? 1 : 0;
            _blinkingImage.color = lampColor;
            yield return null;
        }
    }
    #endregion
}

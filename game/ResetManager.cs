using UnityEngine;

/// <summary>
/// Runs a reset of the current city: plays the reset effect, and when it ends calls the matching
/// GameManager reset. A forced reset is the one paid with shemsh (ResetConfirmationView sends
/// ShemshUsed first); it keeps the factories' levels. The free reset starts the city over. The
/// reset's ResetCity / ResetCityWithShemsh chat then opens ResetResultView.
/// </summary>
public class ResetManager : MonoBehaviour
{
    private static ResetManager _resetManager;

    public static ResetManager instance
    {
        get
        {
            if (_resetManager == null)
            {
                _resetManager = FindObjectOfType<ResetManager>();
            }
            return _resetManager;
        }
    }

    // The effect to play, e.g. a ResetEffectExplosion. A bare ResetEffect has no steps and never
    // ends, so with none set (or a bare one) the reset happens at once.
    [SerializeField]
    private ResetEffect _resetEffect;

    private bool _isResetting;
    private bool _isForcedReset;

    public void Reset(bool isForcedReset)
    {
        if (_isResetting)
        {
            return;
        }
        _isResetting = true;
        _isForcedReset = isForcedReset;

        if (_resetEffect != null && _resetEffect.GetType() != typeof(ResetEffect))
        {
            _resetEffect.StartIt(OnEffectEnd);
        }
        else
        {
            OnEffectEnd();
        }
    }

    private void OnEffectEnd()
    {
        _isResetting = false;
        if (_isForcedReset)
        {
            GameManager.instance.ResetCurrentCityWithShemsh();
        }
        else
        {
            GameManager.instance.ResetCurrentCity();
        }
    }
}

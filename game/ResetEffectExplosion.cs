/*
 * Plays the explosion reset as a fixed chain of steps whose number maps straight onto the Steps
 * enum. Each step ends by calling GoToNextStep from a callback, a timer or the player's click. The
 * dynamites appear, a character goes to the TNT, the player taps to set it off, the dynamites
 * explode in sequence and black smoke plays. Finally everything is cleaned up and the end callback
 * runs.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ResetEffectExplosion : ResetEffect
{
    
	#region fields
	
	[SerializeField] private ResetDynamite[] dynamites;
	[SerializeField] private float dynamiteAppearanceDelay = 0.15f;
	[SerializeField] private float dynamiteExplosionDelay = 0.2f;
	[SerializeField] private ScrollRect _floorsRect;
	[SerializeField] private ParticleSystem _blackSmoke;
	[SerializeField] private AlTnt _altnt;
	[SerializeField] private DynamiteJaraghe _jaraghe;

	private Steps _currentStep;
	private enum Steps
	{
	    DynamiteAppearance,
	    AlTNTCome,
	    WaitPlayerClick,
	    AlTNTBoom,
	    ExplodeDynamites,
	    BlackSmoke,
	    End
	}

    #endregion
	
	#region inherited

	public override void StartIt(Action onEndEffect)
    {
		base.StartIt(onEndEffect);
	    // Other dynamic logic is asked, by chat, to stop before the effect begins.
	    ChatRoom.Chat(new ChatEventArgs(ChatType.NeedStopDynamicLogic));
		_clickablePanel.gameObject.SetActive(true);
        // The panel starts non-interactive, so a click only counts at WaitPlayerClick, which
        // enables it; AlTNTBoom disables it again.
        _clickablePanel.onClick.AddListener(() =>
        {
            GoToNextStep();
        });

	    _clickablePanel.interactable = false;
	    GoToNextStep();
    }
    
    protected override void RunIt()
    {
	    base.RunIt();

		// Enum order matches step order, so _stepNumber 0 gives DynamiteAppearance and 6 gives
		// End.
		_currentStep = (Steps) _stepNumber;
		switch (_currentStep)
	    {
	        case Steps.DynamiteAppearance:
				_floorsRect.verticalNormalizedPosition = 0;
				DynamiteAppearance();
	            break;
			case Steps.AlTNTCome:
				_altnt.GoToTNT(GoToNextStep);
				break;
	        case Steps.WaitPlayerClick:
				_clickablePanel.interactable = true;
				break;
			case Steps.AlTNTBoom:
				SoundManager.instance.PlaySoundEffect(SoundEffectType.BigExplosion);
				_altnt.Boom(GoToNextStep);
				_clickablePanel.interactable = false;
				break;
	        case Steps.ExplodeDynamites:
				// Progress here comes from the _jaraghe callback; the dynamites' own Explode calls
				// get no callback.
				_jaraghe.StartIt(GoToNextStep);
				DynamiteExplosion();
	            break;
	        case Steps.BlackSmoke:
					BlackSmoke();
	            break;
	        case Steps.End:
	            Reset();
	            break;
	    }
	}

	private void DynamiteAppearance()
	{
		var delay = 0f;
		for (int i = 0; i < dynamites.Length; i++)
		{
			// Only the last dynamite reports back: with four dynamites the delays are 0, 0.15, 0.3
			// and 0.45 seconds, and the step advances once the one at 0.45 finishes scaling in.
			if (i == dynamites.Length - 1) {
				dynamites [i].Appear (delay, GoToNextStep);
			} else {
				dynamites [i].Appear (delay);
			}
			delay += dynamiteAppearanceDelay;
		}
	}

	private void DynamiteExplosion()
	{
		var delay = 0f;
		for (int i = 0; i < dynamites.Length; i++)
		{
			dynamites [i].Explode (delay);
			delay += dynamiteExplosionDelay;
		}
	}

	private void BlackSmoke()
	{
			_blackSmoke.Play ();
			// The end step follows one second after the smoke starts.
			Invoke ("GoToNextStep", 1f);
	}

	private void Reset()
	{
		for (int i = 0; i < dynamites.Length; i++)
		{
			dynamites[i].CleanIt();
		}
		
		_altnt.ClearIt();
		_clickablePanel.interactable = true;
		// Removing the listeners undoes the one StartIt adds, so a later StartIt does not leave
		// two registered.
		_clickablePanel.onClick.RemoveAllListeners();
		_clickablePanel.gameObject.SetActive(false);

		if (this._onEndEffect != null)
		    this._onEndEffect();
	}
    #endregion
}

/*
 * Base for step-driven reset effects: StartIt stores the end callback and rewinds to step 0, and
 * each GoToNextStep runs the current step through the overridable RunIt before counting up.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ResetEffect : BaseView
{
    
	
	#region fields
	[SerializeField] protected ResetType _type;
	[SerializeField] protected Button _clickablePanel;
	protected System.Action _onEndEffect;
	protected int _stepNumber;
	#endregion

	#region properties

	public ResetType type
	{
		get
		{
			return _type;
		}
	}
	#endregion
	
	#region inherited

	public virtual void StartIt(Action onEndEffect)
	{
		_onEndEffect = onEndEffect;
	    _stepNumber = 0;
	}


	protected virtual void RunIt()
	{
		//do nothing but wait to overridden
	}

	/// <summary>
	/// RunIt sees the number before the increment, so the first call runs step 0 and leaves
	/// _stepNumber at 1.
	/// </summary>
	protected virtual void GoToNextStep ()
	{
	    RunIt();
	    _stepNumber++;
	}
	#endregion
}

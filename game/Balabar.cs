/*
 * Flies a batch of pooled items from a source point to the on-screen counter that matches a
 * Balabaran type, then signals completion. StartIt records the callback and type, marks the
 * instance in use and calls BoroBala. BoroBala picks the target, builds a parabolic path for each
 * item and hands it to Balaro.MoveUp. Each arriving item goes back to the pool and punches the
 * target. When the in-flight count reaches zero, OnCompleteAllItems punches again, posts a chat
 * event, runs the callback and clears the in-use flag.
 */
using UnityEngine;

public class Balabar : MonoBehaviour 
{
	private bool _inUse;

	private Balaro _balaro;
	private Vector3 _poolPosition;

	private Vector3 _targetScale;
	private Transform _target;

	private Balabaran _balabaran;

	private System.Action _onFinish;

	private Balabaran.Type _currentType;

	/// <summary>
	/// Counts items launched but not yet arrived, and also sets each item's start delay; it is only
	/// incremented in BoroBala and decremented in OnCompeleteItemBalaro.
	/// </summary>
	private int  generatedItems;

	public bool inUse 
	{ 
		get 
		{
			return _inUse;	
		}
	}

	public void StartIt(Balabaran.Type type, Vector3 sourcePosition, System.Action onFinish, int numOfItems)
	{
		_onFinish = onFinish;
		_currentType = type;

		_balabaran = Balabaran.instance;

		_inUse = true;
		
		BoroBala(sourcePosition, numOfItems);
	}

	private void BoroBala(Vector3 sourcePosition, int numOfItems)
	{
		// Any type not listed falls back to the money counter.
		switch (_currentType) 
		{
			case Balabaran.Type.Money:

				_target = _balabaran.moneyPosition;

				break;

			case Balabaran.Type.Shemsh:

				_target = _balabaran.shemshPosition;

				break;
			case Balabaran.Type.Gem:

				_target = _balabaran.gemPosition;

				break;
				
			default:

				_target = _balabaran.moneyPosition;

				break;
				
			case Balabaran.Type.casino:

				_target = _balabaran.casinoPosition;

				break;
				
			case Balabaran.Type.casinoChip:

				_target = _balabaran.casinoChipPosition;

				break;
		}

		float startX = sourcePosition.x;
		float startY = sourcePosition.y;

		float endX = _target.position.x;
		float endY = _target.position.y;

		int parts = 10;
		float deltaX = Mathf.Abs(endX - startX) / parts;

		// Sign of the x step, so the path walks from the source toward the target whether the
		// target lies to the left or the right.
		int multiplyer = endX > startX ? 1 : -1;
	
		_targetScale = Balabaran.instance.GetSourceScale(_currentType);
			
		for (int i = 0; i < numOfItems; i++) 
		{
			Transform objToPush = _balabaran.PopObject(_currentType);

			if(objToPush == null)
			{
				Debug.Log("No Balaro Object");

				FinishIt();
				return;
			}

			_balaro = objToPush.gameObject.GetComponent<Balaro>();

			_poolPosition = _balaro.transform.position;
			
			_balaro.transform.position = sourcePosition;

			// Random slope of the curve at the source point, so each item follows a different arc.
			float rate = Random.Range(-Balabaran.instance.m, Balabaran.instance.m);

			Vector3[] path = new Vector3[parts + 1];
			
			// Coefficients of y = a x² + b x + c, chosen so the curve passes through both end
			// points and has slope rate at startX; the source and target x must differ, since a
			// divides by their squared difference.
			float a = (startY - endY + (rate * (endX - startX))) / (-1 * ((startX - endX) * (startX - endX)));
			float b = rate - (2 * a * startX);
			float c = startY - (b * startX) - (a * startX * startX);
			
			// Eleven points spaced evenly in x: for example, startX 0 and endX 5 give x = 0, 0.5,
			// … 5, each at z 1.
			for (int k = 0; k < parts + 1; k++) 
			{
				float curX = startX + ( multiplyer * (k * deltaX) );
				float curY = (a * curX * curX) + (b * curX) + c;

				path[k] = new Vector3(curX, curY, 1);
			}

			// Staggers launches by 0.025 s per item still in flight, so the third item launched in
			// a row waits 0.05 s.
			float delay = generatedItems * 0.025f;

			_balaro.MoveUp(_target.position, path, delay, OnCompeleteItemBalaro);

			generatedItems++;
		}
	}

	private void OnCompeleteItemBalaro(Balaro item)
	{
		// Restores the pool position recorded for the most recently popped object.
		item.transform.position = _poolPosition;

		_balabaran.PushObject(item.transform, _currentType);

		iTween.PunchScale(_target.gameObject, Vector3.one, 0.2f);

		generatedItems--;

		if (generatedItems > 0) 
		{
			return;
		}
		else
		{
			OnCompleteAllItems();
		}
	}

	private void OnCompleteAllItems()
	{
		// The oncomplete message calls OnCompletePunch on this object, which resets the target to
		// the scale read in BoroBala.
		iTween.PunchScale(_target.gameObject, 
			iTween.Hash("amount", Vector3.one,
			            "time", 0.7f,
			            "oncomplete", "OnCompletePunch",
			            "oncompletetarget", this.gameObject));
		
		switch (_currentType) 
		{
			case Balabaran.Type.Money:
				ChatRoom.Chat(new ChatEventArgs(ChatType.BalabaranAchived));
				break;
			case Balabaran.Type.Shemsh:
				ChatRoom.Chat(new ChatEventArgs(ChatType.ShemshSectionUpdate));
				break;
			case Balabaran.Type.Gem:
				ChatRoom.Chat(new ChatEventArgs(ChatType.GemUpdated));
				break;
			case Balabaran.Type.casinoChip:
				ChatRoom.Chat(new ChatEventArgs(ChatType.CasinoChipSectionUpdate));
				break;
			case Balabaran.Type.casino:
				ChatRoom.Chat(new ChatEventArgs(ChatType.CasinoBuildingUpdated));
				break;
			default:
				break;
		}
		
		if(_onFinish != null)
			_onFinish();
			
		FinishIt();
	}
	
	private void OnCompletePunch()
	{
		_target.gameObject.transform.localScale = _targetScale; 
	}

	private void FinishIt()
	{
		_inUse = false;
	}
}

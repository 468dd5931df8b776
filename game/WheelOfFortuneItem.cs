/*
 * One wheel-of-fortune slice set in the inspector: a prize kind, a luck weight and an amount field
 * for each prize kind. count picks the amount field that matches the state, countString formats it
 * for display, and SetFactory lets Branch slices take another sprite and a factory name.
 */
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

public class WheelOfFortuneItem : MonoBehaviour
{
	[SerializeField]
	private ObscuredInt _luckChance;
	[SerializeField]
	private Image _image;
	[SerializeField]
	private Transform _helperForCenter;
	[SerializeField]
	private WheelOfFortuneItemState _state;

	/// <summary>
	/// Amount fields default to -1 until set in the inspector.
	/// </summary>
	[SerializeField]
	private ObscuredInt _shemshCount = -1;
	[SerializeField]
	private ObscuredInt _shobeCount = -1;
	[SerializeField]
	private ObscuredInt _populationDiscount = -1;

	private string _relatedFactoryName = string.Empty;

	/// <summary>
	/// Returns the field matching the state; for example, Shemsh_Medium with _shemshCount 50 gives
	/// 50. Any other state gives -1.
	/// </summary>
	public int count
    {
        get
        {
			int result = -1;
			switch (state)
            {
				case WheelOfFortuneItemState.Shemsh_Little:
				case WheelOfFortuneItemState.Shemsh_Medium:
				case WheelOfFortuneItemState.Shemsh_Alot:
                    result = _shemshCount;
                    break;
                case WheelOfFortuneItemState.Population:
				    result = _populationDiscount;
                    break;
                case WheelOfFortuneItemState.Branch:
					result = _shobeCount;
                    break;
            }
			return result;
        }
    }
	
	public int luckChance
    {
        get
        {
            return _luckChance;
        }
    }

	public string countString
	{
		get
		{
			// A Population slice with count 10 displays "%10"; other slices show the bare number.
			return state == WheelOfFortuneItemState.Population ? string.Format("{0}{1}", "%", count.ToString()) : count.ToString();
		}
	}

	public string relatedFactoryName
	{
		get
		{
			return _relatedFactoryName;
		}
	}

	public Sprite imageSprite
    {
        get
        {
            return _image.sprite;
        }
        set
        {
            _image.sprite = value;
        }
    }

    public Vector3 imagePosition
    {
        get
        {
            return _image.transform.position;
        }
    }

	public Transform helperForCenter
    {
        get
        {
            return _helperForCenter;
        }
    }
	
	public WheelOfFortuneItemState state
    {
        get
        {
            return _state;
        }
    }

	/// <summary>
	/// Ignored unless the slice is a Branch; otherwise it replaces the image and records the name.
	/// </summary>
	public void SetFactory(Sprite _relatedSprite, string _relatedName)
	{
		if (state != WheelOfFortuneItemState.Branch)
			return;
		imageSprite = _relatedSprite;
		_relatedFactoryName = _relatedName;
	}
}

/*
 * Displays one league ranking row. SetInfo fills in the avatar, name, gem count and rank from a
 * LeagueRankInfo, and colors the background by rise or fall status and by whether the row belongs
 * to the current user. A click opens the ID card view with that entry's data.
 */
using UnityEngine;
using UnityEngine.UI;

public class RankingItemView : MonoBehaviour {

	[SerializeField]
	private Image _backgroundImage;
	[SerializeField]
	private Image _avatarImage;
	[SerializeField]
	private Image _statusImage;
	[SerializeField]
	private TextLocalization _ranklabel;
	[SerializeField]
	private TextLocalization _gemCountlabel;
	[SerializeField]
	private TextLocalization _usernamelabel;
	[SerializeField]
	private Color _personColor;
	[SerializeField]
	private Color _raiseColor;
	[SerializeField]
	private Color _fallColor;
	[SerializeField]
	private GameObject _profileView;

	[SerializeField]
	private Button _button;

	LeagueRankInfo _info;

	void Start()
	{
		_button.onClick.AddListener(()=>{
			Clicked();
		});
	}

	/// <summary>
	/// Each call first makes the background fully transparent and hides the status icon and profile
	/// view, so nothing from an earlier entry stays on the row.
	/// </summary>
	public void SetInfo(LeagueRankInfo info,bool showRankStatus){
		_info = info;

		bool isPersonal = _info.username.Equals(UserManager.instance.currentUser.username);
		_avatarImage.sprite = SpriteProvider.instance.GetAvatarIconWithName(_info.avatar);
		_usernamelabel.SetText(false,_info.username);
        _gemCountlabel.SetText(false, _info.gemCount.ToString());
        _ranklabel.SetText(false, string.Format(". {0}", _info.rank ));
        _backgroundImage.color = new Color(0,0,0,0);
		if(_statusImage.gameObject.activeSelf){
			_statusImage.gameObject.SetActive(false);
		}
		if(_profileView.activeSelf){
			_profileView.SetActive(false);
		}

		// Status colors apply only when showRankStatus is set; any status other than RAISE or FALL
		// leaves the row transparent.
		if(showRankStatus){
			switch(_info.status){
			case PlayerRankStatusInLeague.RAISE:
				_statusImage.gameObject.SetActive(true);
				_statusImage.sprite = SpriteProvider.instance.raiseSprite;
				_backgroundImage.color = _raiseColor;
				break;
			case PlayerRankStatusInLeague.FALL:
				_statusImage.gameObject.SetActive(true);
				_statusImage.sprite = SpriteProvider.instance.fallSprite;
				_backgroundImage.color = _fallColor;
				break;
			}
		}

		// This check runs last, so the user's own row always shows the personal color, even over a
		// raise or fall color.
		if(isPersonal){
			_backgroundImage.color = _personColor;
		}
	}

	void Clicked(){
		IdCardView.IdCardInfo cardInfo = new IdCardView.IdCardInfo();
		cardInfo.cityName = _info.username;
		cardInfo.avatarName = _info.avatar;
		// The population arrives as a string and is parsed into the card's double here.
		cardInfo.population = double.Parse(_info.population);
        cardInfo.playerName = string.Empty;
		GUIManager.instance._idCardView.Open(cardInfo);
	}
}

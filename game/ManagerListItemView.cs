/*
 * Shows one factory's manager as a list row with name, avatar, price and a hire button. Open binds
 * the factory and refreshes every part, so it must run before a click or a chat message, both of
 * which read _factory. A click buys the manager through the factory, refreshes the button and
 * plays a sound. MoneyChanged messages recheck whether the price is affordable.
 */
using UnityEngine;
using UnityEngine.UI;

public class ManagerListItemView : BaseView
{
	[SerializeField]
	private Image _tag;
	[SerializeField]
	private Image _managerAvatar;
	[SerializeField]
	private Button _hireButton;
	[SerializeField]
	private MoneyView _managerCost;
	[SerializeField]
	private TextLocalization _justBoughtLabel;
	[SerializeField]
	private TextLocalization _managerNameLabel;

	private GameManager _gameManager;
	private Factory _factory;

    public ManagerListItemView()
    {
    }

    protected override void Awake()
	{
		base.Awake();
		// Cached here because UpdateHireButton reads city money on every refresh.
		_gameManager = GameManager.instance;
		_hireButton.onClick.AddListener(
			() =>
			{
				HireManager();
			});
	}

	//PUBLIC
	public void Open(Factory factory)
	{
		_factory = factory;
		gameObject.SetActive(true);
		UpdateHireButton();
		UpdateManagerCost();
		UpdateManagerName();
		UpdateManagerAvatar();
	}

	public void Close()
	{
		gameObject.SetActive(false);
	}

	//PRIVATE
	private void HireManager()
	{
		// Only the button state is refreshed after buying; name, cost and avatar are set once by
		// Open.
		_factory.BuyManager();
		UpdateHireButton();
		SoundManager.instance.PlaySoundEffect(SoundEffectType.BuyManager);
	}

	private void UpdateManagerName()
	{
		_managerNameLabel.SetText(true,_factory.GetFactoryManagerName());
	}

	private void UpdateManagerCost()
	{
		_managerCost.SetValue(_factory.GetManagerPrice());
	}

	private void UpdateManagerAvatar()
	{
		_managerAvatar.sprite = SpriteProvider.instance.GetManagerAvatarWithName(_factory.GetName());
	}

	private void UpdateHireButton()
	{
		// Once the factory has a manager, the row shows the working label and tag and disables the
		// button; the activeSelf check makes this switch run once, so later refreshes leave it
		// alone.
		if (_factory.GetFactoryManager())
		{
			if (!_justBoughtLabel.gameObject.activeSelf)
			{
				_hireButton.interactable = false;
                _justBoughtLabel.gameObject.SetActive(true);
                _managerNameLabel.gameObject.SetActive(true);
                _managerCost.gameObject.SetActive(false);
				_justBoughtLabel.SetText(true,"ManagerIsWorking");
				_tag.sprite = SpriteProvider.instance.managerWorking;
			}
		}
		else
		{
			_justBoughtLabel.gameObject.SetActive(false);
			_managerNameLabel.gameObject.SetActive(true);
			_managerCost.gameObject.SetActive(true);
			_tag.sprite = SpriteProvider.instance.managerNotWorking;
			
			double cityMoney = _gameManager.GetCurrentCityMoney();
			double factoryManagerPrice = _factory.GetManagerPrice();
			// The button is disabled only when the price is strictly greater: with price 500 and
			// money 400 it is disabled, and with money 500 it is enabled.
			if (factoryManagerPrice > cityMoney)
			{
				if (_hireButton.interactable)
				{
					_hireButton.interactable = false;
				}
			}
			else
			{
				if (!_hireButton.interactable)
				{
					_hireButton.interactable = true;
				}
			}
		}
	}

	//CHAT
	public override void RegisterInChatRoom()
	{
		base.RegisterInChatRoom();
		// MoneyChanged keeps the affordability check in step with city money.
		ChatRoom.Register(this,ChatType.MoneyChanged);
	}

	public override void ReceivedChat(ChatEventArgs receivedArgs)
	{
		base.ReceivedChat(receivedArgs);
		if (receivedArgs.chatType == ChatType.MoneyChanged)
		{
			UpdateHireButton();
		}
	}
}

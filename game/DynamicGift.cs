/*
 * Clickable gift. On click it plays the Balabaran Shemsh effect from its source point, announces
 * the amount via ShemshCrafted, logs analytics and destroys itself. Start reads the amount by
 * _name.
 */
using UnityEngine;
using UnityEngine.UI;
using GameAnalyticsSDK;
using CodeStage.AntiCheat.ObscuredTypes;

public class DynamicGift : MonoBehaviour
{
	[SerializeField] private string _name;
	[SerializeField] private Button _button;
	[SerializeField] private Transform _sourcePos;

	private ObscuredInt count;

	void Start ()
	{
		_button.onClick.AddListener (OnClick);
		count = BalanceDataManager.GetGiftCountFor (_name);
	}

	public void OnClick ()
	{
		Balabaran.instance.BoroBala (Balabaran.Type.Shemsh, _sourcePos.position, count);
		ChatRoom.Chat (new ChatEventArgs { chatType = ChatType.ShemshCrafted, intValue = count});
        GameAnalytics.NewDesignEvent("Collect Gift from " + _name);
        Destroy (gameObject);
	}


}

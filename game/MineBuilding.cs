/*
 * Unlocks a mine building with OpenIt, and after that, when online, a click opens the gem shop.
 * BuyGem takes the purchase money through a negative RevenueGenerated chat and saves the pending
 * purchase to disk before asking the server. On a reply it returns any unspent money; on failure
 * it returns everything, and either way it clears the record. After a restart the first DataSynced
 * message reloads the record and compares the synced gem count to decide whether the held money
 * must be returned.
 */
using ObscuredTypes = CodeStage.AntiCheat.ObscuredTypes;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

public class MineBuilding : MonoBehaviour,IParticipant {
	
	[SerializeField]
	private Button _mineButton;
	[SerializeField]
	private GameObject _lockDoor;

	private ObscuredTypes.ObscuredDouble _addedGem;
	private ObscuredTypes.ObscuredDouble _currentGem;
	private ObscuredTypes.ObscuredDouble _blockedMoney;

	private bool _locked = true;

	private void Start()
	{
		_mineButton.onClick.AddListener(
			() =>
			{
				MineClicked();
			});
		RegisterInChatRoom();
	}

	public void OpenIt()
	{
		_locked = false;
		_lockDoor.gameObject.SetActive(false);
	}

	private void MineClicked()
	{
		// Both punches run on every click, even while locked.
		iTween.PunchScale(gameObject,new Vector3(0.3f,0.3f,0.3f),0.3f);
		iTween.PunchScale(_lockDoor,new Vector3(0.3f,0.3f,0.3f),0.3f);
		if (_locked)
		{
			GUIManager.instance._alertView.Open("openLater");
			return;
		}
		InternetConnectionChecker.instance.CkeckInternetConnection((isConnected) =>
        {
        	if (isConnected)
        	{
        		GUIManager.instance._mineShopView.Open(this);
				ChatRoom.Chat(new ChatEventArgs(ChatType.MineClicked));
        	}
        	else
        	{
        		GUIManager.instance._alertView.Open("NotConnectedToInternet");
        	}
        });
	}

	private void SendMoneyChat(double value)
	{
		ChatRoom.Chat(new ChatEventArgs(){ chatType = ChatType.RevenueGenerated, doubleValue = value});
	}

	private void SendGemChat(int value,Vector3 sourcePos)
	{
		ChatRoom.Chat(new ChatEventArgs(){ chatType = ChatType.BoughtGem, intValue = value});
		// The chat carries the server's totalGem, while the effect call receives the requested
		// count stored in _addedGem.
		Balabaran.instance.BoroBala(Balabaran.Type.Gem, sourcePos, (int)(double)_addedGem);
	}

	public void BuyGem(double blockedMoney,int gemCount,Vector3 sourcePos,System.Action onSucceed,System.Action<string> onFailed)
	{
		_addedGem = gemCount;
		_blockedMoney = blockedMoney;
		_currentGem = GameManager.instance.gemCount;
		// Saving before the request keeps the pending purchase on disk, so DataSynced can settle
		// it if the app stops before a reply.
		SaveData();
		double currentCityMoney = GameManager.instance.GetCurrentCityMoney();
		// Example: with blockedMoney 1000, this sends -1000 so the money is held while the request
		// runs.
		SendMoneyChat(-(double)_blockedMoney);
      	ParseHelper.BuyGem(currentCityMoney,gemCount,(result)=>
        {
            BuyResult buyResult = JsonConvert.DeserializeObject<BuyResult>(result);
            SendGemChat(buyResult.totalGem,sourcePos);
            // Gives back the held amount minus spentMoney; zero when the server spent exactly what
            // was held.
            SendMoneyChat((double)_blockedMoney-buyResult.spentMoney);
            onSucceed();
            ClearData();
        },(exception)=>
        {
            onFailed(exception);
			// A failure returns the whole held amount.
			SendMoneyChat(_blockedMoney);
			ClearData();
        });
	}

	private void DataSynced()
	{
		LoadData();
		// Example: with currentGem 50 and addedGem 20, a synced count of 50 means the purchase
		// never landed and the held money is sent back. A count of 70 means it landed and nothing
		// is returned. Any other count just clears the record.
		if (GameManager.instance.gemCount == (double)_currentGem)
		{
			SendMoneyChat(_blockedMoney);
			ClearData();
			return;
		}
		else if (GameManager.instance.gemCount == (double)_currentGem + (double)_addedGem)
		{
			ClearData();
			return;
		}
		ClearData();
	}

	private void ClearData()
	{
		_addedGem = 0d;
		_currentGem = 0d;
		_blockedMoney = 0d;
		SaveData();
	}

	private void SaveData()
	{
		double addedGem = _addedGem;
		double currentGem = _currentGem;
		double blockedMoney = _blockedMoney;
		DataAccessManager.SaveStringToDisk(addedGem.ToString(),"addedGem");
		DataAccessManager.SaveStringToDisk(currentGem.ToString(),"currentGem");
		DataAccessManager.SaveStringToDisk(blockedMoney.ToString(),"blockedMoney");
	}

	private void LoadData()
	{
		// A missing key loads as "0".
		_addedGem = double.Parse(DataAccessManager.LoadStringFromDisk("addedGem","0"));
		_currentGem = double.Parse(DataAccessManager.LoadStringFromDisk("currentGem","0"));
		_blockedMoney = double.Parse(DataAccessManager.LoadStringFromDisk("blockedMoney","0"));
	}

	public string GetName()
	{
		return name;
	}

	public void RegisterInChatRoom()
	{
		ChatRoom.Register(this,ChatType.DataSynced);
	}

	public void ReceivedChat(ChatEventArgs receivedArgs)
	{
		if (receivedArgs.chatType == ChatType.DataSynced)
		{
			// Unregistering first means only the first DataSynced message is handled.
			ChatRoom.UnRegister(this,ChatType.DataSynced);
			DataSynced();
		}
	}

	/// <summary>
	/// This is the shape of the server's JSON reply, read in BuyGem's success callback.
	/// </summary>
	public struct BuyResult
	{
		public int totalGem;
		public double spentMoney;
	}
}

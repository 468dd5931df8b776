/*
 * Casino window: while open it hides the city canvas, plays casino music and shows the chip count.
 * It also fans out offline time, save, tick and reset calls to every arcade in the arcades array,
 * in order. The chip counter refreshes when the window opens and on chip-used or chip-section
 * chats.
 */
using UnityEngine;

public class CasinoView : BaseWindow
{
    [SerializeField]
    private TextLocalization chipCounter;
    [SerializeField]
    private CasinoArcadeView[] arcades;

    public override void Open()
    {
        base.Open();
        UpdateChipCounter();
        GUIManager.instance._cityCanvas.enabled = false;
        SoundManager.instance.ChangeBackGroundMusic(BackGroundMusicType.Casino);
    }

    public void SetOfflineTime(double offlineTime)
    { 
        foreach(var item in arcades)
        {
            item.CountOfflineTime(offlineTime);
        }
    }
    
    public void SaveArcades()
    {
        foreach(var item in arcades)
        {
            item.Save();
        }
    }
    
    public void TickArcades()
    {
        foreach(var item in arcades)
        {
            item.Tick();
        }
    }
    
    public void ResetArcades()
    {
        foreach(var item in arcades)
        {
            item.CityReset();
        }
    }
    
    private void UpdateChipCounter()
    {
        chipCounter.SetText(false, GameManager.instance.GetChipCount().ToString());
    }

	/// <summary>
	/// Restores the city canvas and city music before the base window closes.
	/// </summary>
	public override void Close()
    {
        GUIManager.instance._cityCanvas.enabled = true;
        SoundManager.instance.ChangeBackGroundMusic(BackGroundMusicType.City_Iran);
        base.Close();
    }
    
    #region ChatRoom Methods
    public override void RegisterInChatRoom()
    {
        ChatRoom.Register(this, ChatType.CasinoChipUsed);
        ChatRoom.Register(this, ChatType.CasinoChipSectionUpdate);
    }
    
    public override void ReceivedChat(ChatEventArgs receivedArgs)
    {
        if (receivedArgs.chatType == ChatType.CasinoChipUsed)
            UpdateChipCounter();
        else if (receivedArgs.chatType == ChatType.CasinoChipSectionUpdate)
            UpdateChipCounter();
    }
    #endregion
}

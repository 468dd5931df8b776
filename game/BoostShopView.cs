/*
 * Boost shop window with links to the gem shop and the user settings view. Start fills the jumper
 * cards from DaysJumpBuilder once. Open ignores repeat calls while active, sets the header and
 * broadcasts BoostShopOpened so BoostSectionView clears its badge. Close clears the header before
 * the base close pops the stack.
 */
using UnityEngine.UI;
using UnityEngine;

/// <summary>
/// Boost shop view.
/// </summary>
public class BoostShopView : BaseWindow
{
    #region Fields

    /// <summary>
    /// The _gem shop button.
    /// </summary>   
    [SerializeField]
    private Button _gemShopButton;

    /// <summary>
    /// The _buy avatar button.
    /// </summary>   
    [SerializeField]
    private Button _buyAvatarButton;

    /// <summary>
    /// Must hold at least as many cells as DaysJumpBuilder.BuilAll returns, since UpdateUI indexes
    /// it by jumper.
    /// </summary>
    [SerializeField]
    private BoostItemView[] _jumperBoosters;

    bool isInitiated;
    bool isOpen;

    #endregion

    #region Internal Methods

    void Start()
    {
        _gemShopButton.onClick.AddListener(() => GemShopClicked());
        _buyAvatarButton.onClick.AddListener(() => BuyAvatarClicked());
        UpdateUI();
    }

    void GemShopClicked()
    {
        GUIManager.instance._gemShopView.Open();
    }

    void BuyAvatarClicked()
    {
        GUIManager.instance._userSettingView.Open();
    }

    public override void Open()
    {
        // Returning early while active stops a second stack push, header set, chat and analytics
        // event.
        if (gameObject.activeSelf)
            return;

        isOpen = true;
        base.Open();
        GUIManager.instance._headerView.SetHeader("boostShop_Header");
        ChatRoom.Chat(new ChatEventArgs(ChatType.BoostShopOpened));
        SendOpenEvent();
    }

    public override void Close()
    {
        GUIManager.instance._headerView.CloseHeader();
        base.Close();
        isOpen = false;
    }

    public bool IsOpen()
    {
        return isOpen;
    }

    #endregion

    #region Private Methods

    void UpdateUI()
    {
        if (isInitiated)
            return;
        // The flag keeps the cards from being filled, and their button listeners added, more than
        // once.
        isInitiated = true;
        var jumpers = DaysJumpBuilder.BuilAll();
        for (int i = 0; i < jumpers.Length; i++)
        {
            _jumperBoosters[i].SetInfo(jumpers[i]);
        }
    }

    #endregion
}

/*
 * Tracks which factories can afford a level up from FactoryAfordLevelUp messages, and flashes
 * _levelUpImage while any of them can and notifications are allowed. It also owns the level-up
 * amount button, which cycles the amount and broadcasts LevelUpAmountChanged on every change. A
 * ResetCity message reinitializes all of this state. Awake registers for messages and then
 * initializes.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.UI;

public class LevelUpSection : MonoBehaviour, IParticipant
{
    [SerializeField] private Image _levelUpImage;
    [SerializeField] private Button _levelUpAmountBtn;
    [SerializeField] private TextLocalization _amountText;
    [SerializeField] private Vector3 _punchScale;
    private int levelUpAmount;
    private bool isNotificating;
    private Dictionary<string, bool> factoryStatus;
    private int levelUpcoef = 10;
    private int minLevelUpAmount = 1;
    private Color color = new Color(1.0f,0.0f,0.4f);
    private bool isAllowed = true;

    private void Awake()
    {
        RegisterInChatRoom();
        Initialize();
    }

    private void Initialize()
    {
        // A new dictionary drops every stored factory status. The amount returns to 1, and the
        // button listener is replaced rather than stacked.
        factoryStatus = new Dictionary<string, bool>();
        StopNotification();
        SetLevelUpAmount(minLevelUpAmount);
        _levelUpAmountBtn.onClick.RemoveAllListeners();
        _levelUpAmountBtn.onClick.AddListener(() =>
        {
            // Each click multiplies the amount by 10: 1 gives 10, 10 gives 100, and 100 gives
            // 1000, which is over 100 and wraps back to 1.
            levelUpAmount *= levelUpcoef;
            if (levelUpAmount > 100)
                levelUpAmount = minLevelUpAmount;
            SetLevelUpAmount(levelUpAmount);
            iTween.PunchScale(_levelUpAmountBtn.gameObject, _punchScale, 0.2f);
            SoundManager.instance.PlaySoundEffect(SoundEffectType.ShobeCount);
        });
    }

    private void SetLevelUpAmount(int amount)
    {
        levelUpAmount = amount;
        _amountText.SetText(false ,string.Format("{0}", amount));
        ChatRoom.Chat(new ChatEventArgs(ChatType.LevelUpAmountChanged) { intValue = levelUpAmount });
    }

    private void LevelUpChanged(string factoryName, bool lvlUpStatus)
    {
        // A factory's first message creates its entry. Later messages overwrite it.
        if(!factoryStatus.ContainsKey(factoryName))
        factoryStatus.Add(factoryName, false);

        factoryStatus[factoryName] = lvlUpStatus;
        CheckForNotification();
    }

    private void CheckForNotification()
    {
        // One true status among all factories is enough to start flashing. Flashing stops only
        // when every status is false.
        if (factoryStatus.ContainsValue(true))
            StartNotification();
        else
            StopNotification();
    }

    public void AllowNotification()
    {
        // Re-checking means factories that became affordable while notifications were prevented
        // start flashing at once.
        isAllowed = true;
        CheckForNotification();
    }

    public void PreventNotification()
    {
        isAllowed = false;
        StopNotification();
    }

    internal void LevelUpSwitched(bool isLevelUpMode)
    {
        _levelUpAmountBtn.gameObject.SetActive(isLevelUpMode);
        // The current amount is broadcast again whenever the mode switches.
        SetLevelUpAmount(levelUpAmount);
    }

    private void StartNotification()
    {
        // The isNotificating guard keeps a second flashing coroutine from starting. isAllowed
        // blocks flashing entirely while notifications are prevented.
        if (!isNotificating && isAllowed)
        {
            isNotificating = true;
            // The coroutine is started by its string name so that StopCoroutine with the same name
            // can stop it.
            StartCoroutine("FactoryNotification");
        }
    }

    private void StopNotification()
    {
        if (isNotificating)
        {
            isNotificating = false;
            StopCoroutine("FactoryNotification");
            // The coroutine may stop mid-flash, so the image is reset to white.
            _levelUpImage.color = Color.white;
        }
    }

    private IEnumerator FactoryNotification()
    {
        // Each cycle flashes twice, 0.1 s colored and 0.2 s white, then 0.1 s colored and 3 s
        // white, for 3.4 s in all.
        while (true)
        {
            _levelUpImage.color = color;
            yield return new WaitForSeconds(0.1f);
            _levelUpImage.color = Color.white;
            yield return new WaitForSeconds(0.2f);
            _levelUpImage.color = color;
            yield return new WaitForSeconds(0.1f);
            _levelUpImage.color = Color.white;

            yield return new WaitForSeconds(3.0f);
        }
    }

    public string GetName()
    {
        return "Level Up Section";
    }

    public void ReceivedChat(ChatEventArgs receivedArgs)
    {
        if (receivedArgs.chatType == ChatType.FactoryAfordLevelUp)
        {
            // stringValue[0] carries the factory name and boolValue whether it can afford a level
            // up.
            LevelUpChanged(receivedArgs.stringValue[0], receivedArgs.boolValue);
        }
        else if (receivedArgs.chatType == ChatType.ResetCity)
        {
            Initialize();
        }
    }

    public void RegisterInChatRoom()
    {
        ChatRoom.Register(this, ChatType.ResetCity);
        ChatRoom.Register(this, ChatType.FactoryAfordLevelUp);
    }
}

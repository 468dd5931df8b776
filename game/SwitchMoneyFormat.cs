/*
 * Clicking the button changes the global money format, then broadcasts SwitchMoneyClicked to chat
 * listeners.
 */
using UnityEngine;
using UnityEngine.UI;

public class SwitchMoneyFormat : MonoBehaviour {

    [SerializeField]
    private Button switchBtn = null;

    private void Start() {
        switchBtn.onClick.AddListener(() => {
            MoneyView.ChangeMoneyFormat();
            ChatRoom.Chat(new ChatEventArgs(ChatType.SwitchMoneyClicked));
        });
    }
}

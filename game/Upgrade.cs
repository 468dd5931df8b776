/*
 * Describes a purchasable upgrade whose only serialized field is boughtYet; price, title and
 * target come from Init after loading. Init and BuyUpgrade both pass Effect to the inherited
 * TakeEffect. Effect broadcasts an all-factories or single-factory upgrade chat carrying this
 * upgrade and its target name, but only once the upgrade is bought.
 */
using System;
using Newtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
public class Upgrade : BaseUpgrade {
    [JsonProperty]
    public bool boughtYet = false;

    double price;
    string title;

    public Upgrade()
    {

    }

    public void Init(double price, string title, string targetName, TargetType targetType, int multiplier, string propertyName)
    {
        this.price = price;
        this.title = title;
        this.targetType = targetType;
        this.targetName = targetName;
        this.multiplier = multiplier;
        // propertyName must match a TargetEffect member name exactly, case included, or Enum.Parse
        // throws.
        this.targetEffect = (TargetEffect)Enum.Parse(typeof(TargetEffect), propertyName);
        TakeEffect(Effect);
    }

    public double GetPrice() {
        return price;
    }

    public string GetTitle() {
        return title;
    }

    public void BuyUpgrade() {
        boughtYet = true;
        if (price > 0) {
            // Spending is sent as negative revenue: a price of 250 sends -250, and a free upgrade
            // sends nothing.
            ChatRoom.Chat(new ChatEventArgs() { chatType = ChatType.RevenueGenerated, doubleValue = -price });
        }
        TakeEffect(Effect);
    }

    void Effect() {
        // Unbought upgrades broadcast nothing, so calling this from Init only replays upgrades
        // that were already bought.
        if (!boughtYet) {
            return;
        }
        ChatEventArgs chatArgs = new ChatEventArgs();
        // Only the ALL and FACTORY target types set a chat type here.
        switch (targetType) {
            case TargetType.ALL:
                chatArgs.chatType = ChatType.AllFactoriesUpgraded;
                break;
            case TargetType.FACTORY:
                chatArgs.chatType = ChatType.SingleFactoryUpgraded;
                break;
        }
        chatArgs.upgradeValue = this;
        // The target name is sent as a single-element array.
        chatArgs.stringValue = new string[1] { targetName };
        ChatRoom.Chat(chatArgs);
    }
}

/*
 * Holds an upgrade that becomes active once a factory level reaches triggerLevel. Its Effect then
 * broadcasts it as a gocha chat, which each factory whose name and target type match applies as a
 * multiplier.
 */
using System.Net.Mime;
using System;
using UnityEngine;


public class Gocha : BaseUpgrade
{
    bool trigged = false;

    private bool mustShow = false;
    private int triggerLevel;

    public Gocha()
    {
    }

    public void Init(int triggerLevel, string targetName, TargetType targetType, int multiplier, string propertyName)
    {
        this.targetType = targetType;
        this.targetName = targetName;
        this.multiplier = multiplier;
        this.triggerLevel = triggerLevel;
        // Enum.Parse is case-sensitive and throws if propertyName is not a TargetEffect name.
        targetEffect = (TargetEffect)Enum.Parse(typeof(TargetEffect), propertyName);
        // Effect sends nothing until CheckTrigger has set trigged.
        TakeEffect(Effect);
    }

    public bool MustShow()
    {
        return mustShow;
    }

    public bool IsTriggered()
    {
        return trigged;
    }

    public int GetTriggerLevel()
    {
        return triggerLevel;
    }

    public void CheckTrigger(int factoryLevel, bool mustShow)
    {
        // Uses at least rather than equal to, so a factory already past the trigger level also
        // fires it.
        if (factoryLevel >= triggerLevel)
        {
            trigged = true;
            this.mustShow = mustShow;
            TakeEffect(Effect);
        }
    }

    void Effect()
    {
        if (!IsTriggered())
        {
            return;
        }
        ChatRoom.Chat(new ChatEventArgs()
        {
            chatType = ChatType.gocha,
            gochaValue = this
        });
    }

}

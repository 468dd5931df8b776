/*
 * Broadcasts two periodic ChatRoom events from Update. OneSecTick fires every OneSecTickInterval
 * seconds and GlobalTick every GlobalTickInterval seconds, and each carries the level time since
 * the previous tick of its kind. Static helpers return Unix time in seconds.
 */
using UnityEngine;
using System;

public class TimeManager : MonoBehaviour
{
    /// <summary>
    /// These are public and writable. A change takes effect at the next reset of the matching
    /// countdown.
    /// </summary>
    static public float GlobalTickInterval = 0.1f;
    static public float OneSecTickInterval = 1;

    private double nextTickTime;
    private double nextGlobalTickTime;

    private float lastGlobalTickTime;
    private float lastOneSecTickTime;

    void Start()
    {
        // Both countdowns start at a full interval, so the first ticks come one interval after
        // Start and not on the first frame.
        nextTickTime = OneSecTickInterval;
        nextGlobalTickTime = GlobalTickInterval;
        lastGlobalTickTime = Time.timeSinceLevelLoad;
        lastOneSecTickTime = Time.timeSinceLevelLoad;
    }

    public void CallFunctionLater(double seconds , Action callback)
    {

    }

    private void DelayedFunction()
    {

    }

    void Update()
    {
        nextTickTime -= Time.deltaTime;
        // The countdown is reset rather than carried over, so overshoot is lost and ticks run
        // slightly late. floatValue carries the true gap. At 30 fps, GlobalTick fires every fourth
        // frame, with a floatValue of about 0.133.
        if (nextTickTime <= 0)
        {
            // OneSecTick
            ChatEventArgs argsOneSec = new ChatEventArgs();
            argsOneSec.chatType = ChatType.OneSecTick;
            argsOneSec.floatValue = Time.timeSinceLevelLoad - lastOneSecTickTime;
            lastOneSecTickTime = Time.timeSinceLevelLoad;
            nextTickTime = OneSecTickInterval;
            ChatRoom.Chat(argsOneSec);
        }

        nextGlobalTickTime -= Time.deltaTime;
        if (nextGlobalTickTime <= 0)
        {
            // GlobalTick

            ChatEventArgs args = new ChatEventArgs();
            args.chatType = ChatType.GlobalTick;
            args.floatValue = Time.timeSinceLevelLoad - lastGlobalTickTime;
            lastGlobalTickTime = Time.timeSinceLevelLoad;
            nextGlobalTickTime = GlobalTickInterval;
            ChatRoom.Chat(args);
        }


    }

    public static double UnixTimeNow()
    {
        // This gives the seconds elapsed since the Unix epoch, measured in UTC.
        var timeSpan = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0));
        return timeSpan.TotalSeconds;
    }

    public static double CalculatApsentTimeFrom(double previousTime)
    {
        // The previousTime passed in should come from UnixTimeNow. The result is negative if it
        // lies in the future.
        return UnixTimeNow() - previousTime;
    }
}

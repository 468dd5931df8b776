// Stand-in for the rewarded-video ad networks the game picks from (its "videoAdList" config names
// them): a video ad service is not rebuilt. A video is ready unless a test sets
// AdNetwork.VideoAvailable = false; a shown video always plays to its end and earns the reward.
// Every call is recorded through UnityEngine.Engine.Log.
using UnityEngine;

namespace Ads
{
    public static class AdNetwork
    {
        /// <summary>Whether a rewarded video is ready to show (a test may switch it off).</summary>
        public static bool VideoAvailable = true;

        /// <summary>Game seconds a shown video takes to play.</summary>
        public static float VideoSeconds = 2f;

        public static bool HasVideo(string network)
        {
            Engine.Log("Ads: " + network + " video request: " + (VideoAvailable ? "available" : "no video"));
            return VideoAvailable;
        }

        public static void ShowVideo(string network)
        {
            Engine.Log("Ads: " + network + " playing rewarded video");
        }

        /// <summary>Ends the shown video; answers whether the reward was earned.</summary>
        public static bool FinishVideo(string network)
        {
            Engine.Log("Ads: " + network + " rewarded video completed");
            return true;
        }
    }
}

/*
 * Fills the league banners from a league-to-reward map on the first open only.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LeagueSequenceView : BaseWindow
{
    [SerializeField] private LeagueBannerView[] _banners;
    private bool isInitialized;

    public void Open(Dictionary<string,int> leaguesReward)
    {
        base.Open();

        // Later opens skip both the banner fill and SendOpenEvent, even if different data is
        // passed.
        if (isInitialized)
            return;

        var counts = new int[leaguesReward.Count];
        var types = new string[leaguesReward.Count];

        // Keys and values are copied in the same enumeration order, so types[i] and counts[i] stay
        // paired. The map needs at least _banners.Length entries.
        leaguesReward.Keys.CopyTo(types,0);
        leaguesReward.Values.CopyTo(counts, 0);

        for (int i = 0; i < _banners.Length; i++)
        {
            _banners[i].SetInfo(types[i], counts[i]);
        }

        isInitialized = true;
        SendOpenEvent();
    }
}

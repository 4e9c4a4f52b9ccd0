/*
 * Keeps one persistent object that writes integer Steam user stats and stores them after each
 * change. Both writers do nothing unless Steam is initialized and running.
 */
using Steamworks;
using UnityEngine;

public class SteamManagerFixed : MonoBehaviour
{
    public static SteamManagerFixed instance;
    private void Awake()
    {
        if(instance == null)
        {
            instance = this;

            DontDestroyOnLoad(gameObject);

            return;
        }

        Destroy(gameObject);
    }

    void Update()
    {
    }

    public void AddIntStat(string _statName, int _delta)
    {
        if (!SteamManager.Initialized) return;
        if (!SteamAPI.IsSteamRunning()) return;

        // A stat that cannot be read counts as 0, so a delta of 3 stores 3.
        if (!SteamUserStats.GetStat(_statName, out int _value))
        {
            _value = 0;
        }

        _value += _delta;

        SteamUserStats.SetStat(_statName, _value);

        SteamUserStats.StoreStats();
    }

    public void ReachInitStat(string _statName, int _delta)
    {
        if (!SteamManager.Initialized) return;
        if (!SteamAPI.IsSteamRunning()) return;

        if (!SteamUserStats.GetStat(_statName, out int _value))
        {
            _value = 0;
        }

        // The value just read is replaced, so the stat is simply set to _delta.
        _value = _delta;

        SteamUserStats.SetStat(_statName, _value);

        SteamUserStats.StoreStats();
    }
}

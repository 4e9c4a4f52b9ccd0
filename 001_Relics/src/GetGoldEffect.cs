/*
 * Pays out an ore reward either all at once or as a stream of flying coins. Start splits goldCount
 * into tens and ones: 37 becomes 3 coins worth 10, then 7 coins worth 1, with one coin every 0.1
 * s. goldCount shrinks as each coin leaves, so it always holds the amount not yet handed off.
 * Before and between spawns, CollectWithoutFlight can credit the whole remainder for mined gold
 * when the options hide that flight. FlushPendingRewards forces every live effect, and every coin
 * still carrying a reward, to pay out at once.
 */
using UnityEngine;
using System.Collections;
using TMPro;
using DG.Tweening;

public class GetGoldEffect : MonoBehaviour
{
    /// <summary>
    /// Amount not yet paid or handed to a coin. It is zeroed before crediting so a later flush or
    /// spawn cannot pay it twice.
    /// </summary>
    public int goldCount;
    public bool fromMining;
    public bool suppressGoldRewards;
    public OreDataSO.OreType thisOreType;
    public OreDataSO thisOreDataSO;
    public bool remind;

    IEnumerator Start()
    {
        // Loaded before anything else because the instant payout and the coin spawns both read the
        // ore asset.
        GetOreDataSO();
        if (CollectWithoutFlight()) yield break;
        int _tens = goldCount / 10;
        int _ones = goldCount - _tens * 10;
        for (int i = 0; i < _tens; i++)
        {
            yield return new WaitForSeconds(0.1f);
            // Checked again after each wait because the option can change while coins are still
            // being spawned.
            if (CollectWithoutFlight()) yield break;
            // The index cycles 0..9 and restarts for the ones loop.
            SpawnCoinFlyEffect(10, i % 10);
        }
        for (int i = 0; i < _ones; i++)
        {
            yield return new WaitForSeconds(0.1f);
            if (CollectWithoutFlight()) yield break;
            SpawnCoinFlyEffect(1, i % 10);
        }
        Destroy(gameObject);
    }

    /// <summary>
    /// Start runs later, not during Instantiate, so the caller can still set fromMining,
    /// thisOreType or remind on the returned object.
    /// </summary>
    public static GetGoldEffect NewGetGoldEffect(Vector3 pos, int count)
    {
        GetGoldEffect _g = Instantiate(Resources.Load<GetGoldEffect>("Prefab/getGoldEffect"));
        _g.goldCount = count;
        _g.transform.position = pos;
        return _g;
    }

    public static void FlushPendingRewards()
    {
        // Rescans until a round finds nothing pending, with a cap of 32 rounds, so anything that
        // appears while paying out is also caught.
        for (int round = 0; round < 32; round++)
        {
            bool pending = false;
            foreach (var _geTmp in FindObjectsOfType<GetGoldEffect>())
            {
                if (_geTmp.goldCount <= 0)
                    continue;
                pending = true;
                // Stops the Start coroutine so it spawns no coins for an amount that is about to
                // be credited here.
                _geTmp.StopAllCoroutines();
                int _count = _geTmp.goldCount;
                _geTmp.goldCount = 0;
                if (!_geTmp.thisOreDataSO)
                    _geTmp.GetOreDataSO();
                if (_geTmp.thisOreDataSO)
                    MoneyManager.instance.AddOreTemp(_geTmp.thisOreDataSO.thisOreType, _count, _geTmp.fromMining, _geTmp.suppressGoldRewards, true);
                Destroy(_geTmp.gameObject);
            }
            foreach (var _flyTmp in FindObjectsOfType<CoinFlyEffect>())
            {
                if (!_flyTmp.HasPendingReward)
                    continue;
                pending = true;
                _flyTmp.Collect();
            }
            if (!pending)
                break;
        }
    }

    bool CollectWithoutFlight()
    {
        if (!fromMining || thisOreType != OreDataSO.OreType.Gold ||
            !GameFileManager.instance ||
            GameFileManager.instance.currentOptionsFile == null ||
            !GameFileManager.instance.currentOptionsFile.hideMiningGoldFlight)
            return false;
        // Zeroed before crediting so a flush running in the same frame finds nothing left to pay.
        int count = goldCount;
        goldCount = 0;
        if (count > 0)
        {
            int before = MoneyManager.instance.goldCount;
            MoneyManager.instance.AddOreTemp(thisOreType, count, fromMining, suppressGoldRewards, true);
            // The text shows the real change in goldCount after AddOreTemp, which may differ from
            // the raw count.
            int gained = MoneyManager.instance.goldCount - before;
            TextEffect _text = VisualPreferences.HideOre
                ? null
                : TextEffect.SpawnText("+" + gained.ToString(), transform.position);
            if (_text)
                _text.SetColor(thisOreDataSO.oreColor);
        }
        Destroy(gameObject);
        return true;
    }

    void SpawnCoinFlyEffect(int value, int index)
    {
        // Subtracted first so goldCount matches the amount still unspawned, even when no coin
        // appears.
        goldCount -= value;
        if (VisualPreferences.HideOre)
        {
            MoneyManager.instance.AddOreTemp(thisOreType, value, fromMining, suppressGoldRewards, true);
            return;
        }
        var _spawned = EffectCanvas.instance.SpawnCoinFlyEffect(Camera.main.WorldToScreenPoint(transform.position));
        if (_spawned)
        {
            _spawned.count = value;
            _spawned.index = index;
            _spawned.fromMining = fromMining;
            _spawned.suppressGoldRewards = suppressGoldRewards;
            _spawned.count = value;
            _spawned.SetOreDataSO(thisOreDataSO);
        }
        else
        {
            MoneyManager.instance.AddOreTemp(thisOreDataSO.thisOreType, value, fromMining, suppressGoldRewards, true);
        }
        if (remind && _spawned)
            _spawned.SetRemind();
    }

    public void GetOreDataSO()
    {
        // If several assets share the ore type, the last one found wins. If none match,
        // thisOreDataSO keeps its previous value.
        var _oresType = Resources.LoadAll<OreDataSO>("OreDataSOs");
        foreach (var _oreType in _oresType)
        {
            if (_oreType.thisOreType == thisOreType)
                thisOreDataSO = _oreType;
        }
    }

}

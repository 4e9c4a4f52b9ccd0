/*
 * Debug button handlers that each forward to a singleton. They open the add-weapon or add-relic
 * panel, restart, advance and redisplay the wave index, grant 1000 gold, or force a win or a loss.
 */
using UnityEngine;

public class DebugPanel : MonoBehaviour
{
    public void AddWeaponButtonClick()
    {
        GameCanvas.instance.DebugAddWeapon();
    }

    public void AddRelicButtonClick()
    {
        GameCanvas.instance.DebugAddRelic();
    }

    public void RestartButtonClick()
    {
        GameManager.instance.RestartGame();
    }

    public void LevelIndexAddOne()
    {
        GameManager.instance.waveIndex += 1;
        GameManager.instance.ShowWaveIndexText();
    }

    public void AddGold()
    {
        MoneyManager.instance.AddGold(1000);
    }

    public void WinButtonClick()
    {
        GameManager.instance.GamwWin();
    }

    public void LostButtonClick()
    {
        TheBase.instance.Dead();
    }
}

/*
 * Shows an alteration's remaining time as a whole number and refreshes it only when the time drops
 * below the last value shown.
 */
using UnityEngine;

public class AlterationCounter : MonoBehaviour {

    public BattleEffectPoints numbers;
    private Alteration alteration;

    /// <summary>
    /// The start value of 9999 makes any lower remaining time trigger the first display.
    /// </summary>
    private int previous = 9999;

    public void Init(Alteration _alt)
    {
        alteration = _alt;
    }
    void Update()
    {
        if(alteration != null)
        {
            if (alteration.timeRemaining < previous)
            {
                previous = (int)alteration.timeRemaining;
                numbers.Value = previous;
                numbers.SetupValue();
            }
        }
    }
}

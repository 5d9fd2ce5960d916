/*
 * Exposes an editor-filled list of timers and registers them all with TimersManager under this
 * component on Start.
 */
using System.Collections.Generic;
using Timers;

public class GUI_TimersList : UnityEngine.MonoBehaviour
{
    public List<Timer> Timers = new List<Timer>();

    protected virtual void Start()
    {
        TimersManager.AddTimers(this, Timers);
    }
}

// Stand-in for the Timers plug-in (Timer, TimersManager), written from the game's calls. Timers
// advance with the engine's frames by Time.deltaTime; a timer is dropped once its owner is destroyed.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Timers
{
    /// <summary>
    /// What the Inspector would set: an interval in seconds, a loop count or INFINITE, and the
    /// action it calls.
    /// </summary>
    [Serializable]
    public class Timer
    {
        public const uint INFINITE = uint.MaxValue;
        internal float interval;
        internal uint loops;
        internal UnityAction action;
        internal UnityEngine.Object owner;
        internal float elapsed;

        public Timer(float interval, uint loops, UnityAction action)
        {
            this.interval = interval;
            this.loops = loops;
            this.action = action;
        }
    }

    public class TimersManager : MonoBehaviour
    {
        static TimersManager instance;
        List<Timer> timers = new List<Timer>();

        public static void SetTimer(UnityEngine.Object owner, float delay, UnityAction action)
        {
            Add(owner, new Timer(delay, 1, action));
        }

        public static void SetLoopableTimer(UnityEngine.Object owner, float interval, UnityAction action)
        {
            Add(owner, new Timer(interval, Timer.INFINITE, action));
        }

        public static void AddTimers(UnityEngine.Object owner, List<Timer> timers)
        {
            timers.ForEach(timer => Add(owner, timer));
        }

        static void Add(UnityEngine.Object owner, Timer timer)
        {
            if (!instance)
                instance = new GameObject("TimersManager").AddComponent<TimersManager>();
            timer.owner = owner;
            instance.timers.Add(timer);
        }

        /// <summary>
        /// A timer is due once its interval has passed, within the rounding of the summed frame
        /// times.
        /// </summary>
        void Update()
        {
            foreach (var timer in timers.ToArray())
            {
                timer.elapsed += Time.deltaTime;
                while (timer.owner && timer.loops > 0 && timer.elapsed >= timer.interval - 1e-4f)
                {
                    timer.elapsed -= timer.interval;
                    if (timer.loops != Timer.INFINITE)
                        timer.loops--;
                    timer.action();
                }
            }
            timers.RemoveAll(timer => !timer.owner || timer.loops == 0);
        }
    }
}

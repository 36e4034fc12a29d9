// Stand-in for Unity's UIElements scheduler (Unity is not available here): scheduled actions run after their delay in game time, at the end of a player-loop frame.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public interface IVisualElementScheduler
    {
        IVisualElementScheduledItem Execute(Action timerUpdateEvent);
    }

    public interface IVisualElementScheduledItem
    {
        IVisualElementScheduledItem StartingIn(long delayMs);
    }

    class VisualElementScheduler : IVisualElementScheduler, IVisualElementScheduledItem
    {
        static readonly List<VisualElementScheduler> pending = new List<VisualElementScheduler>();
        Action action;
        float dueTime;

        static VisualElementScheduler()
        {
            StandInPlayer.lateFrame += runDue;
        }

        public IVisualElementScheduledItem Execute(Action timerUpdateEvent)
        {
            action = timerUpdateEvent;
            dueTime = Time.time;
            pending.Add(this);
            return this;
        }

        public IVisualElementScheduledItem StartingIn(long delayMs)
        {
            // Due times follow Time.time, so a timeScale of zero holds actions back, while Unity's
            // scheduler counts real milliseconds.
            dueTime = Time.time + delayMs / 1000f;
            return this;
        }

        static void runDue()
        {
            foreach (VisualElementScheduler item in pending.ToArray())
            {
                if (Time.time >= item.dueTime)
                {
                    pending.Remove(item);
                    item.action();
                }
            }
        }
    }
}

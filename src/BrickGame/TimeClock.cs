/*
 * Tracks elapsed play time as hours, minutes and seconds, advanced by one OneSecond call per tick.
 * It also runs a separate countdown that stops at zero and stays there until the caller resets it.
 */
namespace BrickGame
{
    public class TimeClock
    {
        public int s, m, h,countdown;

        public TimeClock(int countdown)
        {
            this.s = 0;
            this.m = 0;
            this.h = 0;
            this.countdown = countdown;
        }

        public int TotalTime()
        {
            // For example, 1:02:05 gives 3600 + 120 + 5 = 3725 seconds.
            return h * 3600 + m * 60 + s;
        }

        public string TimeInfo()
        {
            return $"{h}:{m}:{s}";
        }

        public void OneSecond()
        {
            s++;
            if (countdown>0)
            {
                countdown--;
            }
            if (s >= 60)
            {
                s = 0;
                m++;
                if (m >= 60)
                {
                    m = 0;
                    h++;
                    // Hours wrap back to 0 on reaching int.MaxValue rather than overflowing.
                    if (h== int.MaxValue)
                    {
                        h = 0;
                    }
                }
            }
        }
    }

}

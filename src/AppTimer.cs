/*
 * Accumulates time per TimerSection value with at most one section timed at a time. Start stops
 * whatever is running, folding its elapsed value into that section's total, then starts a new
 * UnityTimer for the requested section. GetAnalyticsData reports every total keyed by the
 * section's name, and the shared instance is created lazily on first access through Instance.
 */
using System.Collections.Generic;

internal class AppTimerData
{
    public float total;
    public UnityTimer timer;

    public AppTimerData()
    {
        timer = null;
        total = 0f;
    }
}

public class AppTimer
{
    private static AppTimer instance;
    private Dictionary<TimerSection, AppTimerData> timers;

    public AppTimer()
    {
        timers = new Dictionary<TimerSection, AppTimerData>();

        // Every enum value gets an entry here, so later indexing by any TimerSection never misses
        // a key.
        foreach (TimerSection sec in System.Enum.GetValues(typeof(TimerSection)))
        {
            timers[sec] = new AppTimerData();
        }
    }

    public static AppTimer Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new AppTimer();
            }
            return instance;
        }
    }

    public Dictionary<string, object> GetAnalyticsData()
    {
        Dictionary<string, object> ret = new Dictionary<string, object>();

        foreach (TimerSection sec in timers.Keys)
        {
            var timerData = timers[sec];
            // A running section adds the value its timer's Reset returns, so the report includes
            // time still being counted.
            timerData.total += timerData.timer == null ? 0 : timerData.timer.Reset();
            ret[sec.ToString()] = timerData.total;
        }
        return ret;
    }

    public void ResetAll()
    {
        foreach (var timerData in timers.Values)
        {
            // Totals are zeroed, but a running timer stays attached to its section.
            timerData.total = 0f;
            if (timerData.timer != null)
            {
                timerData.timer.Reset();
            }
        }
    }

    public void StopAll()
    {
        foreach (var timerData in timers.Values)
        {
            if (timerData.timer != null)
            {
                timerData.total += timerData.timer.Total;
                // Dropping the reference marks the section as stopped, so a repeated StopAll adds
                // nothing twice.
                timerData.timer = null;
            }
        }
    }

    public void Start(TimerSection sec)
    {
        // Stopping first keeps only one section running; restarting the same section folds its
        // time so far into its total before the new timer starts.
        StopAll();
        timers[sec].timer = UnityTimer.Start();
    }
}

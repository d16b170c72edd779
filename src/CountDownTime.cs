using UnityEngine;

/// <summary>
/// A repeating worker clock on real time, so it keeps running while the game is paused. DoWork
/// is true once per interval, the first time after firstDelay seconds.
/// </summary>
public class CountDownTime
{
    private float m_fInterval;
    private float m_fNextWorkTime;

    public CountDownTime(float firstDelay, float interval)
    {
        m_fInterval = interval;
        m_fNextWorkTime = Time.realtimeSinceStartup + firstDelay;
    }

    public bool DoWork()
    {
        float now = Time.realtimeSinceStartup;
        if (now < m_fNextWorkTime)
        {
            return false;
        }
        m_fNextWorkTime = now + m_fInterval;
        return true;
    }

    /// <summary>
    /// Moves the next work to secondsUntilNext seconds from now; the interval after it is kept.
    /// </summary>
    public void ExectWork(float secondsUntilNext)
    {
        m_fNextWorkTime = Time.realtimeSinceStartup + secondsUntilNext;
    }
}

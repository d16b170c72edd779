/*
 * Shows an averaged frame rate and three profiler memory figures in the attached GUIText,
 * refreshing every updateInterval seconds of real time. Update measures each frame's real-time
 * gap, adds up the per-frame rates and, when the interval runs out, writes and colours the text
 * and resets its counters.
 */
using System;
using UnityEngine;

public class HUDFPS : MonoBehaviour
{
    public float updateInterval = 0.5f;
    private float accum;
    private int frames;
    private float timeleft;
    /// <summary>
    /// Runs from Start and from every Update, so the release flag turns the display off even if it
    /// is set later.
    /// </summary>
    void CheckCanShow()
    {
        if (DebugMenu.isRelease)
        {
            if (this.guiText != null)
            {
                this.guiText.enabled = false;
            }
            this.enabled = false;
            return;
        }
    }
    void Start()
    {
        CheckCanShow();
        if (!base.guiText)
        {
            Debug.Log("UtilityFramesPerSecond needs a GUIText component!");
            base.enabled = false;
        }
        else
        {
            this.timeleft = this.updateInterval;
            currTime = Time.realtimeSinceStartup;
        }
    }
    /// <summary>
    /// Static, so every HUDFPS instance shares one last-frame timestamp.
    /// </summary>
    static float currTime = 0;
    void Update()
    {
        CheckCanShow();
        float deltaTime = Time.realtimeSinceStartup - currTime;
        this.timeleft -= deltaTime;
        // The shown value is the mean of per-frame rates: gaps of 0.02 and 0.04 give (50 + 25) / 2
        // = 37.5.
        this.accum += 1.0f / deltaTime;
        currTime = Time.realtimeSinceStartup;
        this.frames++;
        if ((double)this.timeleft <= 0.0)
        {
            float fps = this.accum / this.frames;
            // Byte counts divided by one million are shown as megabytes.
            string format = System.String.Format("{0:F2} FPS ({1:F2}) ({2:F2}) ({3:F2})", fps,
                (float)Profiler.usedHeapSize / 1000000.0f, (float)Profiler.GetMonoHeapSize() / 1000000.0f, (float)Profiler.GetMonoUsedSize() / 1000000.0f);
            base.guiText.text = format;
            if (fps < 10.0f)
            {
                base.guiText.material.color = Color.red;
            }
            else
            {
                if (fps < 30.0f)
                {
                    base.guiText.material.color = Color.yellow;
                }
                else
                {
                    base.guiText.material.color = Color.white;
                }
            }
            this.timeleft = this.updateInterval;
            this.accum = 0.0f;
            this.frames = 0;
        }
    }
}

/*
 * Static timing helpers for measuring frame rate and how long an action takes.
 */
using System;
using System.Diagnostics;
using UnityEngine;

public class Tests{

    static float deltaTime = 0;
    static float msec;
    static float fps;

    public static string CalculateFPS()
    {
        // Exponential moving average of the unscaled frame time with weight 0.1, so it needs one
        // call per frame: from 0.020 s, a 0.030 s frame gives 0.021, shown as "21.0 ms (48 fps)".
        deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.1f;
        msec = deltaTime * 1000.0f;
        fps = 1.0f / deltaTime;
        return string.Format("{0:0.0} ms ({1:0.} fps)", msec, fps);
    }

    public static string GetCompleteTime(Action action)
    {
        Stopwatch timer = new Stopwatch();
        timer.Start();
        action();
        timer.Stop();

        TimeSpan timespan = timer.Elapsed;
        // Milliseconds follow a colon as three digits, e.g. 00:00:01:250, and Hours drops whole
        // days.
        return String.Format("{0:00}:{1:00}:{2:00}:{3:000}",
            timespan.Hours, timespan.Minutes, timespan.Seconds, timespan.Milliseconds);
    }

    public static string GetCompleteTime<T>(Action<T> action, T data)
    {
        Stopwatch timer = new Stopwatch();
        timer.Start();
        action(data);
        timer.Stop();

        TimeSpan timespan = timer.Elapsed;
        // These overloads show hundredths after a dot instead, e.g. 00:00:01.25 for 1250 ms.
        return String.Format("{0:00}:{1:00}:{2:00}.{3:00}",
            timespan.Hours, timespan.Minutes, timespan.Seconds, timespan.Milliseconds/10);
    }

    public static string GetCompleteTime<T, W>(Action<T, W> action, T data1, W data2)
    {
        Stopwatch timer = new Stopwatch();
        timer.Start();
        action(data1, data2);
        timer.Stop();

        TimeSpan timespan = timer.Elapsed;
        return String.Format("{0:00}:{1:00}:{2:00}.{3:00}",
            timespan.Hours, timespan.Minutes, timespan.Seconds, timespan.Milliseconds / 10);
    }
}

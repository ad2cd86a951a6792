/*
 * Estimates how far the local UTC clock is from a server clock. CheckTime posts JSON to url, times
 * the round trip, reads a "time" field from the reply and stores the offset in _time_delta.
 * timeNow then returns local UTC shifted by that offset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class TimeChecker : MonoBehaviour {

    private static DateTime _requestTime, _answerTime;
    private static float _time_delta;

    public static DateTime timeNow
    {
        get
        {
            return DateTime.UtcNow.AddSeconds(_time_delta);
        }
    }

    public static IEnumerator CheckTime(string url, string json)
    {
        JSONNode node = string.Empty;
        byte[] formData = System.Text.Encoding.UTF8.GetBytes(json);
        Dictionary<string,string> postHeader = new Dictionary<string, string>();
        postHeader.Add("Content-Type", "application/json");
        postHeader.Add("Accept", "application/json");
        WWW www = new WWW(url, formData, postHeader);
        Debug.Log(url);
        _requestTime = DateTime.UtcNow;
        yield return www;
        while (!www.isDone)
        {
            yield return null;
        }
        _answerTime = DateTime.UtcNow;
        Debug.Log(www.text);
        // Round-trip time in seconds minus one second: a reply taking 1.4 s gives 0.4.
        float ping_delta = (float)(_answerTime - _requestTime).TotalSeconds - 1f;
        node = JSON.Parse(www.text);
        DateTime server_time;
        // A reply without a parseable time leaves the previous offset in place.
        if (node == null || node["time"] == null || !DateTime.TryParse(node["time"].Value, out server_time))
        {
            yield break;
        }
        var actual_time = server_time.AddSeconds(ping_delta);
        // Rounded up to whole seconds: server 12:00:00 plus 0.4 s against a local answer time of
        // 11:59:57.0 gives 3.4, stored as 4.
        _time_delta = Mathf.Ceil((float)(actual_time - _answerTime).TotalSeconds);

        Debug.Log("Application time: " + DateTime.UtcNow);
        Debug.Log("Time delta: " + _time_delta);
        Debug.Log("Actual time: " + timeNow);
        yield return null;
    }
}

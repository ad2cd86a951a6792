/*
 * Shows the station's single asteroid and its digging countdown. SpawnAsteroid replaces any
 * current asteroid, scales it by size and wires a click to send the digger. If an end time is
 * given, it starts Dig, which shows the seconds left, keeps the asteroid busy and then asks the
 * server about it. Send posts the token and then respawns the asteroid from the reply or removes
 * it, so every server answer runs through SpawnAsteroid again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Battlefield.Scripts.Fx;
using JsonParcer;
using UnityEngine;
using UnityEngine.UI;

public class AsteroidsManager : MonoBehaviour
{
    public static AsteroidsManager instance;

    public GameObject asteroidPrefab;
    public Transform asteroidParent;
    public Text timer;
    public Digger digger;

    private GameObject _asteroid;

    private void Awake()
    {
        instance = this;
    }

    // time: when the digging of the asteroid ends ("null" while nobody digs); a click on the asteroid sends the digger
    public void SpawnAsteroid(int size, string startTime, string time)
    {
        if (_asteroid != null)
            Destroy(_asteroid);
        // Ends any running countdown or request, so only one Dig timer runs at a time.
        StopAllCoroutines();
        _asteroid = Instantiate(asteroidPrefab, asteroidParent, false);
        // Uniform scale, for example size 3 gives (3, 3, 3).
        _asteroid.transform.localScale = Vector3.one * size;
        // Each click starts a digger request whose reply respawns the asteroid.
        _asteroid.GetComponent<Button>().onClick.AddListener(() => StartCoroutine(Send(StationManager.POST_SEND_DIGGER)));
        timer.text = string.Empty;
        if (!string.IsNullOrEmpty(time) && time != "null")
            StartCoroutine(Dig(size, DateTime.Parse(time)));
    }

    // the drone digs the asteroid until the end time, then the server tells how the asteroid stands
    private IEnumerator Dig(int size, DateTime end)
    {
        // Busy is set before the countdown and cleared when it ends.
        Asteroid asteroid = _asteroid.GetComponent<Asteroid>();
        asteroid.isBusy = true;
        // The digger is started only if it is idle.
        if (!digger.busy)
            digger.Work(size, asteroid);
        // The condition is checked again each second; once the end time has passed, the loop ends
        // and the check request follows.
        for (float left; (left = StationManager.NowDateToFloat(end)) > 0;)
        {
            timer.text = StationManager.FormatFloatToTime(left);
            yield return new WaitForSeconds(1f);
        }
        timer.text = string.Empty;
        asteroid.isBusy = false;
        yield return StartCoroutine(Send(StationManager.POST_CHECK_ASTEROID));
    }

    private IEnumerator Send(string url)
    {
        var request = new Dictionary<string, string>();
        request.Add("token", Tokenizer.GetMd5Hash());
        yield return StartCoroutine(ResponseRequestClass.SendResponce(url, request.ToJson()));
        // An error reply leaves the current asteroid as it is.
        if (ResponseRequestClass.request.Contains("error"))
            yield break;
        // A non-empty asteroid object rebuilds it with the new size and times; an empty one
        // removes it.
        if (ResponseRequestClass.asteroid.Count > 0)
            SpawnAsteroid(ResponseRequestClass.asteroid["size"].AsInt, ResponseRequestClass.asteroid["start_time"].Value,
                ResponseRequestClass.asteroid["time"].Value);
        else
            Destroy(_asteroid);
    }
}

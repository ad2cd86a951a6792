using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class AsteroidsManager : MonoBehaviour
{
    public static AsteroidsManager instance;

    public GameObject asteroidPrefab;
    public Transform asteroidParent;
    public Text timer;

    private GameObject _asteroid;

    private void Awake()
    {
        instance = this;
    }

    // time: when the digging of the asteroid ends ("null" while nobody digs)
    public void SpawnAsteroid(int size, string startTime, string time)
    {
        if (_asteroid != null)
            Destroy(_asteroid);
        StopAllCoroutines();
        _asteroid = Instantiate(asteroidPrefab, asteroidParent, false);
        _asteroid.transform.localScale = Vector3.one * size;
        timer.text = string.Empty;
        if (!string.IsNullOrEmpty(time) && time != "null")
            StartCoroutine(Timer(DateTime.Parse(time)));
    }

    private IEnumerator Timer(DateTime end)
    {
        float left = StationManager.NowDateToFloat(end);
        while (left > 0)
        {
            timer.text = StationManager.FormatFloatToTime(left);
            yield return new WaitForSeconds(1f);
            left -= 1;
        }
        timer.text = string.Empty;
    }
}

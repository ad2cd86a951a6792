/*
 * Animates a 2D star system UI in which planets orbit a central star and satellites orbit planets.
 * StartSpace must be run as a coroutine: it requests sectors from the server, matches the player's
 * station to a sector and fetches each sector's angle. SetParametrs, GetSector and GetDistance
 * then derive orbit radius, start angle, speed and satellites, and only after that does ready let
 * Update call Move each frame. Planets in download move on their own from Start onward, around
 * their initial distance from the star. GetPosition is the shared angle-to-position step for every
 * orbit.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using JsonParcer;
using System;
using System.Linq;
using SimpleJSON;

public class SystemRotator : MonoBehaviour
{
    /// <summary>
    /// Set in Start; the last instance to start wins.
    /// </summary>
    public static SystemRotator instance;
    /// <summary>
    /// Base address of the orbit service, read from the GAME_ORBIT_URL environment variable when
    /// set, otherwise a built-in default.
    /// </summary>
    public static readonly string solarSystem = System.Environment.GetEnvironmentVariable("GAME_ORBIT_URL") ?? "http://api.orbit.example";
    public static readonly string POST_GET_ANGLES = solarSystem + "/angles/get";

    public RectTransform theStar;
    public Sectors[] sectors;
    public Planets[] planets;
    public Satellite station;
    public float globalSpeed = 0.1f;
    public Planets[] download;
    public sectorsPanel[] panel;

    /// <summary>
    /// Stays false until GetSectors has finished every setup step, which keeps Move from running on
    /// incomplete orbit data.
    /// </summary>
    private bool ready = false;

    [System.Serializable]
    public struct sectorsPanel
    {
        public int id;
        public GameObject stationIcon;
    }

    public IEnumerator StartSpace()
    {
        yield return StartCoroutine(GetSectors());
    }

    private void Start()
    {
        instance = this;
        // Download planets take their distance from where they sit in the scene, and Start runs
        // before the first Update moves them.
        if (download.Length > 0)
            SetDownloadPlanetsDistance();
    }

    private void Update()
    {
        // Download planets move on every frame, independent of the server-driven setup below.
        if (download.Length > 0)
            MoveDownloadPlanets();

        if (ready == false)
            return;

        Move();
    }

    private IEnumerator GetSectors()
    {
        Dictionary<string, string> request = new Dictionary<string, string>()
        {
            { "token", Tokenizer.GetMd5Hash() }
        };
        var json = JsonParcer.JsonParcer.ToJson(request);
        Debug.Log(json);
        yield return StartCoroutine(ResponseRequestClass.SendResponce(StationManager.POST_GET_SECTORS, json));

        // Success is judged by the response text not containing the substring "error"; the sector
        // list itself comes from ResponseRequestClass.sectors, filled by the same request.
        if (!ResponseRequestClass.request.Contains("error"))
        {
            var sectorsJson = ResponseRequestClass.sectors;
            sectors = new Sectors[sectorsJson.Count];
            for (int i = 0; i < sectorsJson.Count; i++)
            {
                var sector = new Sectors();
                sector.id = sectorsJson[i]["id"].AsInt;
                sector.name = sectorsJson[i]["name"];
                sector.speed = sectorsJson[i]["speed"].AsFloat;
                sector.radius = sectorsJson[i]["radius"].AsFloat;
                sectors[i] = sector;
                // The player's sector is the one whose name contains the station's "sector" value;
                // it sets Globals.sectorId and shows that sector's station icon, found in panel by
                // id.
                if (sectors[i].name.Contains(JSON.Parse(ResponseRequestClass.station)["sector"]))
                {
                    Globals.sectorId = sectors[i].id;
                    panel[Array.FindIndex(panel, p => p.id == sectors[i].id)].stationIcon.SetActive(true);
                }
            }

            yield return StartCoroutine(GetAngles());
        }
        // These steps run whether or not the sector request succeeded, and each builds on the
        // previous one: radius and angle from SetParametrs feed GetDistance, and the satellite
        // attached by GetSector is placed by GetDistance.
        SetParametrs();
        yield return StartCoroutine(GetSector());
        yield return StartCoroutine(GetDistance());
        ready = true;
        yield return null;
    }

    private IEnumerator GetAngles()
    {
        Dictionary<string, string> request = new Dictionary<string, string>()
        {
            { "token", Tokenizer.GetMd5Hash() }
        };
        var json = JsonParcer.JsonParcer.ToJson(request);
        Debug.Log(json);

        yield return StartCoroutine(ResponseRequestClass.SendResponce(POST_GET_ANGLES, json));

        try
        {
            if (!ResponseRequestClass.request.Contains("error"))
            {
                // The response is read as an object keyed by sector id, with angles in degrees
                // that SetParametrs converts to radians.
                var dict = JSON.Parse(ResponseRequestClass.request);
                Debug.Log(dict);
                foreach (var item in sectors)
                {
                    item.currentAng = dict[item.id.ToString()].AsFloat;
                }
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.ToString());
        }
        yield return null;
    }

    /// <summary>
    /// Matches each sector to planets with the same id and sets orbit speed, radius and start
    /// angle. It overwrites p.radius using its own value, so it must run only once per load.
    /// </summary>
    private void SetParametrs()
    {
        // Ring index for ordinary planets, counted in sector order from 1: with a star 100 wide
        // and p.radius 20, the second such planet gets 2 * 20 + 50 = 90.
        int i = 1;
        foreach (var item in sectors)
        {
            foreach (var p in planets)
            {
                if (p.id == item.id)
                {
                    switch (item.id)
                    {
                        // Sector 1's planet stays still just outside the star's edge at about
                        // 1.5708 radians (90 degrees).
                        case 1: p.speed = 0;
                            p.radius = theStar.GetComponent<RectTransform>().rect.width / 2 + 3.81f;
                            p.currentAng = 1.570797f;
                            break;
                        // Sector 10's planet keeps its scene position and does not move; Move also
                        // stops when it reaches it.
                        case 10:
                            p.speed = 0;
                            p.target.localPosition = p.target.localPosition;
                            break;
                        default: p.speed = item.speed;
                            p.radius = i * p.radius + theStar.GetComponent<RectTransform>().rect.width / 2;
                            // 0.0174533 is pi/180, converting degrees to radians: 90 degrees
                            // becomes about 1.5708.
                            p.currentAng = item.currentAng * 0.0174533f;
                            Debug.Log(item.name + "=" + item.currentAng + "градусов = " + p.currentAng + " радиан");
                            i++;
                            break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Works only when the station has a target: it attaches the station as the sole satellite of
    /// the planet whose id equals Globals.sectorId, replacing any satellites set in the inspector.
    /// If no planet matches, nothing changes.
    /// </summary>
    public IEnumerator GetSector()
    {
        if (station.target != null)
        {
            var entities = new int[sectors.Length];
            for (int i = 0; i < sectors.Length; i++)
            {
                entities[i] = sectors[i].id;
                yield return null;
            }

            var index = Array.FindIndex(planets, planet => planet.id == Globals.sectorId);
            if (index >= 0 && index < planets.Length)
            {
                planets[index].satellite = new Satellite[1];
                planets[index].satellite[0] = station;
                yield return null;
            }
            yield return null;
        }
        yield return null;
    }

    /// <summary>
    /// Copies each orbit radius into distance, which is what Move uses, and sets up satellites;
    /// planets with id 10 are left alone. The yields spread the work over frames, and ready is set
    /// only after this finishes.
    /// </summary>
    private IEnumerator GetDistance()
    {
        for (int j = 0; j < planets.Length; j++)
        {
            if (planets[j].id != 10)
            {
                planets[j].distance = planets[j].radius;
                if (planets[j].rotationSpeed != 0)
                {
                    float startRotation = 0;
                    try
                    {
                        // Every spinning planet takes its starting spin from sector 8's angle: an
                        // angle of 30 gives 330, written as z = 690, which Unity treats as 330
                        // degrees. If no sector has id 8, the lookup throws, the error is logged
                        // and that planet's satellites are skipped as well.
                        startRotation = 360 - sectors.ToList().Find(o => o.id == 8).currentAng;
                    }
                    catch
                    {
                        Debug.Log("Error, planet id " + planets[j].id);
                        continue;
                    }

                    planets[j].target.localEulerAngles = new Vector3(planets[j].target.localEulerAngles.x, planets[j].target.localEulerAngles.y, 360 + startRotation);
                    yield return null;
                }

                if (planets[j].satellite.Length < 1)
                {
                    continue;
                }

                for (int i = 0; i < planets[j].satellite.Length; i++)
                {
                    // Each satellite orbits 3 units beyond half the planet's width, starts at the
                    // planet's angle, and moves at 1, -1 or 0 to match the sign of the planet's
                    // speed, so a planet speed of 0.3 gives 1.
                    planets[j].satellite[i].distance = planets[j].target.rect.width / 2 + 3f;
                    planets[j].satellite[i].currentAng = planets[j].currentAng;
                    if (planets[j].speed == 0)
                    {
                        planets[j].satellite[i].speed = 0;
                    }
                    else if (planets[j].speed > 0)
                    {
                        planets[j].satellite[i].speed = 1;
                    }
                    else
                    {
                        planets[j].satellite[i].speed = -1;
                    }
                    yield return null;
                }
                yield return null;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Per-frame step: places each planet on its orbit, spins it by rotationSpeed scaled by
    /// globalSpeed, and advances its angle in radians by speed * deltaTime * globalSpeed.
    /// </summary>
    private void Move()
    {
        for (int j = 0; j < planets.Length; j++)
        {
            // A planet with id 10 ends the whole method, so that planet and any after it in the
            // array are not updated that frame.
            if (planets[j].id == 10)
            {
                return;
            }

            planets[j].target.localPosition = GetPosition(theStar.position, planets[j].distance, planets[j].currentAng, planets[j].offsetSin, planets[j].offsetCos);
            planets[j].target.Rotate((Vector3.back * planets[j].rotationSpeed) * globalSpeed);
            planets[j].currentAng += planets[j].speed * Time.deltaTime * globalSpeed;

            for (int i = 0; i < planets[j].satellite.Length; i++)
            {
                // On a satellite's first frame it is moved to the planet's x and z with y = 0
                // before its orbit position is applied.
                if (planets[j].satellite[i].startPosition == false)
                {
                    planets[j].satellite[i].target.localPosition = new Vector3(planets[j].target.localPosition.x, 0, planets[j].target.localPosition.z);
                    planets[j].satellite[i].startPosition = true;
                }
                // Satellites orbit the planet's local position as just updated this frame.
                planets[j].satellite[i].target.localPosition = GetPosition(planets[j].target.localPosition, planets[j].satellite[i].distance, planets[j].satellite[i].currentAng, planets[j].satellite[i].offsetSin, planets[j].satellite[i].offsetCos);
                planets[j].satellite[i].target.Rotate((Vector3.back * planets[j].satellite[i].rotationSpeed) * globalSpeed);
                planets[j].satellite[i].currentAng += planets[j].satellite[i].speed * Time.deltaTime * globalSpeed;
            }
        }
    }

    /// <summary>
    /// When the planet lies right of the centre with y within 0.1 of zero but not exactly zero, its
    /// z rotation is set to 180.
    /// </summary>
    private void GetZeroRotate(Planets planet)
    {
        if (planet.target.localPosition.y != 0 && planet.target.localPosition.x > 0)
        {
            if (planet.target.localPosition.y <= 0.1f && planet.target.localPosition.y >= -0.1f)
            {
                planet.target.localEulerAngles = new Vector3(planet.target.localEulerAngles.x, planet.target.localEulerAngles.y, 180);
            }
        }
    }

    /// <summary>
    /// Angle 0 points along +y and positive angles turn toward +x; offsetSin and offsetCos stretch
    /// the circle into an ellipse. With dist 10, angle pi/2 and both offsets 1, the result is
    /// (around.x + 10, around.y), and z is kept from around.
    /// </summary>
    private Vector3 GetPosition(Vector3 around, float dist, float angle, float sin, float cos)
    {
        float posX = around.x + Mathf.Sin(angle) * dist * sin;
        float posY = around.y + Mathf.Cos(angle) * dist * cos;
        around.x = posX;
        around.y = posY;
        return around;
    }

    private void MoveDownloadPlanets()
    {
        for (int j = 0; j < download.Length; j++)
        {
            // Unlike Move, this uses world positions for both the star and the planet.
            download[j].target.position = GetPosition(theStar.position, download[j].distance, download[j].currentAng, download[j].offsetSin, download[j].offsetCos);
            download[j].target.Rotate((Vector3.back * download[j].rotationSpeed) * globalSpeed);
            download[j].currentAng += download[j].speed * Time.deltaTime * globalSpeed;
        }
    }

    private void SetDownloadPlanetsDistance()
    {
        for (int j = 0; j < download.Length; j++)
        {
            download[j].distance = (download[j].target.position - theStar.position).magnitude;
            // A random integer from 0 to 359 is used directly as a radian angle; sine and cosine
            // wrap, so it only scatters start points.
            download[j].currentAng = UnityEngine.Random.Range(0, 360);
        }
    }
}

/// <summary>
/// Per-planet orbit settings edited in the inspector; distance and currentAng are runtime values
/// filled during setup.
/// </summary>
[System.Serializable]
public class Planets
{
    public RectTransform target;
    public int id = 0;
    public float speed = 0.5f;
    public float rotationSpeed = 0;
    public float radius = 0;
    [HideInInspector]
    public float distance = 0;
    public float offsetSin = 1;
    public float offsetCos = 1;
    [HideInInspector]
    public float currentAng = 0;
    public Satellite[] satellite;
}

[System.Serializable]
public class Satellite
{
    public Transform target;
    public float speed = 0.05f;
    public float rotationSpeed = 0;
    public float distance = 0;
    public float offsetSin = 1;
    public float offsetCos = 1;
    public float currentAng = 0;
    /// <summary>
    /// Set after the satellite's first positioning in Move.
    /// </summary>
    public bool startPosition;
}

/// <summary>
/// Sector data from the server; currentAng holds degrees, set by GetAngles.
/// </summary>
[System.Serializable]
public class Sectors
{
    public int id;
    public string name;
    public float speed;
    public float radius;
    public float currentAng;

}

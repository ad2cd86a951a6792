/*
 * Drives one entry in the production queue. Init stores the item, its building and its end time,
 * and then either marks the entry as waiting or starts a countdown coroutine. The countdown
 * recomputes the remaining time from TimeChecker.timeNow every tenth of a second and shows it
 * through SetTime. When the time runs out, it calls BuildModuleWindow.CheckModules so the window
 * reloads its queue. Cancelling goes through a confirmation dialog and then a delete request,
 * after which the queue is reloaded the same way.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using JsonParcer;
using static ResponseRequestClass;
using stationGrid;

public class BuildModule : MonoBehaviour
{
    private stationGrid.ModuleContainer _module;
    private DateTime _date;
    private float _buildTime;

    /// <summary>
    /// Оставшееся время постройки.
    /// </summary>
    public float _nowTime;

    /// <summary>
    /// Данные здания для которого была создана очередь.
    /// </summary>
    public Building building;

    /// <summary>
    /// Слайдер обратного отсчета.
    /// </summary>
    public Slider timer;

    /// <summary>
    /// Окно обратного отсчета.
    /// </summary>
    public Text sliderText;

    /// <summary>
    /// Иконка здания в очереди.
    /// </summary>
    public Image icon;

    /// <summary>
    /// Статус ожидания.
    /// </summary>
    public bool wait;

    public float nowTime
    {
        get
        {
            return _nowTime;
        }
    }

    public ModuleContainer module
    {
        get
        {
            return this._module;
        }
    }

    public DateTime date
    {
        get
        {
            return _date;
        }
    }

    /// <summary>
    /// Инициализация
    /// </summary>
    public void Init(DateTime endTime, ModuleContainer obj, Building building, bool activate)
    {
        this.building = building;

        _date = endTime;
        // FillQueue calls Init again on reused entries, so any countdown still running is stopped
        // first; otherwise two coroutines would write the same slider.
        StopAllCoroutines();

        // The slider starts full, and a waiting entry keeps it full because SetTime is never
        // called for it.
        timer.value = 1;

        _module = obj;

        _buildTime = StationManager.NowDateToFloat(endTime);

        _nowTime = _buildTime;


        if (obj.info.icon != null)
        {
            icon.sprite = obj.info.icon;
        }

        // A waiting entry keeps _nowTime at its full remaining time and runs no coroutine, and
        // FillQueue sorts only non-waiting entries by nowTime.
        if (!activate)
        {
            wait = true;
            sliderText.text = DBParser.lang == "ru" ? "ожидание" : "waiting";
        }
        else
        {
            wait = false;
            SetTime(StationManager.NowDateToFloat(endTime));
            StartCoroutine(BuildingTimer());
        }
    }

    /// <summary>
    /// Restarts the countdown from the stored end time without reading the item data again.
    /// </summary>
    public void Reinit()
    {
        StopAllCoroutines();
        StartCoroutine(BuildingTimer());
    }

    private float GetNowTime()
    {
        return StationManager.DateToFloat(TimeChecker.timeNow, _date);
    }

    /// <summary>
    /// Обратный отсчет.
    /// </summary>
    public IEnumerator BuildingTimer()
    {
        // Unity reports a destroyed component as equal to null, so the loop also ends once this
        // entry is destroyed; _nowTime drops to zero or below once the end time passes.
        while (_nowTime > 0 && this != null)
        {
            _nowTime = GetNowTime();
            SetTime(_nowTime);
            yield return new WaitForSeconds(0.1f);
        }
        // Reached when time runs out, and also after the entry is destroyed, so the window then
        // asks the server for finished items and rebuilds its queue.
        BuildModuleWindow.CheckModules();
    }

    private IEnumerator Delete()
    {
        // The request names the building, its hex, the window's current type string, the item and
        // its end time, so the server can find the exact queued item to cancel.
        var request = new Dictionary<string, string>();
        request.Add("token", Tokenizer.GetMd5Hash());
        request.Add("building_id", building.id.ToString());
        request.Add("hex", building.hex.ToString());
        request.Add("type", BuildModuleWindow.GetCurrentType());
        request.Add("item_id", module.id.ToString());
        request.Add("time", _date.ToString());

        string json = JsonParcer.JsonParcer.ToJson(request);
        Debug.Log(json);


        yield return StartCoroutine(ResponseRequestClass.SendResponce(StationManager.POST_DELETE_MODULE, json));
        BuildModuleWindow.CheckModules();
    }

    /// <summary>
    /// Установка нового отображения времени.
    /// </summary>
    private void SetTime(float now)
    {
        string txt = StationManager.FormatFloatToTime(now);

        // Shows the fraction of build time left: for example, 30 left of a build_time of 120 gives
        // 0.25.
        timer.value = now / module.build_time;

        this.sliderText.text = txt;
    }

    /// <summary>
    /// Удаление элемента из списка.
    /// </summary>
    public void DeleteModule()
    {
        // The cancel request starts only if the user confirms in this dialog, through TryDelete.
        WindowController.confirmCalled(TryDelete, DBParser.lang == "ru" ? "Отменить производство " + module.info.name + "?" : "Cancel production of " + module.info.name + "?", false);
    }

    public void TryDelete()
    {
        StartCoroutine(Delete());
    }
}

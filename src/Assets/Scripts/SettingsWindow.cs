/*
 * Handles the settings window: sound and music toggles whose labels follow the saved state,
 * language switching that clears cached data and reloads scene 1, and account actions. Binding an
 * email, logging into another account and requesting a password reset each post JSON through
 * ResponseRequestClass.SendResponce in a coroutine. Each then reads the shared parcedRequest
 * result. Logout and login both end by clearing or replacing the stored token and player name in
 * PlayerPrefs and reloading scene 1.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using SimpleJSON;
using JsonParcer;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine;
using UnityEngine.UI;
 
public class SettingsWindow : MonoBehaviour
{
    public Button soundsButton;
    public Button musicButton;
    public Button openBind;
    public Button sendRecoverMail;
    public Button exitGame;
    public GameObject bindWindow;

    public InputField bindPassword;
    public InputField confirmBindPassword;
    public InputField recoverMail;
    public InputField bindEmail;
    public Image emailError;
    public Image passwordError;
    public InputField enterLogin;
    public InputField enterPassword;
    /// <summary>
    /// Time of the last reset request. Its default, DateTime.MinValue, lets the first check pass.
    /// </summary>
    public DateTime lastTrying;

    private string _email_pattern = @"^(?(\"")(\""[^\""]+?\""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9]{2,17}))$";

    private void Awake()
    {
        // The toggles are wired only when a SoundManager exists, but the labels are always set
        // from saved prefs, where a missing key counts as 1.
        if (SoundManager.instance != null)
        {
            soundsButton.onClick.RemoveAllListeners();
            soundsButton.onClick.AddListener(SetSoundVolume);
            
            musicButton.onClick.RemoveAllListeners();
            musicButton.onClick.AddListener(SetMusicVolume);
        }
        soundsButton.GetComponentInChildren<Text>().text = PlayerPrefs.GetInt("sounds", 1) == 1 ? (string)DontDestroy.localization["288"][DBParser.lang] : (string)DontDestroy.localization["289"][DBParser.lang];
        musicButton.GetComponentInChildren<Text>().text = PlayerPrefs.GetInt("music", 1) == 1 ? (string)DontDestroy.localization["315"][DBParser.lang] : (string)DontDestroy.localization["316"][DBParser.lang];
    }

    void OnEnable()
    {
        exitGame.gameObject.SetActive(false);
    }

    private void SetSoundVolume()
    {
        // A true result from SetSoundsLevel selects the same label that Awake shows for a saved
        // value of 1.
        soundsButton.GetComponentInChildren<Text>().text = SoundManager.instance.SetSoundsLevel() ? (string)DontDestroy.localization["288"][DBParser.lang] : (string)DontDestroy.localization["289"][DBParser.lang];        
    }

    private void SetMusicVolume()
    {
        musicButton.GetComponentInChildren<Text>().text = SoundManager.instance.SetMusicLevel() ? (string)DontDestroy.localization["315"][DBParser.lang] : (string)DontDestroy.localization["316"][DBParser.lang];
    }
 
	public void SetLang (string lang) 
    {			
        ProfileAndAchievements.achievesLoaded = false;
        ProfileAndAchievements.achieves.Clear();
        // The language is set before the coroutine so that WorkWithDataBase and the reloaded scene
        // read the new value. Cached achievements are dropped so they reload.
        DBParser.lang = lang;
        StartCoroutine(ConfirmNewLang());
	}

    public IEnumerator ConfirmNewLang()
    {
        StationManager.objects.Clear();
        stationGrid.ContainerGenerator.buildings.Clear();
        stationGrid.GridBuilder.ClearBuildings();
        DontDestroy.instance.WorkWithDataBase();
        // One frame passes between rebuilding the data and starting the scene load.
        yield return null;
        SceneManager.LoadSceneAsync(1);
    }

    public bool PasswordCheck()
    {
        // Exact, case-sensitive comparison; two empty fields count as matching.
        return bindPassword.text.Equals(confirmBindPassword.text);
    }

    public bool EmailCheck()
    {
        return Regex.IsMatch(bindEmail.text, _email_pattern, RegexOptions.IgnoreCase);
    }

    public bool EmailCheck(InputField input)
    {
        return Regex.IsMatch(input.text, _email_pattern, RegexOptions.IgnoreCase);
    }

    public void CheckBindData()
    {
        bool emailValid = EmailCheck();
        bool passwordsMatch = PasswordCheck();
        // Both error markers are updated on every attempt, so a corrected field hides its marker
        // even when the other field still fails.
        emailError.gameObject.SetActive(!emailValid);
        passwordError.gameObject.SetActive(!passwordsMatch);
        if (emailValid && passwordsMatch)
        {
            StartCoroutine(SendEmailAndPassword());
        }
    }

    private IEnumerator SendEmailAndPassword()
    {
        Dictionary<string, string> request = new Dictionary<string, string>();
        request.Add("token", Tokenizer.GetMd5Hash());
        request.Add("email", bindEmail.text);
        // The password is sent as its MD5 hash from Tokenizer, not as typed.
        request.Add("password", Tokenizer.GetMd5Hash(bindPassword.text));
        string json = JsonParcer.JsonParcer.ToJson(request);
        yield return StartCoroutine(ResponseRequestClass.SendResponce(StationManager.POST_BIND, json));
        // parcedRequest is shared state filled by SendResponce, so it is read only after that
        // coroutine has finished.
        if (ResponseRequestClass.parcedRequest["status"].Value == "ok")
        {
            bindWindow.SetActive(false);
            bindEmail.text = String.Empty;
            bindPassword.text = String.Empty;
            confirmBindPassword.text = String.Empty;
            WindowController.ShowWarning(DontDestroy.localization["300"][DBParser.lang]);
        }
        else
        {
            WindowController.ShowWarning(DontDestroy.localization["301"][DBParser.lang]);
        }        
    }

    private void ExitAccount()
    {
        // Clears session data and stored credentials, then reloads scene 1 behind the download
        // window. This runs only through the confirmation in TryExit.
        ResponseRequestClass.ClearAll();
        StationManager._tutorial = false;
        Tokenizer.ClearToken();
        PlayerPrefs.DeleteKey("token");
        PlayerPrefs.DeleteKey("player_name");
        PlayerPrefs.DeleteKey("room_token");
        StationManager.Current.downloadWindow.SetActive(true);
        SceneManager.LoadSceneAsync(1);
    }

    public void TryExit()
    {
        WindowController.confirmCalled(ExitAccount, DontDestroy.localization["302"][DBParser.lang], false);
    }

    public IEnumerator EnterProcess()
    {
        Dictionary<string, string> request = new Dictionary<string, string>();
        request.Add("email", enterLogin.text);
        request.Add("password", Tokenizer.GetMd5Hash(enterPassword.text));
        string json = JsonParcer.JsonParcer.ToJson(request);
        yield return StartCoroutine(ResponseRequestClass.SendResponce(StationManager.POST_LOGIN, json));
        if (ResponseRequestClass.parcedRequest["status"].Value == "ok")
        {
            // The old token is cleared before the new one from the response is saved, so the
            // reloaded scene starts with the new account.
            Tokenizer.ClearToken();
            PlayerPrefs.SetString("token", ResponseRequestClass.parcedRequest["token"].Value);
            PlayerPrefs.SetString("player_name", ResponseRequestClass.parcedRequest["name"].Value);
            StationManager.Current.downloadWindow.SetActive(true);
            ResponseRequestClass.ClearAll();
            yield return null;
            SceneManager.LoadSceneAsync(1);
        }
        else
        {
            WindowController.ShowWarning(DontDestroy.localization["303"][DBParser.lang]);
            yield return null;
        }
        yield return null;
    }

    public void EnterAnotherAccount()
    {
        StartCoroutine(EnterProcess());
    }

    public void PreRecoverCheck()
    {        
        if (EmailCheck(recoverMail))
        {
            // The button is enabled only for a valid address when more than four minutes have
            // passed since the last request recorded by Sending.
            if ((TimeChecker.timeNow - lastTrying).TotalMinutes > 4d)
            {
                sendRecoverMail.interactable = true;
            }
            else
            {
                WindowController.ShowWarning("Между попытками восстановления должно пройти не менее 5 минут");
            }            
        }
    }

    public void RecoverPassword()
    {
        StartCoroutine(Sending());
    }

    private IEnumerator Sending()
    {
        Dictionary<string, string> request = new Dictionary<string, string>();
        request.Add("email", recoverMail.text);
        string json = JsonParcer.JsonParcer.ToJson(request);
        yield return StartCoroutine(ResponseRequestClass.SendResponce(StationManager.POST_PASSWORD_RECOVER, json));
        // Recorded after the response whatever its status, so a failed request also starts the
        // wait.
        lastTrying = TimeChecker.timeNow;
        yield return null;
    }
}

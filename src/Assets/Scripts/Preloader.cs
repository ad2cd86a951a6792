/*
 * Loads scene 1 in the background from a preloader scene, holding it back until three things are
 * true: loading is 90% done, the localization callback has fired SetReady, and the user has
 * accepted the agreement. FillProgressBar runs alongside LoadScene, waits for its AsyncOperation,
 * and mirrors its progress on the bar. ComfirmAgreement stores the acceptance in PlayerPrefs, so
 * later launches skip the agreement window.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class Preloader : MonoBehaviour
{
    public Image       progressBar;

    public Text        downloadText;
    public Button      confirmButton;
    public Scrollbar   agreementScroll;
    public GameObject  agreementWindow;
    public Text        agreementText;

    private AsyncOperation _async;
    /// <summary>
    /// Static, so once localization parsing has reported ready it stays true for the rest of the
    /// session.
    /// </summary>
    private static bool    _isReady = false;
    private bool           _agreementConfirm;

    void Awake()
    {
        Screen.autorotateToLandscapeLeft = true;
        Screen.autorotateToLandscapeRight = true;
        Screen.autorotateToPortrait = false;
        Screen.autorotateToPortraitUpsideDown = false;
        Screen.orientation = ScreenOrientation.AutoRotation;
        // Keeps the screen awake while loading.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // SetReady is registered here in Awake, before any coroutine starts waiting on _isReady.
        DontDestroy.onLocParced = this.SetReady;
        Debug.logger.logEnabled = true;
        _agreementConfirm = PlayerPrefs.GetInt("agreement") == 1;

    }

    void Start()
    {
        if (DBParser.lang == "ru")
        {
            downloadText.text = "Загрузка";
        }
        else
        {
            downloadText.text = "Loading";      
        }

        // The localized text holds literal backslash-n pairs, which are turned into real line
        // breaks here.
        agreementText.text = DontDestroy.GetLoc(487).Replace("\\n", "\n");

        StartCoroutine(LoadScene());
        StartCoroutine(FillProgressBar());
    }

    IEnumerator LoadScene()
    {
        _async = null;
        _async = SceneManager.LoadSceneAsync(1, LoadSceneMode.Single);
        // With activation held back, Unity stops the reported progress at 0.9, which is why both
        // loops below wait for that value and not 1.
        _async.allowSceneActivation = false;
        
        while (_async.progress < 0.9f)
        {
            Debug.Log(Tests.CalculateFPS());
            yield return null;
        }

        yield return null;

        Resources.UnloadUnusedAssets();
        yield return null;

        while (!_isReady)
        {
            yield return null;
        }

        // The agreement window is shown only if the user has not already accepted it.
        agreementWindow.SetActive(!_agreementConfirm);

        while (!_agreementConfirm)
        {
            yield return null;
        }

        yield return new WaitForSeconds(1f);
        _async.allowSceneActivation = true;
        yield return null; 
    }


    private void SetReady()
    {
        _isReady = true;
    }

    public void ComfirmAgreement()
    {
        PlayerPrefs.SetInt("agreement", 1);
        agreementWindow.SetActive(false);
        _agreementConfirm = true;
    }

    public void ActivateButton()
    {
        // Enables the confirm button once the agreement scrollbar value reaches 0; nothing here
        // disables it again.
        if (confirmButton.interactable == false && agreementScroll.value == 0)
        {
            confirmButton.interactable = true;
        }
    }

    IEnumerator FillProgressBar()
    {
        while (_async == null)
        {
            yield return null;
        }

        while (_async.progress < 0.9f)
        {
            progressBar.fillAmount = _async.progress;
            yield return null;
        }

        // Progress never passes 0.9 while activation is held, so the bar is set to full by hand.
        progressBar.fillAmount = 1;
        yield return null;
    }
}

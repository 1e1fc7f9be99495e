/*
 * Lets an operator set a device ID, then keeps polling a web service for the latest command sent
 * to this device and app, and plays the returned value as a YouTube video. On start, the stored ID
 * is read from PlayerPrefs. If it is missing, an entry prompt and a confirm panel collect one;
 * otherwise the polling coroutine starts at once. Each handled command is followed by a clear
 * request. The re-enter key toggles the prompt and stops or resumes polling. Quitting is delayed
 * once so the service can be told the device is inactive.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using SimpleJSON;

public class ServerListener : MonoBehaviour
{

    string deviceID;
    /// <summary>
    /// Holds the typed ID until SubmitDeviceID saves it into deviceID; CancelDeviceID empties it.
    /// </summary>
    string tempDeviceID;

    [SerializeField] SimplePlayback youtubeVid;

    [SerializeField] KeyCode reenterDeviceIDKeyCode = KeyCode.BackQuote;

	// Use this for initialization
	void Start () {
        // Start depends on child order: 0 is the instructions, 1 is the input field, 2 is the
        // confirm panel, whose child 0 is the button and child 2 the label written in
        // LaunchConfirmObject.
        instructionsText = transform.GetChild(0).gameObject;
        inputField = transform.GetChild(1).GetComponent<InputField>();
        confirmObject = transform.GetChild(2).gameObject;
        
        // listen for finished writing
        var onSubmited = new InputField.SubmitEvent();
        onSubmited.AddListener(FinishedEnteringID);
        // Replacing onEndEdit means FinishedEnteringID runs whenever editing ends, which opens the
        // confirm panel with whatever text was typed.
        inputField.onEndEdit = onSubmited;

        inputField.gameObject.SetActive(false);

        confirmButton = confirmObject.transform.GetChild(0).GetComponent<Button>();
        confirmObject.SetActive(false);
        instructionsText.SetActive(false);

        // Start
        LaunchDeviceID();
    }
	
	// Update is called once per frame
	void Update () {
        ReenterDeviceID();
	}


    #region Device ID Settings

    void LaunchDeviceID ()
    {
        deviceID = PlayerPrefs.GetString("deviceID");

        Debug.Log(deviceID);

        // PlayerPrefs.GetString returns an empty string when the key is absent, so a first run
        // lands in the prompt branch.
        if ( deviceID == string.Empty || deviceID == null)
        {
            enteringPrompt = true;
            instructionsText.SetActive(true);
            inputField.gameObject.SetActive(true);

            // Selecting the field lets the user type straight away without clicking it.
            EventSystem.current.SetSelectedGameObject(inputField.gameObject);
        }
        else
        {
            // Start listening
            StartCoroutine(DownloadWebService());
        }
    }


    void ReenterDeviceID() {
        if (Input.GetKeyDown(reenterDeviceIDKeyCode))
        {
            if (!enteringPrompt)
            {
                // StopAllCoroutines halts the polling loop, and also any pending clear request or
                // shutdown request, before the prompt is shown.
                StopAllCoroutines();
                instructionsText.SetActive(true);
                inputField.gameObject.SetActive(true);
                inputField.interactable = true;
                EventSystem.current.SetSelectedGameObject(inputField.gameObject);
                enteringPrompt = true;
            }
            else
            {
                // Pressing the key again hides the prompt and confirm panel; polling resumes only
                // if an ID has already been saved.
                StopAllCoroutines();
                instructionsText.SetActive(false);
                inputField.gameObject.SetActive(false);
                enteringPrompt = false;
                confirmObject.SetActive(false);
                if (!string.IsNullOrEmpty(deviceID)) StartCoroutine(DownloadWebService());
            }

        }
    }
    #endregion

    #region Input Field Stuff

    bool enteringPrompt = false;

    GameObject instructionsText;

    InputField inputField;

    GameObject confirmObject;

    Button confirmButton;

    void FinishedEnteringID (string inputString)
    {
        tempDeviceID = inputString;
        LaunchConfirmObject(inputString);
    }

    void LaunchConfirmObject (string deviceNum)
    {
        confirmObject.SetActive(true);
        EventSystem.current.SetSelectedGameObject(confirmButton.gameObject);
        confirmObject.transform.GetChild(2).GetComponent<Text>().text = "App ID: " + deviceNum;
        // The field stays locked while the confirm panel is up; SubmitDeviceID and CancelDeviceID
        // both unlock it.
        inputField.interactable = false;
    }

    public void SubmitDeviceID ()
    {
        deviceID = tempDeviceID;
        // Persisting the ID means the next launch skips the prompt and starts polling directly.
        PlayerPrefs.SetString("deviceID", deviceID);

        inputField.text = string.Empty;
        confirmObject.SetActive(false);
        inputField.gameObject.SetActive(false);
        instructionsText.SetActive(false);
        inputField.interactable = true;
        StartCoroutine(DownloadWebService());
    }

    public void CancelDeviceID ()
    {
        tempDeviceID = string.Empty;
        inputField.text = string.Empty;
        confirmObject.SetActive(false);
        inputField.interactable = true;
        EventSystem.current.SetSelectedGameObject(inputField.gameObject);
    }

    #endregion

    #region Downloading Stuff

    /// <summary>
    /// Polls forever, about every 0.1 seconds plus request time, until stopped by
    /// StopAllCoroutines. A "{}" body is treated as no pending command.
    /// </summary>
    IEnumerator DownloadWebService ()
    {
        while (true)
        {
            WWW appDownload = new WWW("http://commands.example/getLatestCommand/" + deviceID + "/" + appName + "/");

            yield return appDownload;
            Debug.Log(appDownload.url);
            Debug.Log(appDownload.text);

            if (appDownload.text != "{}")
            {
                ExtractCommand(appDownload.text);
            }

            yield return new WaitForSeconds(0.1f);
        }
    }

    /// <summary>
    /// Requests that the service clear the latest command for this device and app; nothing is done
    /// with the response.
    /// </summary>
    IEnumerator CleanWebService ()
    {
        WWW appDownload = new WWW("http://commands.example/clearLatestCommand/" + deviceID + "/" + appName + "/");

        yield return appDownload;
    }

    /// <summary>
    /// The "command" field picks the action; any value other than "next" or "previous" is passed to
    /// the player as a video identifier.
    /// </summary>
    void ExtractCommand (string json)
    {
        JSONNode command = JSON.Parse(json);

        string value = command["command"];
        print(value);
        switch (value)
        {
            // App controls
            case "next":
                {
                    break;
                }
            case "previous":
                {
                    break;
                }
            // Youtube Vid to play
            default:
                youtubeVid.PlayYoutubeVideo(value);
                break;
        }

        // The clear request runs in its own coroutine while polling continues.
        StartCoroutine(CleanWebService());
    }



    const string appName = "MusicVisualizer";

    #endregion

    #region Quitting

    bool triedQuit = false;

    /// <summary>
    /// The first quit attempt is cancelled so ShutDown can report the device inactive; triedQuit
    /// makes the later Application.Quit go through instead of looping.
    /// </summary>
    private void OnApplicationQuit()
    {
        if (!triedQuit)
        {
            triedQuit = true;
            Application.CancelQuit();
            StartCoroutine(ShutDown());
        }
    }

    IEnumerator ShutDown() {
        WWW appShutdown = new WWW("http://commands.example/setInactive/" + deviceID + "/" + appName + "/");

        yield return appShutdown;
        Application.Quit();
    }

    #endregion



}

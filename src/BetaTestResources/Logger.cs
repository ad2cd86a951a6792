/*
 * Mirrors Unity log messages into numbered text files under StationManager.DataPath. Awake clears
 * old .txt files, creates log0.txt, and subscribes a handler. The handler appends each message
 * with scene name and timestamp, rolling over to a new file once the current one passes the size
 * limit. OnDestroy removes the handler.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Logger : MonoBehaviour
{
    private Text _logText;
    private int _maxLogLength = 30000;
    public bool errorsOnly = false;
    private Application.LogCallback _handler;
    

    void Awake()
    {
        // Every .txt file in the folder is deleted, not only earlier logs; a file that cannot be
        // deleted is skipped with a message.
        var files = Directory.GetFiles(StationManager.DataPath, "*.txt");
        int filesCount = files.Length;
        foreach (var file in files)
        {
            try
            {
                File.Delete(file);
            }
            catch
            {
                Debug.Log("Have no log file");
            }

        }
        filesCount = 0;
        string filePath = StationManager.DataPath + "/log" + filesCount + ".txt";
        File.Create(filePath).Dispose();
        FileInfo log = new FileInfo(filePath);
        
        Application.logMessageReceived += _handler = (string message, string stackTrace, LogType messageType) =>
        {
            // Warnings are always dropped. With errorsOnly set, plain logs are dropped too, while
            // errors, asserts and exceptions are written.
            if (messageType == LogType.Warning) return;
            string messageToFile = string.Empty;
            if (!errorsOnly || messageType != LogType.Log)
            {
                log = new FileInfo(filePath);


                if (log != null)
                {
                    // Size is checked before writing. If log0.txt holds over 30000 bytes, this
                    // message and later ones go to a new log1.txt.
                    if (log.Length > _maxLogLength)
                    {
                        filesCount++;
                        filePath = StationManager.DataPath + "/log" + filesCount + ".txt";
                    }
                }


                // Any type other than Log or Error, such as Assert or Exception, is labeled
                // "Exception: ".
                messageToFile = (messageType == LogType.Log ? "Log: " :
                                messageType == LogType.Warning ? "Warning: " :
                                messageType == LogType.Error ? "Error: " :
                                "Exception: ") + message + Environment.NewLine + stackTrace + Environment.NewLine;
                if (!File.Exists(filePath))
                {
                    File.Create(filePath).Dispose();
                    log = new FileInfo(filePath);
                }

                File.AppendAllText(filePath, "[SCENE: " + SceneManager.GetActiveScene().name + "]" + "[" + DateTime.Now.ToString() + "]\r\n" + messageToFile + "\r\n", Encoding.UTF8);
            }
        }; 
    }

    void OnDestroy()
    {
        // Unsubscribing stops a destroyed logger from writing further messages.
        Application.logMessageReceived -= _handler;
    }
}

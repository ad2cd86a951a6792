/*
 * Mirrors every Unity log message into the Text component on the same object, newest first. The
 * handler is registered in Awake and removed in OnDestroy so it does not outlive the component.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class ScreenLog : MonoBehaviour
{
	private Text _logText;

	private int _maxLogLength = 10000;
    public bool errorsOnly;
	private Application.LogCallback _handler;

    private void Awake()
	{
		this._logText = GetComponent<Text>();
		Application.logMessageReceived += _handler = (string message, string stackTrace, LogType messageType) => {
			var currentLogText = this._logText.text;

			// Starts as the current text, so with errorsOnly set, logs and warnings leave the
			// display unchanged. That mode also drops the stack trace.
			string newLogText = currentLogText ?? String.Empty;

            if (!errorsOnly)
            {
                newLogText = (messageType == LogType.Log
                    ? "Log: "
                    : (messageType == LogType.Warning
                        ? "Warning: "
                        : (messageType == LogType.Error
                            ? "Error: "
                            : "Exception: ")))
                              + message + Environment.NewLine + stackTrace
                              + Environment.NewLine + (currentLogText ?? String.Empty);
            }
            else if (messageType == LogType.Error)
            {
                newLogText = "Error: "
                              + message + Environment.NewLine
                              + (currentLogText ?? String.Empty);
            }
            else if (messageType == LogType.Exception)
            {
                newLogText = "Exception: "
                              + message  + Environment.NewLine 
                              + (currentLogText ?? String.Empty);
            }

            // New entries are prepended, so cutting the tail drops the oldest ones: a
            // 10500-character text is cut to its first 7500 characters.
            if (newLogText.Length > this._maxLogLength
				&& newLogText.Length > this._maxLogLength * 0.75)
			{
                newLogText = newLogText.Substring(0, (int)(this._maxLogLength * 0.75));
			}

			this._logText.text = newLogText;
		};
	}

	private void OnDestroy()
	{
		Application.logMessageReceived -= _handler;
	}
}

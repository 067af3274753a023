/*
 * Collects every Error-level log message and its stack trace into an inspector-visible string;
 * Exception, Assert and Warning messages are ignored.
 */
using UnityEngine;

public class ErrorLogger : MonoBehaviour
{
    [TextArea]
    public string log;
    public static ErrorLogger instance;
    void OnEnable()
    {
        Application.logMessageReceived += LogCallback;
        instance = this;
    }
    void OnDisable()
    {
        Application.logMessageReceived -= LogCallback;
    }
    void LogCallback(string condition, string stackTrace, LogType type)
    {
        if (type == LogType.Error)
            log += condition + "\n" + stackTrace+"\n";
    }
}

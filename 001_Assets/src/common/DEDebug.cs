/*
 * Routes logging through replaceable static delegates that default to Unity's console, plus an
 * error helper that appends a stack trace.
 */
using System;

public struct DEDebug
{
	public delegate void LogFunc(string message);
	public static LogFunc LogError = UnityEngine.Debug.LogError;
	public static LogFunc Log = UnityEngine.Debug.Log;
	public static LogFunc LogWarning = UnityEngine.Debug.LogWarning;
	
	public static void LogErrorWithStackTrace(string message)
	{
		message += "\nStackTrace:\n" + Environment.StackTrace;
		// Goes through the LogError delegate, so any replacement also receives this output.
		LogError(message);
	}
}

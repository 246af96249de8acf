/*
 * Forwards user-facing messages to one replaceable handler; the ReportId overloads first look the
 * text up by id, and the single-argument overloads pass allowRepetitions as true.
 */
using UnityEngine;

public static class UserMessages
{
    public delegate void MessageHandlingFunc(string s, bool allowRepetitions);
    public static MessageHandlingFunc messageHandler;
    public static bool enabled = true;

    public static void Report(string message, bool allowRepetitions)
    {
        // Messages are silently dropped while disabled or before any handler is assigned.
        if (enabled && messageHandler != null)
            messageHandler(message, allowRepetitions);
    }

    public static void Report(string message)
    {
        Report(message, true);
    }

    public static void ReportId(string textId, bool allowRepetitions)
    {
        Report(Priralin.UIText.Get(textId), allowRepetitions);
    }

    public static void ReportId(string textId)
    {
        ReportId(textId, true);
    }
}

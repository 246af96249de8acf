/*
 * Pairs a recorded request's data with the time that passed before it, and converts the pair to
 * and from a DEObjectData under the keys "interval" and "requestData".
 */
using System;

public class DERequestEvent
{
    public TimeSpan interval;
    public DEObjectData requestData;

    public DERequestEvent() { }
    
    public DEObjectData ToData()
    {
        DEObjectData d = new DEObjectData();
        d.SetTimeSpan("interval", interval);
        d.SetData("requestData", requestData);
        return d;
    }

    public static DERequestEvent FromData(DEObjectData d)
    {
        DERequestEvent result = new DERequestEvent();
        result.interval = d.GetTimeSpan("interval");
        result.requestData = d.GetData("requestData");
        return result;
    }
}

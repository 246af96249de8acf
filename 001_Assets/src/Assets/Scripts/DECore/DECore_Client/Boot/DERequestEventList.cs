/*
 * Holds an ordered queue of DERequestEvent entries that can be flattened into one DEObjectData and
 * rebuilt from it, then consumed front to back with PeekNext and Next.
 */
using System.Collections.Generic;

public class DERequestEventList
{
    List<DERequestEvent> list = new List<DERequestEvent>();

    public DERequestEventList() { }

    public void Add(DERequestEvent e)
    {
        list.Add(e);
    }

    public DEObjectData ToData()
    {
        DEObjectData d = new DEObjectData();
        // Each event is stored under its index as a string key, so three events become keys "0",
        // "1" and "2".
        for (int i = 0; i < list.Count; i++)
            d.SetData(i.ToString(), list[i].ToData());
        return d;
    }
    
    public static DERequestEventList FromData(DEObjectData eventList)
    {
        DERequestEventList result = new DERequestEventList();
        // Reading stops at the first missing index, so entries after a gap are dropped; a key that
        // is present but yields null is skipped without ending the loop.
        for (int i = 0; eventList.ContainsKey(i.ToString()); i++)
        {
            DEObjectData requestEventData = eventList.GetData(i.ToString());
            if (requestEventData != null)
            {
                DERequestEvent requestEvent = DERequestEvent.FromData(requestEventData);
                result.list.Add(requestEvent);
            }
        }
        return result;
    }

    public DERequestEvent PeekNext()
    {
        if (list.Count > 0)
            return list[0];
        else
            return null;
    }

    public DERequestEvent Next()
    {
        DERequestEvent result = null;
        if (list.Count > 0)
        {
            result = list[0];
            list.RemoveAt(0);
        }
        return result;
    }
}

/*
 * Records each request enqueued after the session is established as a DERequestEvent holding a
 * copy of the request and the time since the previous recorded one. The first interval is measured
 * from the first Update that saw the session established.
 */
using UnityEngine;
using System;

public class DEServerConnectionRecorder : DEServerConnection 
{
	DateTime lastEventTime = DateTime.MinValue;
	DERequestEventList eventList = new DERequestEventList();

	public DEServerConnectionRecorder(ClientSession clientSession) : base(clientSession)
	{
	}

	public override void Enqueue(DEServerRequest r)
	{
		base.Enqueue(r);
		if (SessionEstablished())
		{
			DERequestEvent e = new DERequestEvent();
			e.interval = DateTime.Now.Subtract(lastEventTime);
			e.requestData = r.GetCopy();
			eventList.Add(e);
			lastEventTime = DateTime.Now;
		}
	}

	public override void Update ()
	{
		base.Update();
		if (SessionEstablished() && lastEventTime == DateTime.MinValue)
		{
			lastEventTime = DateTime.Now;
		}
	}

    public override void Finalise()
    {
		DEDebug.LogError("Unable to save stress test data");
    }
}

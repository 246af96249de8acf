/*
 * Sends queued server requests one at a time through a ClientSession and routes each response to
 * its request's callback. Enqueue only appends. Update, called repeatedly, starts the oldest
 * request when the session is established and ready with nothing in flight, and stamps it with the
 * player's world id and key. When the response arrives, Update hands the data to the callback.
 * ForceFlushConnection drives Update in a blocking loop to drain the queue.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
using System.Security;
using System.Security.Cryptography;
using System.Threading;
using UnityEngine;

public class DEServerConnection
{
	public bool enabled = true;
	private ClientSession clientSession;

	private List<DEServerRequest> requestQueue;
	private DEServerRequest currentRequest;

	public DEServerConnection(ClientSession clientSession)
	{
		if(clientSession == null)
		{
			DEDebug.LogError("clientSession is null");
		}
		this.clientSession = clientSession;
		Reset();
	}

	/// <summary>
	/// Counts only requests still waiting; the one in flight is not included.
	/// </summary>
	public int queueSize
	{
		get{ return this.requestQueue.Count; }
	}

	public ClientSession GetClientSession()
	{
		return clientSession;
	}

	/// <summary>
	/// Drops every queued request and the in-flight one without calling their callbacks, then
	/// re-enables updates.
	/// </summary>
	public void Reset()
	{
		clientSession.Reset();

		this.requestQueue = new List<DEServerRequest>();
		this.currentRequest = null;
		enabled = true;
	}

	public void Start()
	{
		clientSession.Start();
	}

	public virtual void Enqueue(DEServerRequest r)
	{
		if(r != null)
		{
			this.requestQueue.Add(r);
		}
	}

	public void ForceFlushConnection()
	{
		int count = 0;
		var waitStart = System.DateTime.Now;
        // Blocks the calling thread, running Update every 100 ms, until the queue is empty, the
        // session drops or 20 seconds pass. It can return while the last request is still awaiting
        // its response.
        while (queueSize > 0 && SessionEstablished())
		{
			count++;

			Update();

            if (queueSize <= 0)
            {
                break;
            }

			Thread.Sleep(100);

			DateTime end = System.DateTime.Now;
			TimeSpan diff = end.Subtract(waitStart);
			if(diff.TotalSeconds > 20)
			{
				DEDebug.LogError("Flushing took too long. Aborting.");
				break;
			}
		}

		DEDebug.Log("Flushed out connection in "+DateTime.Now.Subtract(waitStart).TotalSeconds + " seconds");
	}
	
    public virtual void Update()
	{
		if(!enabled)
		{
			return;
		}
			
		if(clientSession.SessionEstablished())
		{
			// Only one request is in flight at a time; the next starts after the previous response
			// is consumed.
			if(currentRequest == null && requestQueue.Count > 0 && clientSession.IsReady())
			{
				currentRequest = requestQueue[0];
				requestQueue.RemoveAt(0);
				
				if(currentRequest != null)
				{
                	// Read from PlayerPrefs at send time, giving -1 and null when absent; the
                	// getters are virtual so subclasses can supply the values.
                	currentRequest.SetInt("worldId", GetPlayersGameStateId());
                	currentRequest.SetString("playerKey", GetPlayerKey());
				}

				clientSession.Request(currentRequest);
			}
			
			if(currentRequest != null && clientSession.ResponseReceived())
			{
				DEObjectData responseData = clientSession.ConsumeResponseData();
				// A null response still clears the in-flight request, so its callback is skipped
				// and the queue moves on.
				if(responseData != null && currentRequest.responseCallback != null)
				{
					currentRequest.responseCallback(responseData);
				}
				
				currentRequest = null;
			}
		}
			
        // The session is updated on every enabled call, including before it is established.
        clientSession.Update();
	}

    public bool SessionEstablished()
    {
		return clientSession.SessionEstablished();
    }

	protected virtual int GetPlayersGameStateId()
	{
		return PlayerPrefs.GetInt("HomeTownID", -1);
	}

	protected virtual string GetPlayerKey()
	{
		return PlayerPrefs.GetString("playerKey", null);
	}
	
	public virtual void Finalise()
	{
	}
}

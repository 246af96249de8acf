using UnityEngine;

// One HTTP request of the client session: GET when built with a URL only, POST of the raw body otherwise.
public class MWWW
{
	WWW www;

	public MWWW(string url)
	{
		www = new WWW(url);
	}

	public MWWW(string url, byte[] postData)
	{
		www = new WWW(url, postData);
	}

	public bool isDone { get { return www.isDone; } }
	public string error { get { return www.error; } }
	public string text { get { return www.text; } }
	public byte[] bytes { get { return www.bytes; } }
	public int bytesDownloaded { get { return www.bytesDownloaded; } }
}

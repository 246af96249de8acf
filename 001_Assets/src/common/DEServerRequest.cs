/// <summary>
/// Wraps object data as a server request that can carry a response callback. FromData builds a new
/// request by assigning the six data fields from the source. The callback stays null until
/// SetResponseCallback stores one, and responseCallback only reads it.
/// </summary>
public class DEServerRequest : DEObjectData
{
	public delegate void ServerResponseCallback(DEObjectData responseData);
		
	private ServerResponseCallback _responseCallback;
	
	public DEServerRequest()
	{
	}
	
	public ServerResponseCallback responseCallback { get{ return _responseCallback; } }
	
	public void SetResponseCallback(ServerResponseCallback c)
	{
		_responseCallback = c;
	}
	
	public static DEServerRequest FromData(DEObjectData data)
	{
		DEServerRequest request = new DEServerRequest();
		request.strings = data.strings;
		request.ints = data.ints;
		request.floats = data.floats;
		request.longs = data.longs;
		request.dataDict = data.dataDict;
		request.byteArrays = data.byteArrays;
		return request;
	}
}

/*
 * Holds the shared pools, all created once in the static constructor. The list pool and the
 * byte-buffer pool clear each object as Get hands it out, so callers always start with an empty
 * one. The array pool has no such hook, so a reused array keeps its old contents.
 */
using System.Collections.Generic;

public static class DEObjectPools
{
	static DEObjectPool<List<byte>> _byteListPool;
	public static DEObjectPool<List<byte>> byteListPool  { get { return _byteListPool; } }

	static DEObjectPool<DEByteBuffer> _byteBufferPool;
	public static DEObjectPool<DEByteBuffer> byteBufferPool { get { return _byteBufferPool; } }
	
	static DEObjectArrayPool<KeyValuePair<int, string>> _intStringKeyPairArrayPool;
	public static DEObjectArrayPool<KeyValuePair<int, string>> intStringKeyPairArrayPool
	{
		get { return _intStringKeyPairArrayPool; }
	}

	static DEObjectPools()
	{
		_byteListPool = new DEObjectPool<List<byte>>((List<byte> l) => { l.Clear(); });
		_byteBufferPool = new DEObjectPool<DEByteBuffer>((DEByteBuffer b) => { b.Clear(); });

		_intStringKeyPairArrayPool = new DEObjectArrayPool<KeyValuePair<int, string>>();
	}


}

/*
 * Builds a byte stream in a pooled DEByteBuffer, using the layouts DEBufferReader reads back. Get
 * is the only way to create a writer: it takes a cleared buffer from DEObjectPools.byteBufferPool.
 * Release hands the buffer back and drops the reference, so a writer must not be used after
 * Release. Ints and longs are written most significant byte first on little-endian hosts, and
 * floats are always little-endian.
 */
using UnityEngine;
using System;
using System.Text;

public class DEBufferWriter {
	
	private DEBufferWriter() {

	}

	private DEByteBuffer buffer;
	
	public DEByteBuffer GetBuffer() {
		return buffer;
	}
	
	public static DEBufferWriter Get() {
		var o = new DEBufferWriter();
		o.buffer = DEObjectPools.byteBufferPool.Get();
		return o;
	}
	
	public static void Release(DEBufferWriter writer) {
		if ( writer != null ) {
			DEObjectPools.byteBufferPool.Release(writer.buffer);
			writer.buffer = null;
		}
	}
	
	//length of the UTF-8 string must be stored on 32-bit, signed integer
	/** length of the string is returned first, followed by all the UTF-8 characters */
	public void AddStringAsUTF8(string s) {
		// null is written as length -1, and an empty string as length 0 with no bytes after it;
		// ReadStringStoredAsUTF8 turns these back into null and string.Empty.
		if ( s != null ) {
			byte[] byteStr = System.Text.Encoding.UTF8.GetBytes(s);
			if ( byteStr != null ) {
				AddInt(byteStr.Length);
				for (int i = 0; i < byteStr.Length; ++i ) {
					buffer.Add(byteStr[i]);
				}
			}
			else {
				AddInt(0);
			}
		}
		else {
			AddInt(-1);
		}
	}
	
	//write 32-bit to buffer, most significant byte first on little-endian machines
	public void AddInt(int intValue) {
		if (BitConverter.IsLittleEndian) {
			// Example: 258 on a little-endian host gives bytes 00 00 01 02.
			buffer.Add((byte)(intValue	 >> 24));
			buffer.Add((byte)(intValue	 >> 16));
			buffer.Add((byte)(intValue	 >> 8));
			buffer.Add((byte)(intValue));
		}
		else//big endian
		{
			buffer.Add((byte)(intValue));
			buffer.Add((byte)(intValue	 >> 8));
			buffer.Add((byte)(intValue	 >> 16));
			buffer.Add((byte)(intValue	 >> 24));
		}
	}
	
	public void AddLong(long longValue) {
		if (BitConverter.IsLittleEndian) {
			buffer.Add((byte)(longValue	 >> 56));
			buffer.Add((byte)(longValue	 >> 48));
			buffer.Add((byte)(longValue	 >> 40));
			buffer.Add((byte)(longValue	 >> 32));
			
			buffer.Add((byte)(longValue	 >> 24));
			buffer.Add((byte)(longValue	 >> 16));
			buffer.Add((byte)(longValue	 >> 8));
			buffer.Add((byte)(longValue));
		}
		else {
			buffer.Add((byte)(longValue));
			buffer.Add((byte)(longValue	 >> 8));
			buffer.Add((byte)(longValue	 >> 16));
			buffer.Add((byte)(longValue	 >> 24));
			
			buffer.Add((byte)(longValue	 >> 32));
			buffer.Add((byte)(longValue >> 40));
			buffer.Add((byte)(longValue	 >> 48));
			buffer.Add((byte)(longValue	 >> 56));
		}
	}
	
	/// <summary>
	/// Scratch arrays shared by every writer instance; AddFloat copies the float's native bytes
	/// through them.
	/// </summary>
	private static byte[] floatBytes = new byte[4];
	private static float[] floatArray = new float[1];

	public void AddFloat(float floatValue) {
		floatArray[0] = floatValue;
		Buffer.BlockCopy(floatArray, 0, floatBytes, 0, floatBytes.Length);

		// Reversing on big-endian hosts makes the stored float little-endian everywhere.
		if (BitConverter.IsLittleEndian == false) {
			Array.Reverse(floatBytes);
		}
		for (int i = 0; i < floatBytes.Length; i++) {
			buffer.Add(floatBytes[i]);
		}
	}
	
	public void AddByte(byte b) {
		buffer.Add(b);
	}
	
	public byte[] GetBytes() {
		return buffer.ToArray();
	}
	
	public void AddStringAsUTF8_Legacy(string s) {
		if ( s != null ) {
			for (int i = 0; i < s.Length; i++) {
				// Only the low byte of each char is kept, so chars of 256 and above lose data,
				// which CanBeRepresentedAsUTF8_Legacy tests for. A zero char would also end the
				// string early when it is read back.
				buffer.Add((byte)(s[i]));
			}
		}
		// The terminator is written even for null, so null and an empty string both read back as
		// an empty string.
		buffer.Add((byte)0);
	}
	
	public void AddStringAsUnicode_Legacy(string s) {
		// Writes the byte length, two per char, followed by the UTF-16 code units in the host's
		// native byte order.
		byte[] ch = new byte[s.Length*2];
		Buffer.BlockCopy(s.ToCharArray(), 0, ch, 0, ch.Length);

		AddInt(ch.Length);// write the length of the string
		for (int i = 0; i < ch.Length; i++) {
			buffer.Add(ch[i]);
		}
	}
	
	public static bool CanBeRepresentedAsUTF8_Legacy(string s) {
		if (s != null) {
			for (int i = 0; i < s.Length; i++) {
				// Returns false at the first char above 255; a null string counts as
				// representable.
				if (((s[i])) >= 256 ) {
					return false;
				}
			}
		}
		return true;
	}
}

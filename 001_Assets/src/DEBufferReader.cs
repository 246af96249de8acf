/*
 * Reads values back from a byte array through one cursor, pos, which each Read call advances past
 * what it consumed. Values must therefore be read in the same order and types that DEBufferWriter
 * wrote them. Ints and longs are taken with the first byte as most significant on little-endian
 * hosts and as least significant on big-endian ones. Floats are always taken as little-endian
 * bytes. Strings come in three layouts: length-prefixed UTF-8, zero-terminated one-byte chars, and
 * length-prefixed raw UTF-16.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;

public class DEBufferReader {
	private int pos;
	private byte[] buffer;
	private byte[] _tmp4Bytes;
	/// <summary>
	/// Scratch list reused by ReadStringStoredAsUTF8_Legacy and cleared at the start of each call.
	/// </summary>
	private List<byte> stringBytes = new List<byte>();
	
	public DEBufferReader(byte[] buffer) {
		this.buffer = buffer;
		pos = 0;
	}
	
	/// <summary>
	/// Four-byte scratch array, created on first use and then reused by every big-endian ReadFloat.
	/// </summary>
	private byte[] tmp4Bytes {
		get {
			if (_tmp4Bytes != null) {
			 return _tmp4Bytes;
			}
			_tmp4Bytes = new byte[4];
			return _tmp4Bytes;
		}
	}
	
	public void ResetCursor() {
		pos = 0;
	}

	//length of the UTF-8 string must be stored on 32-bit, signed integer
	/** length of the string is returned first, followed by all the UTF-8 characters */
	public string ReadStringStoredAsUTF8() {
		int len = ReadInt();
		// The prefix counts bytes, not chars. A positive value decodes that many bytes, 0 gives
		// string.Empty and any negative value gives null, which matches the -1 that DEBufferWriter
		// writes for a null string.
		if ( len > 0 ) {
			string s = System.Text.Encoding.UTF8.GetString(buffer,pos,len);
			pos += len;
			return s;
		}
		if ( len == 0 ) {
			return string.Empty;
		}
		return null;
	}
	
	public string ReadStringStoredAsUTF8_Legacy()  {
		stringBytes.Clear();
		// Copies bytes up to the zero terminator or the end of the array, whichever comes first.
		while(pos < buffer.Length && buffer[pos] != 0) {
			stringBytes.Add(buffer[pos]);	
			pos++;
		}
		
		// Steps past the terminator so the next read starts after it.
		pos++;
		
		char[] chars = new char[stringBytes.Count];
		for (int i = 0; i < chars.Length; i++) {
			// Each byte becomes the char with the same code, so only chars below 256 survive a
			// round trip.
			chars[i] = (char) stringBytes[i];
		}
		return new string(chars);
	}
	
	public string ReadStringStoredAsUnicode_Legacy() {
		// The prefix counts bytes, two per char; Buffer.BlockCopy then reads them as chars in the
		// host's native byte order.
		int len = ReadInt();
		byte[] b = new byte[len];
		for(int i=0;i<b.Length;i++) {
			b[i] = buffer[pos++];
		}
		char[] ch = new char[b.Length/2];
		Buffer.BlockCopy(b, 0, ch, 0, b.Length);
		
		return new string(ch);
	}
	
	//read 32-bit signed int, most significant byte first on little-endian machines
	public int ReadInt() {
		int v = 0;
		// Example on a little-endian host: bytes 00 00 01 02 give 258.
		if ( BitConverter.IsLittleEndian ) {
			uint u = (uint) buffer[pos];
			uint z = (uint) buffer[pos + 1];
			uint y = (uint) buffer[pos + 2];
			uint x = (uint) buffer[pos + 3];
			u = (u << 24) | (z << 16) | (y << 8) | x;
			v = (int) u;
		}
		else {
			uint u = (uint) buffer[pos];
			uint z = (uint) buffer[pos + 1];
			uint y = (uint) buffer[pos + 2];
			uint x = (uint) buffer[pos + 3];
			u = u | (z << 8) | (y << 16) | (x << 24);
			v = (int) u;
		}
		pos += 4;
		return v;
	}
	
	public long ReadLong() {
		long v = 0;
		if ( BitConverter.IsLittleEndian ) {
			ulong u = (ulong)buffer[pos];
			ulong z = (ulong)buffer[pos + 1];
			ulong y = (ulong)buffer[pos + 2];
			ulong x = (ulong)buffer[pos + 3];
			ulong w = (ulong)buffer[pos + 4];
			ulong t = (ulong)buffer[pos + 5];
			ulong s = (ulong)buffer[pos + 6];
			ulong r = (ulong)buffer[pos + 7];
			u = (u << 56) | (z << 48) | (y << 40) | (x << 32) | (w << 24) | (t << 16) | (s << 8) | r;
			v = (long) u;
		}
		else {
			ulong u = (ulong)buffer[pos];
			ulong z = (ulong)buffer[pos + 1];
			ulong y = (ulong)buffer[pos + 2];
			ulong x = (ulong)buffer[pos + 3];
			ulong w = (ulong)buffer[pos + 4];
			ulong t = (ulong)buffer[pos + 5];
			ulong s = (ulong)buffer[pos + 6];
			ulong r = (ulong)buffer[pos + 7];
			u = u | (z << 8) | (y << 16) | (x << 24) | (w << 32) | (t << 40) | (s << 48) | (r << 56);
			v = (long) u;
		}
		pos += 8;
		return v;
	}
	
	public float ReadFloat() {
		float v;
		// Floats are stored little-endian on every host: big-endian hosts reverse the four bytes
		// before converting, and little-endian hosts convert in place.
		if (BitConverter.IsLittleEndian == false) {
			for (int i = 0; i < tmp4Bytes.Length; i++) {
				tmp4Bytes[i] = buffer[pos + i];
			}
			Array.Reverse(tmp4Bytes);
			v = BitConverter.ToSingle(tmp4Bytes, 0);
		}
		else {
			v = BitConverter.ToSingle(buffer, pos);
		}
		pos += 4;
		return v;
	}
	
	public byte ReadByte() {
		return buffer[pos++];
	}
}

using System.Collections.Generic;

public class DEByteBuffer {
	private List<byte> bytes = new List<byte>();

	/// <summary>
	/// Index the next Add writes to. Keep it to patch that byte later with SetByteAtPos.
	/// </summary>
	public int nextPos {
		get { return bytes.Count; }
	}

	public void Add(byte b) {
		bytes.Add(b);
	}

	public void SetByteAtPos(int pos, byte b) {
		bytes[pos] = b;
	}

	public void Clear() {
		bytes.Clear();
	}

	public byte[] ToArray() {
		return bytes.ToArray();
	}
}

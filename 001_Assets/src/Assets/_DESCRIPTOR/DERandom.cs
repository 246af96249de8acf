/// <summary>
/// Each read of nextUint advances two fixed-seed multiply-with-carry states, so every instance
/// yields the same sequence; next scales results to 0–1.
/// </summary>
public class DERandom
{
	uint m_w = 12346;
	uint m_z = 65432;

	public DERandom() { }
	
	public uint nextUint
	{
		get
		{
            m_z = 36969 * (m_z & 65535) + (m_z >> 16);
            m_w = 18000 * (m_w & 65535) + (m_w >> 16);

            return (m_z << 16) + m_w;  /* 32-bit result */
        }
	}
	
	public float next
	{
		get
		{
			uint uResult = nextUint;
			return (float)uResult / 4294967295.0f;
		}
	}
}

/*
 * Enums selecting a control type and a data width.
 */
namespace Intel.GALDETRO.Wrappers.XDPWrapper
{
	public enum ControlType
	{
		LegacyITP,
		IntelDAL
	}

	public enum DataSize
	{
		/// <summary>
		/// Each value equals its width in bytes.
		/// </summary>
		Byte	= 1,
		Word	= 2,
		Dword	= 4,
		Qword	= 8
	}
}

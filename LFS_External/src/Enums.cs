namespace LFS_External.InSim.Enums
{
	/// <summary>
	/// Subtypes of IS_TINY. A request (VER, SST, NCN, NPL, ...) needs a non-zero ReqI, and the
	/// host's replies carry the same ReqI.
	/// </summary>
	public enum Tiny : byte
	{
		TINY_NONE = 0,
		TINY_VER = 1,
		TINY_CLOSE = 2,
		TINY_PING = 3,
		TINY_REPLY = 4,
		TINY_VTC = 5,
		TINY_SCP = 6,
		TINY_SST = 7,
		TINY_GTH = 8,
		TINY_MPE = 9,
		TINY_ISM = 10,
		TINY_REN = 11,
		TINY_CLR = 12,
		TINY_NCN = 13,
		TINY_NPL = 14,
		TINY_RES = 15,
		TINY_NLP = 16,
		TINY_MCI = 17,
		TINY_REO = 18,
		TINY_RST = 19,
		TINY_AXI = 20,
		TINY_AXC = 21
	}

	/// <summary>
	/// Subtypes of IS_BFN. USER_CLEAR and REQUEST come from the host when the user presses
	/// Shift+I.
	/// </summary>
	public enum BtnFunc : byte
	{
		BFN_DEL_BTN = 0,
		BFN_CLEAR = 1,
		BFN_USER_CLEAR = 2,
		BFN_REQUEST = 3
	}
}

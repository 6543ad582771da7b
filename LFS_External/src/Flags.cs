using System;

namespace LFS_External.InSim.Flags
{
	/// <summary>
	/// Options sent in IS_ISI.
	/// </summary>
	[Flags]
	public enum InSimFlags : ushort
	{
		ISF_RES_0 = 1,
		ISF_RES_1 = 2,
		ISF_LOCAL = 4,
		ISF_MSO_COLS = 8,
		ISF_NLP = 16,
		ISF_MCI = 32
	}

	/// <summary>
	/// The BStyle byte of IS_BTN: colour bits C1, C2 and C4, then click, light, dark and alignment.
	/// </summary>
	[Flags]
	public enum ButtonStyles : byte
	{
		ISB_C1 = 1,
		ISB_C2 = 2,
		ISB_C4 = 4,
		ISB_CLICK = 8,
		ISB_LIGHT = 16,
		ISB_DARK = 32,
		ISB_LEFT = 64,
		ISB_RIGHT = 128
	}

	/// <summary>
	/// The Flags word of IS_STA.
	/// </summary>
	[Flags]
	public enum StateFlags : ushort
	{
		ISS_GAME = 1,
		ISS_REPLAY = 2,
		ISS_PAUSED = 4,
		ISS_SHIFTU = 8,
		ISS_SHIFTU_HIGH = 16,
		ISS_SHIFTU_FOLLOW = 32,
		ISS_SHIFTU_NO_OPT = 64,
		ISS_SHOW_2D = 128,
		ISS_FRONT_END = 256,
		ISS_MULTI = 512,
		ISS_MPSPEEDUP = 1024,
		ISS_WINDOWED = 2048,
		ISS_SOUND_MUTE = 4096,
		ISS_VIEW_OVERRIDE = 8192,
		ISS_VISIBLE = 16384
	}
}

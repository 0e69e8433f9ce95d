/*
 * Flag values for report text, block, cell and row styles; each member holds one distinct bit, so
 * styles combine with bitwise OR.
 */
using System;

namespace GWCommonNET
{
	[Flags]
	public enum HReportStyles
	{
		none				= 0x00000000,
		/// <summary>
		/// Bit 0x1 is not assigned; flags start at 0x2.
		/// </summary>
		text_b				= 0x00000002,
		text_i				= 0x00000004,
		text_highlight		= 0x00000008,
		text_error			= 0x00000010,
		text_small			= 0x00000020,
		text_smaller		= 0x00000040,
		text_large			= 0x00000080,
		text_larger			= 0x00000100,
		block_highlight		= 0x00000200,
		cell_right			= 0x00000400,
		cell_center			= 0x00000800,
		cell_nowrap			= 0x00001000,
		cell_money			= 0x00002000,
		row1				= 0x00004000,
		row2				= 0x00008000,
		rowz				= 0x00010000,
		cell_label			= 0x00020000,
		cell_value			= 0x00040000,
		cell_multi_value	= 0x00080000,
	}
}

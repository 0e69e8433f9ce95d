/*
 * Non-flag cell kinds for report tables; td, valued 0, is the default.
 */
namespace GWCommonNET
{
	public enum HReportTableCellTypes
	{
		td	= 0,
		th	= 1,
	}
}

/*
 * Vertical alignment choices for report table rows; predef, valued 0, is the default.
 */
namespace GWCommonNET
{
	public enum HReportTableRowVAlign
	{
		predef	= 0,
		top		= 1,
		middle	= 2,
		bottom	= 3,
		baseline= 4,
	}
}

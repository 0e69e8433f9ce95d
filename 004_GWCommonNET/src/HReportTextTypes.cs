/*
 * Non-flag kinds of report text; none, valued 0, is the default.
 */
namespace GWCommonNET
{
	public enum HReportTextTypes
	{
		none	= 0,
		span	= 1,
		li		= 2,
		raw		= 3,
	}
}

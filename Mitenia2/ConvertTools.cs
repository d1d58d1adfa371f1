/*
 * Formats a DateTime as month/day/year hour:minute:second.millis with no padding except
 * milliseconds, so 45 ms becomes ".045" while minute 7 stays "7".
 */
using System;

namespace Mitenia2
{
	/// <summary>
	/// Summary description for ConvertTools.
	/// </summary>
	public class ConvertTools
	{
		public ConvertTools()
		{}

		public static string DateTime2SQL(DateTime dt)
		{
			return dt.Month.ToString() + "/" + dt.Day.ToString() + "/" + dt.Year.ToString() + " " + dt.Hour.ToString() + ':' + dt.Minute.ToString() + ':' + dt.Second.ToString() + '.' + dt.Millisecond.ToString().PadLeft(3, '0');
		}
	}
}

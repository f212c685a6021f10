/*
 * Orders "priority;recordid" strings by the integer before the first ';', ascending and ignoring
 * the ID, so EnumCCRules can sort rules by priority. The final return is never reached, because
 * one of the three integer comparisons always holds.
 */
using System;
using System.Collections;

namespace Configuration
{
	public class ContentCheckingSorter : System.Collections.IComparer
	{
		public int Compare(Object x, Object y)
		{
			if (Convert.ToInt32(x.ToString().Split(Convert.ToChar(";"))[0]) < Convert.ToInt32(y.ToString().Split(Convert.ToChar(";"))[0]))
			{
				return -1;
			}
			else if (Convert.ToInt32(x.ToString().Split(Convert.ToChar(";"))[0]) == Convert.ToInt32(y.ToString().Split(Convert.ToChar(";"))[0]))
			{
				return 0;
			}
			else if (Convert.ToInt32(x.ToString().Split(Convert.ToChar(";"))[0]) > Convert.ToInt32(y.ToString().Split(Convert.ToChar(";"))[0]))
			{
				return 1;
			}
			return Int32.MaxValue;
		}

	}
}

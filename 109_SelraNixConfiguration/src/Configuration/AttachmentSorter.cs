/*
 * Orders "priority;recordid" strings by the integer before the first semicolon, ascending, so
 * EnumACRules lists rules lowest priority first.
 */
using System;
using System.Collections;
namespace Configuration
{
	/// <summary>
	/// Summary description for AttachmentSorter.
	/// </summary>
	public class AttachmentSorter:IComparer
	{
		public  int Compare(object x, object y)
		{
			// For example, "2;a" sorts before "10;b", because the values compare as numbers, not
			// as text.
			if( Convert.ToInt32(x.ToString().Split(';')[0])<Convert.ToInt32(y.ToString().Split(';')[0]))
				return -1;
			else if(Convert.ToInt32(x.ToString().Split(';')[0])== Convert.ToInt32(y.ToString().Split(';')[0]))
				return 0;
			else if( Convert.ToInt32(x.ToString().Split(';')[0])>Convert.ToInt32(y.ToString().Split(';')[0]))
				return 1;
			return Int32.MaxValue;
		}

	}
}

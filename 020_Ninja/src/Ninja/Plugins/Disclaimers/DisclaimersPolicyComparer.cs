/*
 * Orders disclaimer policies by ascending ID. Both arguments must be DisclaimersPolicy, otherwise
 * the cast throws InvalidCastException.
 */
using System;
using System.Collections;

namespace Ninja.Plugins.Disclaimers
{
	/// <summary>
	/// Summary description for DisclaimersPolicyComparer.
	/// </summary>
	public class DisclaimersPolicyComparer: IComparer
	{
		public int Compare(Object O1, Object O2)
		{
			int x = ((DisclaimersPolicy)O1).ID;
			int y = ((DisclaimersPolicy)O2).ID;

			if(x < y)
				return -1;
			else if(x > y)
				return 1;
			else
				return 0;
		}
	}
}

/*
 * Exceptions the argument parser raises: a base type that takes either a plain message or a
 * string.Format pattern, and two subclasses with fixed messages, one of which keeps the rejected
 * switch name for callers.
 */
using System;

namespace mesadmin
{
	public class ArgumentParserException : Exception
	{
		public ArgumentParserException(string message) : base(message)
		{
		}

		public ArgumentParserException( string fmt, params object[] args)
			: base(string.Format(fmt, args))
		{			

		}
	}




	public class SwitchNotSpecifiedException : ArgumentParserException
	{

		public SwitchNotSpecifiedException() : base("No switch was specified in the argument list")
		{

		}
	}

	public class InvalidSwitchException : ArgumentParserException
	{
		string _switch;

		public InvalidSwitchException(string switchName) : base( "Switch not supported [{0}]", switchName)
		{
			_switch = switchName;
		}

		public string Switch
		{
			get { return _switch; }
		}


	}        	

}

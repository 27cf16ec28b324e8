/*
 * Defines two exception types that carry either the caller's message or, when built without
 * arguments, a fixed default message naming the type.
 */
using System;

namespace CynoVio.Util
{
	public class DCDSException : System.Exception
	{
		public DCDSException()
			: base("DCDSException: Unknown Error")
		{
		}
		
		public DCDSException(string message)
			: base(message) 
		{
		}
	}

	public class InvalidRegistryException : System.Exception
	{
		public InvalidRegistryException()
			:base("InvalidRegistryException: Unknown Error")
		{
		}

		public InvalidRegistryException(string message)
			: base(message)
		{
		}
	}
}

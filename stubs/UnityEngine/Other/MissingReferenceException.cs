// Stand-in for Unity's UnityEngine.MissingReferenceException (thrown when a destroyed or missing object is used).
using System;

namespace UnityEngine
{
	public class MissingReferenceException : Exception
	{
		public MissingReferenceException()
		{
		}

		public MissingReferenceException(string message)
			: base(message)
		{
		}
	}
}

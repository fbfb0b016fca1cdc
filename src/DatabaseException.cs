/*
 * Exception type that wraps an inner exception with a message.
 */
using System;

[assembly: CLSCompliant(true)]
namespace DatabaseHandler
{
	public class DatabaseException : Exception
	{
		public DatabaseException(string message, Exception inner) : base(message, inner) { }
	}
}

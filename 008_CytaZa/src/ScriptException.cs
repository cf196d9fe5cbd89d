using System;

namespace CytaZa
{
	/// <summary>
	/// A class for storing exceptions that occur during the execution of a CytaZa script.
	/// </summary>
	public class ScriptException : Exception
	{
		/// <summary>
		/// Internal constructors mean only this library creates these exceptions.
		/// </summary>
		internal ScriptException(string message) : base(message)
		{
		}
		
		internal ScriptException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}

using System;
using UnityEngine;

namespace CytaZa {
	/// <summary>
	/// Calm specific exception that is triggered when a code node
	/// encounters an error.
	/// </summary>
	public class OverthrowException : Exception {
		/// <summary>
		/// Carries an error raised inside a code node.
		/// </summary>
		public OverthrowException(string message) : base(message) { }
		public OverthrowException(string message, Exception innerException) :
			base(message, innerException) { }
	}
}

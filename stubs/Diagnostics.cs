// Stand-in for the maker's Sage.Diagnostics library: argument validation and event logging,
// written from the calls that tsShellTasks makes.
using System;
using System.Diagnostics;

namespace Sage.Diagnostics
{
	/// <summary>
	/// The kind of a logged message.
	/// </summary>
	public enum MessageType
	{
		/// <summary>An informational message.</summary>
		Information,
		/// <summary>A warning.</summary>
		Warning
	}

	/// <summary>
	/// Validates arguments, throwing the exception that names the argument.
	/// </summary>
	public static class ArgumentValidator
	{
		/// <summary>
		/// Throws ArgumentNullException when the reference is null.
		/// </summary>
		public static void ValidateNonNullReference(object reference, string argumentName, string source)
		{
			if (reference == null)
			{
				throw new ArgumentNullException(argumentName, string.Format("{0}: null {1}", source, argumentName));
			}
		}

		/// <summary>
		/// Throws ArgumentNullException for a null string and ArgumentException for an empty one.
		/// </summary>
		public static void ValidateNonEmptyString(string value, string argumentName, string source)
		{
			ValidateNonNullReference(value, argumentName, source);
			if (value.Length == 0)
			{
				throw new ArgumentException(string.Format("{0}: empty {1}", source, argumentName), argumentName);
			}
		}

		/// <summary>
		/// Throws ArgumentOutOfRangeException when the string is longer than maxLength.
		/// </summary>
		public static void ValidateMaxStringLength(string value, string argumentName, string source, int maxLength)
		{
			if (value != null && value.Length > maxLength)
			{
				throw new ArgumentOutOfRangeException(argumentName, value.Length,
					string.Format("{0}: {1} is longer than {2} characters", source, argumentName, maxLength));
			}
		}
	}

	/// <summary>
	/// Writes messages to the trace.
	/// </summary>
	public static class EventLogger
	{
		/// <summary>
		/// Writes a message from a source to the trace.
		/// </summary>
		public static void WriteMessage(string source, string message, MessageType type)
		{
			Trace.WriteLine(string.Format("{0}: {1}", type, message), source);
		}
	}
}

using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Peak.Can.Basic;

namespace Evvovik.DentalUnitControl.Pcan
{
	/// <summary>
	/// An exception that can translate a PCAN error code into text.
	/// </summary>
	[SuppressMessage("Microsoft.Design", "CA1032:ImplementStandardExceptionConstructors")]
	[Serializable]
	public class ErrorCodeException : Exception
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ErrorCodeException" /> class.
		/// </summary>
		/// <param name="returnCode">The error code.</param>
		public ErrorCodeException(int returnCode)
			: this(returnCode, GetMessage(returnCode))
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ErrorCodeException" /> class.
		/// </summary>
		/// <param name="returnCode">The error code.</param>
		/// <param name="inner">The inner exception.</param>
		public ErrorCodeException(int returnCode, Exception inner)
			: this(returnCode, GetMessage(returnCode), inner)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ErrorCodeException" /> class.
		/// </summary>
		/// <param name="returnCode">The error code.</param>
		/// <param name="message">The exception message.</param>
		public ErrorCodeException(int returnCode, string message)
			: base(message)
		{
			ErrorCode = returnCode;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ErrorCodeException" /> class.
		/// </summary>
		/// <param name="returnCode">The error code.</param>
		/// <param name="message">The exception message.</param>
		/// <param name="inner">The inner exception.</param>
		public ErrorCodeException(int returnCode, string message, Exception inner)
			: base(message, inner)
		{
			ErrorCode = returnCode;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ErrorCodeException" /> class.
		/// </summary>
		/// <param name="info">Serialization info</param>
		/// <param name="context">Streaming context</param>
		protected ErrorCodeException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// The error code that was returned by the PCAN driver.
		/// </summary>
		public int ErrorCode { get; private set; }

		/// <summary>
		/// Used for display purpose only.
		/// </summary>
		/// <returns>Formatted error code + Message</returns>
		public override string ToString()
		{
			// The code is printed in upper-case hex without padding. For example, 4096 gives
			// "0x1000: ", followed by the base text with type, message and stack trace.
			return "0x" + ErrorCode.ToString("X") + ": " + base.ToString();
		}

		/// <summary>
		/// Converts a PCAN error code into text.
		/// </summary>
		/// <param name="returnCode">The error code.</param>
		/// <returns>A text for the error code.</returns>
		public static string GetMessage(int returnCode)
		{
			try
			{
				var sb = new System.Text.StringBuilder(256);
				// The cast goes through uint, so negative codes keep their bit pattern instead of
				// failing. For example, -1 becomes 0xFFFFFFFF.
				PCANBasic.GetErrorText((TPCANStatus)(uint)returnCode, 0, sb);
				return sb.ToString();
			}
			catch
			{
				// Any exception from the driver call yields this fixed text. Building the message
				// therefore never throws from inside the constructor chain.
				return "PCAN Error";
			}
		}
	}
}

using System;
using System.Runtime.Serialization;

namespace FolderCryptLib
{
	/// <summary>
	/// The private serialization constructor below lets the exception cross serialization
	/// boundaries.
	/// </summary>
	[Serializable]
	public sealed class FolderCryptException : Exception
	{
		/// <summary>
		/// Initialize a new instance of the FolderCryptException class
		/// with a specific error message that describes the current exception.
		/// </summary>
		public FolderCryptException() : base("FolderCrypt General Exception")
		{}
		/// <summary>
		/// Initialize a new instance of the FolderCryptException class
		/// with a specific error message that describes the current exception.
		/// </summary>
		/// <param name="message">A String message about the exception.</param>
		public FolderCryptException(string message) : base(message)
		{}
		/// <summary>
		/// Initialize a new instance of the FolderCryptException class
		/// with a specific error message that describes the current exception.
		/// </summary>
		/// <param name="message">A String message about the exception.</param>
		/// <param name="innerException">The original exception</param>
		public FolderCryptException(string message, Exception innerException) : base (message, innerException)
		{
		}
		
		/// <summary>
		/// Needed by the runtime formatter to rebuild the exception when it is deserialized.
		/// </summary>
		private FolderCryptException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}

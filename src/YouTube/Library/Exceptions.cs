/*
 * Defines two exception types for failures to get a video id and an embed code. Each has the usual
 * four constructors: parameterless, message, message with inner exception, and a protected one
 * taking serialization data.
 */
using System;
using System.Runtime.Serialization;

namespace YouTube.Library
{
	/// <summary>
	/// The message and inner-exception constructors pass straight to Exception, so Message and
	/// InnerException hold what the caller gave.
	/// </summary>
	public class GetVideoIdFailedException : Exception
	{
		public GetVideoIdFailedException()
		{
		}

		public GetVideoIdFailedException(string message) : base(message)
		{
		}

		public GetVideoIdFailedException(string message, Exception inner) : base(message, inner)
		{
		}

		protected GetVideoIdFailedException(SerializationInfo info, StreamingContext context)
		{
		}
	}

	public class GetEmbedCodeFailedException : Exception
	{
		public GetEmbedCodeFailedException()
		{
		}

		public GetEmbedCodeFailedException(string message) : base(message)
		{
		}

		public GetEmbedCodeFailedException(string message, Exception inner) : base(message, inner)
		{
		}

		protected GetEmbedCodeFailedException(SerializationInfo info, StreamingContext context)
		{
		}
	}
}

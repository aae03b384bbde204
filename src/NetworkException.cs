/*
 * Sealed exception type for network failures, with or without a message.
 */
using System;

public sealed class NetworkException : Exception
{

	public NetworkException() : base()
	{

	}
	public NetworkException(string message): base(message)
	{

	}
}

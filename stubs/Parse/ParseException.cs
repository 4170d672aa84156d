// Stands in for the hosted backend SDK (Parse): the error a failed backend call ends with.
using System;

namespace Parse
{
	public class ParseException : Exception
	{
		public enum ErrorCode
		{
			ObjectNotFound = 101,
			ScriptFailed = 141,
			UsernameMissing = 200,
			PasswordMissing = 201,
			UsernameTaken = 202,
			EmailTaken = 203,
			EmailNotFound = 205,
			SessionMissing = 206,
			InvalidSessionToken = 209
		}

		public ParseException(ErrorCode code, string message) : base(message)
		{
			Code = code;
		}

		public ErrorCode Code { get; private set; }
	}
}

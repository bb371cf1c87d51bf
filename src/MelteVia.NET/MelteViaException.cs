/*
 * Exception that carries the native Error and uses its Message as the exception message.
 */
using System;

namespace MelteVia.NET {

	public sealed class MelteViaException : Exception {

		public MelteViaException(Error error) : base(error.Message) {
			Error = error;
		}

		public Error Error { get; private set; }

	}

}

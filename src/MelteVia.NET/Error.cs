/*
 * Plain value pairing an error's type with its message and numeric code.
 */
namespace MelteVia.NET {
	public struct Error {

		public ErrorType ErrorType { get; set; }

		public string Message { get; set; }

		public int Code { get; set; }

	}

}

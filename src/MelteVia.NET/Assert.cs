/*
 * Throws MelteViaException with the native last error whenever a call returns false.
 */
namespace MelteVia.NET {

	static class Assert {
		internal static void Succeeded(bool result) {
			if(!result) throw new MelteViaException(MelteViaApi.GetLastError());
		}
	}

}

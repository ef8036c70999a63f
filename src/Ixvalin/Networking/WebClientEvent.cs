/*
 * Declares two obsolete delegate types, one that takes a WebRequest and one that takes a
 * WebResponse.
 */
using System.Net;

namespace Ixvalin.Networking
{
	[System.Obsolete]
	public delegate void WebClientRequestDelegate (WebRequest request);

	[System.Obsolete]
	public delegate void WebClientResponseDelegate (WebResponse response);
}

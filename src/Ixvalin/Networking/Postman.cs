/*
 * Holds a set of HTTP headers that is created with each instance and never replaced.
 */
using System.Net;

namespace Ixvalin.Networking {
    public sealed class Postman {
        public readonly WebHeaderCollection headers = new WebHeaderCollection();
    }
}

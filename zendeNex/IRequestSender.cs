/*
 * Sends an sc message over HTTP to a URL, optionally with extra headers, returning the response.
 */
using System.Net;

namespace zendeNex {
    public interface IRequestSender {
        HttpWebResponse SendHttpMessage(sc theMessage, string theUrl);
        HttpWebResponse SendHttpMessage(sc theMessage, string theUrl, WebHeaderCollection theHeaders);
    }
}

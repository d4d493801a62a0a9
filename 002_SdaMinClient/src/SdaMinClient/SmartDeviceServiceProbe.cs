using System.Globalization;

namespace SdaMinClient
{
    /// <summary>
    /// Udp probe message sent by a client looking for a service.
    /// </summary>
    public class SmartDeviceServiceProbe
    {
        /// <summary>
        /// Gets or sets the client host name.
        /// </summary>
        /// <value>The client host.</value>
        public string ClientHost { get; set; }
        /// <summary>
        /// Gets or sets the request.
        /// </summary>
        /// <value>The request.</value>
        public string Request { get; set; }

        /// <summary>
        /// Converts to form encoded string - explicit function due to cross-platform decoding.
        /// </summary>
        /// <returns>string.</returns>
        public string ToFormEncoded()
        {
            // Values are inserted without escaping. ClientHost "PC1" with Request "SDAProbe" gives
            // "ClientHost=PC1&Request=SDAProbe".
            return string.Format(CultureInfo.InvariantCulture, "ClientHost={0}&Request={1}", ClientHost, Request);
        }
    }
}

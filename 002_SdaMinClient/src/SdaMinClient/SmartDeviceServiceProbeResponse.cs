using System;
using System.Diagnostics.CodeAnalysis;

namespace SdaMinClient
{
    /// <summary>
    /// UDP message response to client's probe.
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes")]
    public class SmartDeviceServiceProbeResponse
    {
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="SmartDeviceServiceProbeResponse"/> is valid.
        /// </summary>
        /// <value><c>true</c> if valid; otherwise, <c>false</c>.</value>
        public bool IsValid { get; set; }

        /// <summary>
        /// Gets or sets the server host.
        /// </summary>
        /// <value>The server host.</value>
        public string ServerHost { get; set; }
        /// <summary>
        /// Gets or sets the server port.
        /// </summary>
        /// <value>The server port.</value>
        public string ServerPort { get; set; }
        /// <summary>
        /// Gets or sets the type of the server.
        /// </summary>
        /// <value>The type of the server.</value>
        public string ServerType { get; set; }

        /// <summary>
        /// Form decodes the response.
        /// </summary>
        /// <param name="response">The response.</param>
        public SmartDeviceServiceProbeResponse(string response)
        {
            // Null or empty input leaves IsValid false and all fields null.
            if (string.IsNullOrEmpty(response))
            {
                return;
            }

            var fields = response.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var field in fields)
            {
                // Empty parts are dropped, so "ServerHost=" has one part and is skipped. For
                // "a=b=c" only "b" is kept as the value.
                var pair = field.Split(new[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                if (pair.Length < 2)
                {
                    continue;
                }

                // Keys match case-insensitively, and a key seen twice keeps its last value.
                if (pair[0].Equals("ServerHost", StringComparison.OrdinalIgnoreCase))
                {
                    ServerHost = pair[1];
                    // One recognized key is enough for IsValid, so host and port may still be
                    // missing; callers check them separately.
                    IsValid = true;
                }
                else if (pair[0].Equals("ServerPort", StringComparison.OrdinalIgnoreCase))
                {
                    ServerPort = pair[1];
                    IsValid = true;
                }
                else if (pair[0].Equals("ServerType", StringComparison.OrdinalIgnoreCase))
                {
                    ServerType = pair[1];
                    IsValid = true;
                }
            }
        }
    }
}

namespace Configuration.Settings
{
    /// <summary>
    /// Defines available protocols that we want to use for http/https connections from the server side.
    /// </summary>
    public enum HttpProtocolsSettings
    {
        /// <summary>
        /// Http1 disabled and Http2 disabled and Http3 disabled.
        /// </summary>
        None = 0x00,

        /// <summary>
        /// Http1 enabled.
        /// </summary>
        Http1 = 0x01,

        /// <summary>
        /// Http2 enabled.
        /// </summary>
        Http2 = 0x02,

        /// <summary>
        /// Http1 enabled and Http2 enabled.
        /// </summary>
        Http1AndHttp2 = Http1 | Http2,

        /// <summary>
        /// Http3 enabled.
        /// </summary>
        Http3 = 0x04,

        /// <summary>
        /// Http1 enabled and Http2 enabled and Http3 enabled.
        /// </summary>
        Http1AndHttp2AndHttp3 = Http1 | Http2 | Http3,
    }
}

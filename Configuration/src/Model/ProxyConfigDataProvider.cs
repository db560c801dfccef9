/*
 * Holds default web proxy settings; BypassList is null when its section is absent.
 */
using System;

namespace Configuration.Model
{
    public class ProxyConfigDataProvider : IProxyConfigDataProvider
    {
        public bool UseDefaultWebProxySettings { get; set; }

        public string[] BypassList { get; set; }

        public bool BypassOnLocal { get; set; }

        /// <summary>
        /// Null when the key is absent or unparsable.
        /// </summary>
        public Uri ProxyAddress { get; set; }
    }
}

/*
 * Pairs a storage base URL with its SAS token string, and declares a read or write token kind.
 */
using System;

namespace SyviZa.Azure {
    public enum SasTokenType {
        Read,
        Write
    }
    public class AzureFileToken {
        public Uri BaseUrl { get; set; }
        public string SasToken { get; set; }
    }
}

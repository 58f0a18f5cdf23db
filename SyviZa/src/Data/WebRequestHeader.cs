/*
 * Name and value of one extra HTTP header sent with a request.
 */
namespace SyviZa.Data {
    public struct WebRequestHeader {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}

/*
 * Pairs a field name with its error message in API response envelopes.
 */
namespace SyviZa.Data
{
    public struct ValidationError
    {
        public string Field { get; set; }
        public string Error { get; set; }
    }

}

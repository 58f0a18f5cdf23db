/*
 * Generic HTTP contract with GET, POST, DELETE and PATCH, each returning a value of the caller's
 * chosen type, plus async twins. The web token defaults to an empty string.
 */
using System.Threading.Tasks;
using SyviZa.Data;

namespace SyviZa {
    internal interface IWebRequests {
        T Get<T> (string url, string webToken = "");
        /// <summary>
        /// Only GET has a header-array overload, and that form matches the call ApplicationsAPI
        /// makes with its client-id header.
        /// </summary>
        T Get<T> (string url, WebRequestHeader[] headers, string webToken = "");
        O Post<I, O> (string url, I data, string webToken = "");
        T Delete<T> (string url, string webToken = "");
        O Patch<I, O> (string url, I data, string webToken = "");
        Task<T> GetAsync<T> (string url, string webToken = "");
        Task<T> GetAsync<T> (string url, WebRequestHeader[] headers, string webToken = "");
        Task<O> PostAsync<I, O> (string url, I data, string webToken = "");
        Task<T> DeleteAsync<T> (string url, string webToken = "");
        Task<O> PatchAsync<I, O> (string url, I data, string webToken = "");
    }
}

/*
 * Identifies an account by email alone; events use it for co-hosts and participants.
 */
using Newtonsoft.Json;

namespace SyviZa.Data {
    public struct Account {
        public string Email;
    }
}

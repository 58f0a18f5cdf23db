/*
 * Credentials that UsersAPI posts as JSON to the login endpoint.
 */
namespace SyviZa.Users.Data
{
    public struct Login
    {
        public string Email { get; set; }
        public string Password { get; set; }
    }
}

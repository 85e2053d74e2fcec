/*
 * A username and password pair with lower-case property names.
 */
namespace QuabeRio.Models
{
    public class LoginRequest
    {
        public string username { get; set; }
        public string password { get; set; }
    }
}

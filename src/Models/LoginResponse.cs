/*
 * A success flag, a token string and a Usuario record.
 */
namespace QuabeRio.Models
{
    public class LoginResponse
    {
        public bool success { get; set; }
        public string token { get; set; }
        public Usuario usuario { get; set; }
    }
}

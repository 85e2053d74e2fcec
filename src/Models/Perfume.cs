/*
 * Wraps one string, Nome, and nothing else.
 */
namespace QuabeRio.Models
{
    public class Perfume
    {
        public string Nome { get; set; }
    }
}

/*
 * Wraps a single boolean success flag named sucesso.
 */
namespace QuabeRio.Models
{
    public class Operacao
    {
        public bool sucesso { get; set; }
    }
}

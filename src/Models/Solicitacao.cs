/*
 * A request with a type code, name, description, reference id and user id.
 */
namespace QuabeRio.Models
{
    public class Solicitacao
    {
        public int Tipo { get; set; }
        public string Nome { get; set; }
        public string Descricao { get; set; }
        public int ReferenciaId { get; set; }
        public int UsuarioId { get; set; }
    }
}

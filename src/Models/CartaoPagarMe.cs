/*
 * A stored card's id, description, brand, CPF, image and owner id, with no card number.
 */
namespace QuabeRio.Models
{
    public class CartaoPagarMe
    {
        public int Id { get; set; }
        public string Descricao { get; set; }
        public string Bandeira { get; set; }
        public string Cpf { get; set; }
        public string Imagem { get; set; }
        public int UsuarioId { get; set; }
    }
}

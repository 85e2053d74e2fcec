/*
 * A bookable service: name, description, image, price and type, the dates its package books, and
 * its Semana of weekdays and length.
 */
namespace QuabeRio.Models
{
    public class Servico
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public string Descricao { get; set; }
        public string UrlImagem { get; set; }
        public decimal Valor { get; set; }
        public int TipoServico { get; set; }
        /// <summary>
        /// How many dates the package books (1, 2 or 4).
        /// </summary>
        public int Quantidade { get; set; }

        public Semana Semana { get; set; }
    }
}

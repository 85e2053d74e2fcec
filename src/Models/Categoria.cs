/*
 * A named category with description and image URL, holding its services in Servico.
 */
using System.Collections.Generic;

namespace QuabeRio.Models
{
    public class Categoria
    {
        public string Nome { get; set; }
        public string Descricao { get; set; }
        public string UrlImagem { get; set; }

        public List<Servico> Servico { get; set; }
    }
}

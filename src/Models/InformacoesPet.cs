/*
 * Lists of breeds and of colour, weight and allergy strings, tagged with a reference id.
 */
using System.Collections.Generic;

namespace QuabeRio.Models
{
    public class InformacoesPet
    {
        public int ReferenciaId { get; set; }
        public List<Raca> Racas { get; set; }
        public List<string> Cores { get; set; }
        public List<string> Pesos { get; set; }
        public List<string> Alergias { get; set; }
    }
}

/*
 * A pet record: type, gender, name, birth date, breed id and name, colour, weight and allergy. It
 * also holds integer aggressiveness and Enquadramento codes, an image, and owner and reference
 * ids. PreferenciaPet stays null until set.
 */
using System;

namespace QuabeRio.Models
{
    public class Pet
    {
        public int Id { get; set; }
        public int TipoPet { get; set; }
        public string Genero { get; set; }
        public string Nome { get; set; }
        public DateTime DataNascimento { get; set; }
        public int RacaId { get; set; }
        public string RacaNome { get; set; }
        public string Cor { get; set; }
        public string Peso { get; set; }
        public string Alergia { get; set; }
        public int Agressivo { get; set; }
        public int Enquadramento { get; set; }
        public string Imagem { get; set; }
        public int ReferenciaId { get; set; }
        public int UsuarioId { get; set; }

        public PreferenciaPet PreferenciaPet { get; set; }
    }
}

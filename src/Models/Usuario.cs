/*
 * An account with name, CPF, a nullable birth date, phone numbers, a CEP-based address split into
 * street, number, complement, district, city and state, notes, and the login e-mail and password.
 * Integers hold the account type, purchase permission, an active card, finished sign-up and a
 * maximum distance. TermoAceito records the terms, and Pet starts as an empty list.
 */
using System;
using System.Collections.Generic;

namespace QuabeRio.Models
{
    public class Usuario
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public string Cpf { get; set; }
        public DateTime? DataNascimento { get; set; }
        public string Telefone { get; set; }
        public string Celular { get; set; }
        public string Cep { get; set; }
        public string Rua { get; set; }
        public string NumeroCasa { get; set; }
        public string Complemento { get; set; }
        public string Bairro { get; set; }
        public string Cidade { get; set; }
        public string Uf { get; set; }
        public string Observacao { get; set; }
        public string Email { get; set; }
        public string Senha { get; set; }
        public int TipoConta { get; set; }
        public int CompraPermitida { get; set; }
        public int PossuiCartaoAtivo { get; set; }
        public int CadastroConcluido { get; set; }
        public int DistanciaMaxima { get; set; }
        public int ReferenciaId { get; set; }
        public bool TermoAceito { get; set; }

        public List<Pet> Pet { get; set; } = new List<Pet>();
    }
}

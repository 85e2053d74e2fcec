/*
 * A new start and end date for a booking id and its service type.
 */
using System;

namespace QuabeRio.Models
{
    public class Reagendamento
    {
        public int Id { get; set; }
        public int TipoServico { get; set; }
        public DateTime DataInicial { get; set; }
        public DateTime DataFinal { get; set; }
    }
}

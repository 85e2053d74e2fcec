using System;
using System.Collections.Generic;

namespace QuabeRio.Models
{
    /// <summary>
    /// Asks for the free start times of a day; Existentes are busy intervals in minutes since
    /// midnight.
    /// </summary>
    public class Horarios
    {
        public DateTime DataServico { get; set; }
        public int Periodo { get; set; }
        public int TipoServico { get; set; }

        public List<HorariosExistentes> Existentes { get; set; } = new List<HorariosExistentes>();

        public class HorariosExistentes
        {
            public double Inicial { get; set; }
            public double Final { get; set; }
        }
    }
}

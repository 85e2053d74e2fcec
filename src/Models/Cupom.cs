using System;

namespace QuabeRio.Models
{
    public class Cupom
    {
        public string Codigo { get; set; }
        /// <summary>
        /// 0 is invalid; TipoCupom 0 takes Desconto in reais, 1 in percent.
        /// </summary>
        public int Valido { get; set; }
        public DateTime DataValidade { get; set; }
        public int Quantidade { get; set; }
        public string Cpf { get; set; }
        public int TipoCupom { get; set; }
        public decimal Desconto { get; set; }
    }
}

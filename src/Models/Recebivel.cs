using System.Collections.Generic;

namespace QuabeRio.Models
{
    /// <summary>
    /// One month of a partner's receivables; MesAno and Total come formatted for display.
    /// </summary>
    public class Recebivel
    {
        public string MesAno { get; set; }
        public string Total { get; set; }

        public List<Participacao> Participacoes { get; set; } = new List<Participacao>();
    }

    /// <summary>
    /// One finished service of the month; Id is its OS number and Url is set by the page.
    /// </summary>
    public class Participacao
    {
        public int Id { get; set; }
        public string ServicoDescricao { get; set; }
        public decimal Valor { get; set; }
        public string DataServicoFormatada { get; set; }
        public string Url { get; set; }
    }
}

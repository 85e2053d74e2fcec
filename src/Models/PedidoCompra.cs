/*
 * Models a purchase order whose display flags are computed from its own counters and its agenda
 * entries. SemAvaliacao scans PedidoAgenda for any entry still lacking an evaluation.
 * BotoesVisiveis combines that result with the complaint and finished counters. Only SemAvaliacao
 * raises PropertyChanged, so bound views re-read it when it is assigned.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace QuabeRio.Models
{
    public class PedidoCompra : INotifyPropertyChanged
    {
        /// <summary>
        /// Scratch result for SemAvaliacao, overwritten on every get and set.
        /// </summary>
        private bool sem_avaliacao;
        public int Id { get; set; }
        public int OS { get; set; }
        public string FormaPagamento { get; set; }
        public string ServicoDescricao { get; set; }
        public decimal Valor { get; set; }
        public int StatusPedido { get; set; }
        public string StatusPedidoDescricao { get; set; }
        public int? Avaliacao { get; set; }
        public int ReclamacaoRegistrada { get; set; }
        public int Finalizado { get; set; }
        public string UrlImagem { get; set; }
        public int TipoServico { get; set; }
        public int ReferenciaId { get; set; }
        public int UsuarioId { get; set; }
        public int PedidoId { get; set; }
        public int ServicoId { get; set; }
        public int PetId { get; set; }

        public virtual List<PedidoAgenda> PedidoAgenda { get; set; }
        public virtual Usuario Cliente { get; set; }
        public virtual Pet Pet { get; set; }

        /// <summary>
        /// Any nonzero count means a complaint exists.
        /// </summary>
        public bool SemReclamacao => ReclamacaoRegistrada == 0;
        public bool BotoesVisiveis
        {
            get
            {
                // For example, Finalizado 1, ReclamacaoRegistrada 2 and one unevaluated entry give
                // true; if every entry is evaluated, it gives false.
                return (SemReclamacao || SemAvaliacao) && Finalizado == 1;
            }
        }

        public bool SemAvaliacao
        {
            get
            {
                sem_avaliacao = false;

                // PedidoAgenda must not be null here; an empty list yields false.
                foreach (PedidoAgenda o in PedidoAgenda)
                {
                    if (o.SemAvaliacao)
                    {
                        sem_avaliacao = true;
                    }
                }

                return sem_avaliacao;
            }
            // The assigned value is ignored: the flag is recomputed from the entries and change is
            // announced.
            set
            {
                sem_avaliacao = false;

                foreach (PedidoAgenda o in PedidoAgenda)
                {
                    if (o.SemAvaliacao)
                    {
                        sem_avaliacao = true;
                    }
                }
                OnPropertyChanged("SemAvaliacao");
            }
        }

        public PedidoCompra()
        {
            StatusPedidoDescricao = "Em Aberto";
            // Created here so SemAvaliacao can scan a new order without failing.
            PedidoAgenda = new List<PedidoAgenda>();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// When no name is passed, the caller's member name is used.
        /// </summary>
        void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

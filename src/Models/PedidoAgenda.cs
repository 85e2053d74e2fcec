/*
 * Describes a scheduled service order with its dates, collaborator, status and value, plus
 * read-only flags computed from those fields. Only DataDescricao and SemAvaliacao raise
 * PropertyChanged; the other properties are plain auto-properties that notify no listener.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace QuabeRio.Models
{
    public class PedidoAgenda : INotifyPropertyChanged
    {
        public int Id { get; set; }
        public string ServicoDescricao { get; set; }
        public DateTime? DataInicial { get; set; }
        public DateTime? DataFinal { get; set; }
        public string Colaborador { get; set; }
        public int? ColaboradorId { get; set; }
        public int StatusPedido { get; set; }
        public decimal ValorServico { get; set; }
        public string StatusPedidoDescricao { get; set; }
        public int Reagendado { get; set; }
        public int? Avaliacao { get; set; }

        public int Finalizado { get; set; }

        public DateTime DataCriacao { get; set; }

        public int Visivel { get;  set; }

        public int Ativo { get; set; }

        public int BloquearAgenda { get; set; }
        public int ReferenciaId { get; set; }
        public int PedidoCompraId { get; set; }

        public virtual PedidoCompra PedidoCompra { get; set; }

        private string data_descricao;
        public string DataDescricao
        {
            get { return data_descricao; }
            set { data_descricao = value; OnPropertyChanged(nameof(DataDescricao)); }
        }

        private bool sem_avaliacao;
        public bool SemAvaliacao
        {
            get {
                // Recomputed on every read: true only when Finalizado is 1 and Avaliacao is null.
                sem_avaliacao = !Avaliacao.HasValue && Finalizado == 1;
                return sem_avaliacao; }
            // The assigned value is ignored; the setter reapplies the same rule and raises the
            // change event.
            set { sem_avaliacao = !Avaliacao.HasValue && Finalizado == 1; OnPropertyChanged(nameof(SemAvaliacao)); }
        }
        /// <summary>
        /// A null DataInicial makes the lifted comparison false; with Reagendado 0 and a start
        /// tomorrow, this gives true.
        /// </summary>
        public bool PermitidoReagendar { get { return Reagendado < 1 && DataInicial > DateTime.Now; } }

        public bool BotaoIniciar {get{ return StatusPedido == Utils.StatusPedido.EmAberto; } }

        public bool BotaoFinalizar { get { return StatusPedido == Utils.StatusPedido.EmAndamento; } }
        public string DataServico { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;


        private void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

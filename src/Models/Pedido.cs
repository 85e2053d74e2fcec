/*
 * An order with its payment status, total, discount, coupon code, optional card id and
 * instalments, plus its PedidoCompra items, which start as an empty list. StatusCor turns the
 * payment status into a display colour and stays out of JSON: green when paid, orange when
 * pending, red for any other value.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace QuabeRio.Models
{
    public class Pedido
    {
        public int Id { get; set; }
        public DateTime DataCriacao { get; set; }
        public int StatusPagamento { get; set; }
        public string StatusPagamentoDescricao { get; set; }
        public int TipoPagamento { get; set; }
        public decimal ValorTotal { get; set; }
        public decimal Desconto { get; set; }
        public string CodigoCupom { get; set; }
        public int? CartaoPagarMeId { get; set; }
        public int NumeroParcelas { get; set; }
        public int ReferenciaId { get; set; }
        public int UsuarioId { get; set; }

        public List<PedidoCompra> PedidoCompra { get; set; } = new List<PedidoCompra>();

        [JsonIgnore]
        public Color StatusCor => StatusPagamento == Utils.StatusPagamento.Pago ? Color.Green
            : StatusPagamento == Utils.StatusPagamento.Pendente ? Color.Orange : Color.Red;
    }
}

/*
 * Named integer codes for coupons, payments, orders, account types, coupon types, pets and
 * services, held as const fields of empty structs so each compiles to a plain int. TipoPagamento
 * is the only real enum here.
 */
namespace QuabeRio.Utils
{
    public struct StatusCupom
    {
        /// <summary>
        /// Coupon status follows the same pattern of negative failures and a positive success.
        /// </summary>
        public const int Inexistente = -1;
        public const int Invalido = -2;
        public const int Vencido = -3;
        public const int Esgotado = -4;        
        public const int Valido = 1;
    }

    public struct StatusPagamento
    {
        /// <summary>
        /// Here paid is 0 and error is 1, unlike RespostaPedido, so the two sets of codes cannot be
        /// compared directly.
        /// </summary>
        public const int Pago = 0;
        public const int Erro = 1;
        public const int Negado = 2;
        public const int Estornado = 3;
        public const int Pendente = 4;
    }

    public struct StatusPedido
    {
        public const int EmAberto = 0;
        public const int EmAndamento = 1;
        public const int Concluido = 2;
        public const int Cancelado = 3;
    }

    public struct TipoConta
    {
        public const int Cliente = 0;
        public const int Colaborador = 1;
    }

    public struct TipoCupom
    {
        public const int Real = 0;
        public const int Percentual = 1;
    }

    public enum TipoPagamento
    {
        Cartão = 0,
        Dinheiro = 1
    }

    public struct TipoPet
    {
        public const int Gato  = 0;
        public const int Cao   = 1;
        /// <summary>
        /// The pet codes skip 2; Outro is 3.
        /// </summary>
        public const int Outro = 3;
    }

    public struct TipoServico
    {
        public const int Banho     = 0;
        public const int Tosa      = 1;
        public const int Estetica  = 2;
        public const int Passeio   = 3;
        public const int Visita    = 4;
        public const int Vacina    = 5;
    }
}

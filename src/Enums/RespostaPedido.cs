/*
 * Order payment outcomes: paid is 1 and each failure is negative.
 */
namespace QuabeRio.Enums
{
    public enum RespostaPedido
    {
        ERRO = -1,
        ERRO_TELEFONE = -3,
        NEGADO = -2,
        PAGO = 1
    }
}

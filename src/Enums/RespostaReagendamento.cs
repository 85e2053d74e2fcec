/*
 * Rescheduling outcomes: 1 for success, negative for error or unavailability.
 */
namespace QuabeRio.Enums
{
    public enum RespostaReagendamento
    {
        ERRO = -1,
        NAO_DISPONIVEL = -2,
        SUCESSO = 1
    }
}

/*
 * Login result codes; here success is zero, not one.
 */
namespace QuabeRio.Enums
{
    public enum RealizarLogin
    {
        SUCESSO = 0,
        ERRO = -1,
        EMAIL_INCORRETO = -2,
        SENHA_INCORRETA = -3,
        INEXISTENTE = -4
    }
}

/*
 * Result codes for user registration and for sending a password. In both enums every failure is
 * negative and every success is positive.
 */
namespace QuabeRio.Enums
{
    public enum CadastrarUsuario
    {
        ERRO                    = -1,
        EMAIL_EXISTENTE         = -2,
        CPF_EXISTENTE           = -3,
        EXCEPTION               = -4,
        SUCESSO                 = 1,
        SUCESSO_CEP_NAO_ATENDIDO= 2
    }

    public enum EnviarSenha
    {
        ERRO = -1,
        EMAIL_INCORRETO = -2,
        ERRO_EDITAR = -3,
        ERRO_ENVIAR_EMAIL = -4,
        SUCESSO = 1
    }
}

using System;
using System.Globalization;
using System.Linq;
using Jarvis.Utils;

namespace QuabeRio.Utils
{
    public static class Validar
    {
        public static bool StringNaoNula(this string texto) => !string.IsNullOrWhiteSpace(texto);

        public static bool EmailValido(string email) => StringNaoNula(email) && Validate.Email(email);

        /// <summary>
        /// The same upper-case hex SHA-1 that sign-up uses, so the hashes agree.
        /// </summary>
        public static string SHA1Encode(string texto) => Encrypt.SHA1EncodeToUpper(texto);

        /// <summary>
        /// "MM/yy"; a card is valid to the end of its month.
        /// </summary>
        public static bool DataValidaCartao(string data)
        {
            if (!DateTime.TryParseExact(data, "MM/yy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var validade))
                return false;

            return validade.AddMonths(1) > DateTime.Today;
        }

        /// <summary>
        /// Eleven digits, not all the same, with both check digits right.
        /// </summary>
        public static bool CPFValido(string cpf)
        {
            if (cpf == null || cpf.Length != 11 || !cpf.All(c => c >= '0' && c <= '9') || cpf.Distinct().Count() == 1)
                return false;

            for (int n = 9; n < 11; n++)
            {
                int soma = 0;
                for (int i = 0; i < n; i++)
                    soma += (cpf[i] - '0') * (n + 1 - i);

                if (cpf[n] - '0' != soma * 10 % 11 % 10)
                    return false;
            }

            return true;
        }
    }
}

using System;
using System.Threading.Tasks;
using Jarvis.Connections.Http;

namespace QuabeRio.Utils
{
    /// <summary>
    /// Looks a CEP up on ViaCEP; throws when the CEP is missing, unknown or the service fails.
    /// </summary>
    public class ViaCep
    {
        public async Task<ViaCepResponse> Make(string cep)
        {
            if (cep == null)
                throw new ArgumentNullException(nameof(cep));

            var response = await HttpAdapter.GetAsync<ViaCepResponse>("https://viacep.com.br", $"/ws/{cep.Replace("-", "")}/json/");

            if (response == null || response.erro)
                throw new Exception("CEP não encontrado");

            return response;
        }

        public class ViaCepResponse
        {
            public string logradouro { get; set; }
            public string bairro { get; set; }
            public string localidade { get; set; }
            public string uf { get; set; }
            public bool erro { get; set; }
        }
    }
}

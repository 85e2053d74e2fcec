/*
 * Sends an updated user to the API with a PUT to that user's Id route, and returns true only when
 * the status is a success and the response body reads as true.
 */
using QuabeRio.Models;
using QuabeRio.Utils;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace QuabeRio.Client
{
    public class UsuarioClient
    {
        public async Task<bool> Atualizar(Usuario usuario)
        {
            using (HttpResponseMessage response = await ApiHelper.ApiClient.PutAsJsonAsync(Constantes.PUT_USUARIO(usuario.Id), usuario))
                return response.IsSuccessStatusCode && await response.Content.ReadAsAsync<bool>();
        }
    }
}

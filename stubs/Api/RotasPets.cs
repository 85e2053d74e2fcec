// Stands in for the app's backend: pets, their preferences and the lists the pet forms offer.
using QuabeRio.Models;
using static Api.Json;

namespace Api
{
    static class RotasPets
    {
        public static void Mapear(RouteGroupBuilder publico, RouteGroupBuilder autenticado)
        {
            publico.MapGet("/informacoes/pets", (Dados d) => J(new InformacoesPet { ReferenciaId = 1, Racas = d.Racas, Cores = d.Cores, Pesos = d.Pesos, Alergias = d.Alergias }));

            publico.MapGet("/informacoes/perfumes", (Dados d) => J(d.Perfumes.Select(x => new Perfume { Nome = x })));

            autenticado.MapGet("/pets/listar/{usuarioId}", (int usuarioId, Dados d) => d.Usuario(usuarioId) is Usuario u ? J(u.Pet) : Results.NotFound());

            autenticado.MapPost("/pets/cadastrar/", async (HttpContext c, Dados d) =>
            {
                var pet = await c.Ler<Pet>();
                if (string.IsNullOrWhiteSpace(pet?.Nome)) return J(false);
                pet.PreferenciaPet = null;
                d.NovoPet(c.Eu(), pet);
                return J(true);
            });

            autenticado.MapPut("/pets/editar/", async (HttpContext c) =>
            {
                var novo = await c.Ler<Pet>();
                var pet = c.Eu().Pet.FirstOrDefault(x => x.Id == novo?.Id);
                if (pet == null || string.IsNullOrWhiteSpace(novo.Nome)) return J(false);
                (pet.TipoPet, pet.Genero, pet.Nome, pet.DataNascimento, pet.RacaId, pet.RacaNome, pet.Alergia, pet.Agressivo, pet.Enquadramento) =
                    (novo.TipoPet, novo.Genero, novo.Nome, novo.DataNascimento, novo.RacaId, novo.RacaNome, novo.Alergia, novo.Agressivo, novo.Enquadramento);
                return J(true);
            });

            autenticado.MapDelete("/pets/deletar/{id}", (int id, HttpContext c) => J(c.Eu().Pet.RemoveAll(x => x.Id == id) > 0));

            autenticado.MapPut("/pets/atualizar_preferencia", async (HttpContext c) =>
            {
                var preferencia = await c.Ler<PreferenciaPet>();
                var pet = c.Eu().Pet.FirstOrDefault(x => x.Id == preferencia?.PetId);
                if (pet == null) return J(false);
                pet.PreferenciaPet = preferencia;
                return J(true);
            });
        }
    }
}

// Stands in for the app's backend and for ViaCEP: starts the minimal API on loopback with freshly seeded data.
namespace Api
{
    public static class Servidor
    {
        /// <summary>Cobrança do cartão (stand-in): nega o pagamento, a não ser que um teste ligue esta chave.</summary>
        public static bool CobrancaAprova;

        public static async Task<WebApplication> IniciarAsync(int porta = 0)
        {
            // Sem configuração de arquivos nem logs: só Kestrel e rotas
            var builder = WebApplication.CreateEmptyBuilder(new WebApplicationOptions());
            builder.WebHost.UseKestrelCore().UseUrls($"http://127.0.0.1:{porta}");
            builder.Services.AddRoutingCore().AddSingleton(new Dados());
            var app = builder.Build();
            // Uma requisição por vez sobre os dados em memória
            app.Use(async (c, proximo) =>
            {
                var d = c.RequestServices.GetRequiredService<Dados>();
                await d.Trava.WaitAsync();
                try { await proximo(c); } finally { d.Trava.Release(); }
            });
            var publico = app.MapGroup("/api");
            // As rotas que o app chama com HttpAdapter.Token: 401 sem o token que o login deu
            var autenticado = app.MapGroup("/api").AddEndpointFilter(async (c, proximo) =>
            {
                var u = c.HttpContext.RequestServices.GetRequiredService<Dados>().PorToken(c.HttpContext.Request.Headers.Authorization);
                if (u == null) return Results.Unauthorized();
                c.HttpContext.Items["usuario"] = u;
                return await proximo(c);
            });
            RotasUsuarios.Mapear(app, publico, autenticado);
            RotasPets.Mapear(publico, autenticado);
            RotasServicos.Mapear(autenticado);
            RotasPedidos.Mapear(autenticado);
            RotasColaborador.Mapear(autenticado);
            await app.StartAsync();
            return app;
        }

        public static string Url(WebApplication app) => app.Urls.First();
    }
}

// Stands in for the app's backend (accounts, sign-in, contact requests) and for ViaCEP's CEP lookup.
using System.Security.Cryptography;
using QuabeRio.Enums;
using QuabeRio.Models;
using QuabeRio.Utils;
using static Api.Json;

namespace Api
{
    static class RotasUsuarios
    {
        public static void Mapear(IEndpointRouteBuilder app, RouteGroupBuilder publico, RouteGroupBuilder autenticado)
        {
            publico.MapPost("/usuarios/login", async (HttpContext c, Dados d) =>
            {
                var req = await c.Ler<LoginRequest>();
                var u = d.Usuarios.FirstOrDefault(x => string.Equals(x.Email, req?.username?.Trim(), StringComparison.OrdinalIgnoreCase) && x.Senha == req.password);
                if (u == null) return J(new LoginResponse { success = false });
                var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(20));
                d.Tokens[token] = u.Id;
                return J(new LoginResponse { success = true, token = token, usuario = u });
            });

            publico.MapPost("/usuarios/cadastrar", async (HttpContext c, Dados d) =>
            {
                var novo = await c.Ler<Usuario>();
                if (string.IsNullOrWhiteSpace(novo?.Email) || string.IsNullOrEmpty(novo.Senha) || string.IsNullOrWhiteSpace(novo.Nome))
                    return J(CadastrarUsuario.ERRO);
                if (d.Usuarios.Any(x => string.Equals(x.Email, novo.Email.Trim(), StringComparison.OrdinalIgnoreCase)))
                    return J(CadastrarUsuario.EMAIL_EXISTENTE);
                var u = new Usuario { Id = d.NovoId<Usuario>(), TipoConta = TipoConta.Cliente, Email = novo.Email.Trim(), Senha = novo.Senha, ReferenciaId = 1 };
                Copiar(novo, u, d);
                d.Usuarios.Add(u);
                return J(u.CompraPermitida == 1 ? CadastrarUsuario.SUCESSO : CadastrarUsuario.SUCESSO_CEP_NAO_ATENDIDO);
            });

            publico.MapGet("/usuarios/recuperarSenha/{email}", (string email, Dados d) =>
            {
                var u = d.Usuarios.FirstOrDefault(x => string.Equals(x.Email, email.Trim(), StringComparison.OrdinalIgnoreCase));
                if (u == null) return J(EnviarSenha.EMAIL_INCORRETO);
                var senha = new string(RandomNumberGenerator.GetItems<char>("abcdefghjkmnpqrstuvwxyz23456789", 8));
                u.Senha = Dados.Hash(senha);
                Console.WriteLine($"[e-mail] Para: {u.Email}\n[e-mail] Assunto: Sua nova senha\n[e-mail] Olá, {u.Nome}! Sua nova senha de acesso é: {senha}");
                return J(EnviarSenha.SUCESSO);
            });

            autenticado.MapGet("/usuarios/buscar/{id}", (int id, Dados d) => d.Usuario(id) is Usuario u ? J(u) : Results.NotFound());

            autenticado.MapPut("/usuarios/editar/{id}", async (int id, HttpContext c, Dados d) =>
            {
                var u = d.Usuario(id);
                if (u == null) return J(false);
                Copiar(await c.Ler<Usuario>(), u, d);
                return J(true);
            });

            autenticado.MapPut("/usuarios/editarColaborador/{id}", async (int id, HttpContext c, Dados d) =>
            {
                var u = d.Usuario(id);
                if (u?.TipoConta != TipoConta.Colaborador) return J(false);
                Copiar(await c.Ler<Usuario>(), u, d);
                return J(true);
            });

            autenticado.MapPut("/usuarios/continuarCadastro/{id}", async (int id, HttpContext c, Dados d) =>
            {
                var u = d.Usuario(id);
                var dados = await c.Ler<Usuario>();
                if (u == null || dados == null) return J(CadastrarUsuario.ERRO);
                Copiar(dados, u, d);
                foreach (var pet in dados.Pet)
                    d.NovoPet(u, pet);
                u.CadastroConcluido = 1;
                return J(u.CompraPermitida == 1 ? CadastrarUsuario.SUCESSO : CadastrarUsuario.SUCESSO_CEP_NAO_ATENDIDO);
            });

            // O app aceita o termo sem mandar o token (TermoParceria.xaml.cs)
            publico.MapPut("/usuarios/aceitarTermo/{id}", (int id, Dados d) =>
            {
                var u = d.Usuario(id);
                if (u?.TipoConta != TipoConta.Colaborador) return J(false);
                u.TermoAceito = true;
                return J(true);
            });

            autenticado.MapPost("/solicitacoes/cadastrar", async (HttpContext c, Dados d) =>
            {
                var s = await c.Ler<Solicitacao>();
                if (string.IsNullOrWhiteSpace(s?.Descricao)) return J(false);
                s.UsuarioId = c.Eu().Id;
                d.Solicitacoes.Add(s);
                return J(true);
            });

            // ViaCEP
            app.MapGet("/ws/{cep}/json/", (string cep, Dados d) =>
                cep.Length != 8 || !cep.All(char.IsDigit) ? Results.BadRequest()
                : d.Ceps.TryGetValue(cep, out var e) ? J(new { cep = $"{cep[..5]}-{cep[5..]}", logradouro = e.Rua, bairro = e.Bairro, localidade = e.Cidade, uf = e.Uf })
                : J(new { erro = true }));
        }

        /// <summary>Copia o que veio preenchido (o e-mail e o tipo de conta não mudam) e recalcula se a compra é permitida no CEP.</summary>
        static void Copiar(Usuario de, Usuario para, Dados d)
        {
            if (de == null) return;
            para.Nome = de.Nome ?? para.Nome;
            para.Cpf = de.Cpf ?? para.Cpf;
            para.DataNascimento = de.DataNascimento ?? para.DataNascimento;
            para.Telefone = de.Telefone ?? para.Telefone;
            para.Celular = de.Celular ?? para.Celular;
            para.Cep = de.Cep ?? para.Cep;
            para.Rua = de.Rua ?? para.Rua;
            para.NumeroCasa = de.NumeroCasa ?? para.NumeroCasa;
            para.Complemento = de.Complemento ?? para.Complemento;
            para.Bairro = de.Bairro ?? para.Bairro;
            para.Cidade = de.Cidade ?? para.Cidade;
            para.Uf = de.Uf ?? para.Uf;
            para.Observacao = de.Observacao ?? para.Observacao;
            if (!string.IsNullOrEmpty(de.Senha)) para.Senha = de.Senha;
            para.CompraPermitida = d.Atendido(para.Cep) ? 1 : 0;
        }
    }
}

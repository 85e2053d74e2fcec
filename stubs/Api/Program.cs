// Runs the stand-in for the app's backend and ViaCEP alone: dotnet run --project stubs/Api [porta]
var app = await Api.Servidor.IniciarAsync(args.Length > 0 ? int.Parse(args[0]) : 5000);
Console.WriteLine($"Api em {Api.Servidor.Url(app)}");
await app.WaitForShutdownAsync();

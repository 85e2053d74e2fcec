// Stands in for the phone's start: opens the app and passes the typed commands to it, one a line.
using System;
using System.Text;

namespace Aparelho
{
    static class Program
    {
        static void Main()
        {
            Console.OutputEncoding = Encoding.UTF8;
            using var celular = new Celular();
            Console.Write(celular.Tela());
            string linha;
            while ((linha = Console.ReadLine()) != null && linha.Trim() != "quit")
            {
                Console.WriteLine();
                Console.WriteLine("> " + linha);
                Console.Write(celular.Executar(linha));
            }
        }
    }
}

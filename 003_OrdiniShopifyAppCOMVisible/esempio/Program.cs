using System;
using OrdiniShopifyAppCOMVisible;

namespace Esempio
{
    /// <summary>
    /// Esempio di client: fa la parte di un client di scripting COM (CreateObject("DinamicoShopManager"))
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Argomenti: data, dbConnection, url, accessToken, idUtente. Stampa il risultato di RunProgram.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            ILauncher launcher = new Launcher();
            Console.WriteLine(launcher.RunProgram(args[0], args[1], args[2], args[3], int.Parse(args[4])));
        }
    }
}

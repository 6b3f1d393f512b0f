using System;
using System.Windows.Forms;

namespace OrdiniShopifyApp
{
    /// <summary>
    /// Punto di ingresso del programma
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Avvia MainForm: senza argomenti, con la data, oppure con data, dbConnection, url e accessToken.
        /// </summary>
        /// <param name="args">Argomenti della riga di comando</param>
        [STAThread]
        static void Main(string[] args)
        {
            Application.Run(args.Length >= 4 ? new MainForm(args[0], args[1], args[2], args[3])
                : args.Length > 0 ? new MainForm(args[0]) : new MainForm());
        }
    }
}

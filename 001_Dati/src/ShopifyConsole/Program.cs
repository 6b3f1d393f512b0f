/*
 * Console entry point that runs the async fetch synchronously, then hands the orders to AccessDB.
 * Shop address, token and connection string are set in code here rather than read through
 * Impostazioni.
 */
using System;
using System.Data.OleDb;
using System.Net.Http;
using System.Threading.Tasks;

using Dati.Api;
using Dati.DB;
using Dati.Model;

namespace ShopifyConsole
{
    /// <summary>
    /// Console runner: fetches today's orders from the shop and writes them to the Access
    /// database as user 1.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                // GetAwaiter().GetResult() rethrows the original exception rather than an
                // AggregateException, so the catch below prints its own message.
                MainAsync().GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Errore: " + ex.Message);
            }
        }

        static async Task MainAsync()
        {
            var shopUrl = "negozio-prova.example";
            var accessToken = "SHOPIFY_ACCESS_TOKEN";
            // Guards against empty values before any network or database work is started.
            if (string.IsNullOrEmpty(shopUrl) || string.IsNullOrEmpty(accessToken))
            {
                Console.WriteLine("Token o URL mancante.");
                return;
            }
            AccessDB db = new AccessDB(@"Provider=Microsoft.ACE.OLEDB.12.0;Data Source=G:\Evtevan\DB_Temp.accdb;");
            var shopify = new ShopifyAPI(shopUrl, accessToken, "2025-07");
            var elencoOrdini = await shopify.ElencoOrdini(DateTime.Today, 50);
            // ScriviOrdini catches its own errors and reports them in message boxes, so they do
            // not reach the catch in Main.
            db.ScriviOrdini(elencoOrdini, 1);
            Console.WriteLine("Fine");

        }
    }
}

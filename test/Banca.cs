using Dapper;
using Dati.Model;
using Mono.Data.Sqlite;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Test
{
    /// <summary>
    /// Database di prova creati dallo schema distribuito, e ordini fatti da JSON come li fa ShopifyAPI
    /// </summary>
    static class Banca
    {
        /// <summary>
        /// Crea il database dallo schema e restituisce la stringa di connessione OLE DB
        /// </summary>
        public static string Nuovo(string file)
        {
            File.Delete(file);
            using (var c = new SqliteConnection("Data Source=" + file))
                c.Execute(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DB", "Import_Documenti.sql")));
            return "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + file + ";";
        }

        /// <summary>
        /// Righe della tabella, nell'ordine di scrittura
        /// </summary>
        public static List<IDictionary<string, object>> Righe(string file)
        {
            using (var c = new SqliteConnection("Data Source=" + file))
                return c.Query("SELECT * FROM Import_Documenti ORDER BY rowid").Cast<IDictionary<string, object>>().ToList();
        }

        /// <summary>
        /// Nodo d'ordine italiano con due righe e uno sconto; modifiche sostituisce i campi dati
        /// </summary>
        public static JObject Nodo(string id, object modifiche = null)
        {
            var nodo = JObject.Parse(@"{ legacyResourceId: '" + id + @"', name: '#1001', note: 'Citofono', email: 'mario@example.com',
                createdAt: '2025-07-02T08:15:00Z', customAttributes: [ { key: 'vat_number', value: 'RSSMRA80A01H501U' } ],
                customer: { legacyResourceId: '701', firstName: 'Mario', lastName: 'Rossi' },
                transactions: [ { gateway: 'bank deposit' } ], taxLines: [ { rate: 0.22, title: 'IVA' } ],
                totalDiscountsSet: { shopMoney: { amount: '5.00' } }, originalTotalPriceSet: { shopMoney: { amount: '37.00' } },
                totalShippingPriceSet: { shopMoney: { amount: '7.00' } },
                billingAddress: { address1: 'Via Roma 1', name: 'Mario Rossi', phone: '061234', city: 'Roma', countryCodeV2: 'IT', zip: '00100', provinceCode: 'RM' },
                lineItems: { edges: [
                    { node: { title: 'Tazza', quantity: 2, sku: 'TZ-01', originalUnitPriceSet: { shopMoney: { amount: '12.50' } } } },
                    { node: { title: 'Piattino', quantity: 3, sku: null, originalUnitPriceSet: { shopMoney: { amount: '1.10' } } } } ] } }");
            nodo["shippingAddress"] = nodo["billingAddress"].DeepClone();
            if (modifiche != null) nodo.Merge(JObject.FromObject(modifiche), new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
            return nodo;
        }

        /// <summary>
        /// Ordini dai nodi, passando per il testo JSON e JObject.ToObject come in ShopifyAPI.ElencoOrdini
        /// </summary>
        public static Ordine[] Ordini(params JObject[] nodi)
        {
            var radice = new JObject { ["data"] = new JObject { ["orders"] = new JObject { ["edges"] = new JArray(nodi.Select(n => new JObject { ["node"] = n })) } } };
            return JsonConvert.DeserializeObject<JObject>(radice.ToString()).ToObject<OrderRootObject>().data.orders.edges.Select(e => e.node).ToArray();
        }
    }
}

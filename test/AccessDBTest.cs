/*
 * Tests that AccessDB.ScriviOrdini writes orders into Import_Documenti and that
 * Impostazioni.CaricaImpostazioni reads a settings file. The write tests each rebuild a SQLite
 * database from the schema through Banca, write orders built from JSON nodes, then read the rows
 * back in write order. Each order gives one "T" header row followed by "C" rows for its line items
 * and discount.
 */
using Dati.DB;
using Dati.Model;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Test
{
    /// <summary>
    /// Scrittura degli ordini in Import_Documenti e impostazioni
    /// </summary>
    public class AccessDBTest
    {
        /// <summary>
        /// Both write tests reuse this path. Banca.Nuovo deletes and recreates the file, so each
        /// test starts from an empty table.
        /// </summary>
        private readonly string file = Path.Combine(Path.GetTempPath(), "accessdb-test.db");

        [Fact]
        public void ScriviOrdini_TestataRigheESconto()
        {
            // The default node has two line items and a 5.00 discount, which gives one T row and
            // three C rows. The 4 is the user id that is stored in idUtenteIns.
            new AccessDB(Banca.Nuovo(file)).ScriviOrdini(Banca.Ordini(Banca.Nodo("5001")), 4);

            var righe = Banca.Righe(file);
            Assert.Equal(new[] { "T", "C", "C", "C" }, righe.Select(r => (string)r["TipoRecord"]));
            var t = righe[0];
            Assert.Equal(4L, t["idUtenteIns"]);
            Assert.Equal(new object[] { "5001", "701", "#1001", "Citofono", "mario@example.com", "Mario Rossi", "Rossi", "Mario", "Via Roma 1", "Roma", "IT", 37.0, 7.0 },
                new[] { "IdDocEsterno", "IdCliEsterno", "VsOrdineNumero", "Note", "Email", "Ragione sociale", "Cognome", "Nome", "Indirizzo", "Località", "Nazione", "TotRiga", "SpeseTrasporto" }.Select(c => t[c]));
            Assert.Equal(new DateTime(2025, 7, 2, 8, 15, 0), Convert.ToDateTime(t["VsOrdineData"]));
            // Item totals are quantity times unit price: 2 × 12.50 = 25.0 and 3 × 1.10 = 3.3,
            // rounded to two decimals to absorb floating-point error. The discount row holds -5.0.
            Assert.Equal(new object[] { "Tazza", 25.0, "Piattino", 3.3, "Discount", -5.0 },
                righe.Skip(1).SelectMany(r => new[] { r["Descrizione"], Math.Round((double)r["TotRiga"], 2) }));
            Assert.All(righe.Skip(1), r => Assert.Equal("5001", r["IdDocEsterno"]));
        }

        [Fact]
        public void ScriviOrdini_RegoleDiTestata()
        {
            var estero = new { city = "Berlin", countryCodeV2 = "DE", provinceCode = "BE" };
            // Four orders cover the header rules: the default Italian order, a German one with a
            // distinct shipping address and shopify_payments, one with no tax lines paid by
            // paypal, and one with a foreign address repeated for shipping and a manual gateway.
            new AccessDB(Banca.Nuovo(file)).ScriviOrdini(Banca.Ordini(
                Banca.Nodo("1"),
                Banca.Nodo("2", new
                {
                    billingAddress = estero,
                    shippingAddress = new { name = "Anna", address1 = "Lindenweg 9", city = "Potsdam", countryCodeV2 = "DE", provinceCode = "BB", zip = "14467" },
                    taxLines = new[] { new { rate = 0.19, title = "DE MwSt" } },
                    transactions = new[] { new { gateway = "shopify_payments" } },
                    customAttributes = new[] { new { key = "note", value = "x" } }
                }),
                Banca.Nodo("3", new { taxLines = new object[0], transactions = new[] { new { gateway = "paypal" } } }),
                Banca.Nodo("4", new { billingAddress = estero, shippingAddress = estero, transactions = new[] { new { gateway = "manual" } } })), 1);

            var testate = Banca.Righe(file).Where(r => (string)r["TipoRecord"] == "T").ToDictionary(r => (string)r["IdDocEsterno"]);
            string[] colonne = { "CodIva", "CISpeseTrasporto", "Id Pagamento", "Provincia", "Codice Fiscale", "Sped_RS", "Sped_Località", "Sped_Provincia", "Sped_Nazione" };
            // Order 1 expects tax code 22 from rate 0.22, FD16 for "bank deposit", the vat_number
            // attribute as Codice Fiscale, and no Provincia or shipping fields.
            Assert.Equal(new object[] { "22", "22", "FD16", null, "RSSMRA80A01H501U", null, null, null, null }, colonne.Select(c => testate["1"][c]));
            // Order 2's rate 0.19 gives DE19 and shopify_payments gives VISA. Its replaced
            // customAttributes leave Codice Fiscale empty.
            Assert.Equal(new object[] { "DE19", "DE19", "VISA", "BE", null, "Anna", "Potsdam", "BB", "DE" }, colonne.Select(c => testate["2"][c]));
            Assert.Equal(new object[] { "81A", "PAY" }, new[] { "CodIva", "Id Pagamento" }.Select(c => testate["3"][c]));
            Assert.Equal(new object[] { "NN", "BE", null }, new[] { "Id Pagamento", "Provincia", "Sped_RS" }.Select(c => testate["4"][c]));
        }

        [Fact]
        public void CaricaImpostazioni_LeggeTutteLeImpostazioni()
        {
            var impostazioni = new Impostazioni();
            // The path is relative, so it resolves against the working directory of the test run.
            impostazioni.CaricaImpostazioni("impostazioni.json");

            Assert.Equal(new object[] { "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=|DataDirectory|ordini.accdb;", "localhost", "SHOPIFY_ACCESS_TOKEN", 2 },
                new object[] { impostazioni.dbConnection, impostazioni.url, impostazioni.accessToken, impostazioni.idUtente });
        }
    }
}

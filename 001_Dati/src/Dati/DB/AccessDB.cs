/*
 * Writes orders fetched from the shop into the Import_Documenti table of an Access database
 * through OLE DB and Dapper. ScriviOrdini opens one connection and, for each order, inserts a
 * header record (TipoRecord "T"). It then passes the same connection to ScriviRighe for the item
 * records and to ScriviRigaSconto for an optional discount record, both with TipoRecord "C". Every
 * record of an order carries the order's legacyResourceId as IdDocEsterno and the same tax code,
 * which is what ties header and rows together inside the single table. Problems are logged through
 * Serilog and also shown to the user in message boxes.
 */
using Dapper;
using Dati.Model;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace Dati.DB
{
    /// <summary>
    /// Classe per gestire l'inserimento degli ordini nel database Access di Evtevan
    /// </summary>
    public class AccessDB
    {
        /// <summary>
        /// Connection string used for every OleDbConnection the class opens; the only constructor
        /// overwrites this initializer with its argument, so the initial value is replaced whenever
        /// an instance is created.
        /// </summary>
        public string stringaConnessione
        {
            get;
            set;
        } = @"Provider=Microsoft.ACE.OLEDB.12.0;Data Source=G:\Evtevan\DB_Temp.accdb;";

        public AccessDB(string connessione)
        {
            this.stringaConnessione = connessione;
        }

        [Obsolete]
        public void TestScrittura()
        {
            using (OleDbConnection db = new OleDbConnection(this.stringaConnessione))
            {
                db.Open();
                string insertSqlTest = "INSERT INTO Import_Documenti (IdTestata, IdDocEsterno, IdCliEsterno) VALUES (1,2,3)";
                db.Query(insertSqlTest);
                db.Close();
            }
        }

       

        /// <summary>
        /// Inserts one header plus its item and discount records per order, in that order; idUtente
        /// is written into idUtenteIns of every record. Orders are handled one at a time on the
        /// same open connection.
        /// </summary>
        public void ScriviOrdini(IEnumerable<Ordine> elencoOrdini, int idUtente)
        {
            try
            {
                using (OleDbConnection db = new OleDbConnection(this.stringaConnessione))
                {
                    // The connection stays open for the whole loop and is closed by the using
                    // block; no transaction is opened, so records inserted before an exception
                    // stay in the table.
                    db.Open();

                    // The anonymous parameter object below lists its properties in the same order
                    // as these VALUES placeholders; OLE DB binds parameters by position rather
                    // than by name, so a column added here must be added at the same position
                    // there.
                    string insertSql = @"INSERT INTO Import_Documenti (idUtenteIns, IdDocEsterno, IdCliEsterno, VsOrdineNumero, [Note], VsOrdineData, Email, [Ragione sociale], Cognome, Nome, Telefono, Cap, Indirizzo, Località, Provincia, Nazione, Libero1, TotRiga, SpeseTrasporto, CISpeseTrasporto, Prezzo, Sped_RS , Sped_Indirizzo, Sped_CAP, Sped_Località, Sped_Provincia, Sped_Nazione, Sped_Telefono, TipoRecord, [Codice Fiscale], [Id Pagamento], CodIva) VALUES (@idUtenteIns, @IdDocEsterno, @IdCliEsterno, @VsOrdineNumero, @Note, @VsOrdineData, @Email, @RagioneSociale, @Cognome, @Nome, @Telefono, @Cap, @Indirizzo, @Località, @Provincia, @Nazione, @Libero1, @TotRiga, @SpeseTrasporto, @CISpeseTrasporto, @Prezzo, @Sped_RS, @Sped_Indirizzo, @Sped_CAP, @Sped_Località, @Sped_Provincia, @Sped_Nazione, @Sped_Telefono, @TipoRecord, @CodiceFiscale, @Pagamento, @NomeTassa)";
                    Log.Verbose("Query di inserimento testata nel db:\n" + insertSql);

                    // An empty sequence writes nothing; a null one throws inside the try and ends
                    // in the general catch.
                    foreach (var ordine in elencoOrdini)
                    {
                        // Controlla che customer non sia null prima di qualsiasi uso
                        if (ordine.customer == null)
                        {
                            // Nothing is written for such an order, not even its rows; the message
                            // box waits for the user before the loop moves on.
                            Log.Warning("Ordine {OrdineId} saltato: customer nullo", ordine.legacyResourceId);
                            MessageBox.Show("Ordine " + ordine.legacyResourceId + " saltato: customer nullo", "Attenzione", MessageBoxButtons.OK, MessageBoxIcon.Warning); continue;
                        }
                        // Conversione data
                        // Throws FormatException for any other layout, such as ISO 8601, and the
                        // outer catch then stops the remaining orders.
                        DateTime VsOrdineData = DateTime.ParseExact(ordine.createdAt, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None);
                        // Partita IVA
                        string PIVA = "";
                        // Only the first custom attribute is looked at, and its key must be
                        // exactly "vat_number" (case-sensitive); the value ends up in the
                        // CodiceFiscale column, or null when not found.
                        if (ordine.customattributes != null && ordine.customattributes.Length > 0 && ordine.customattributes[0].key.Equals("vat_number"))
                        {
                            PIVA = ordine.customattributes[0].value;
                        }
                        // Spedizione
                        var billingAddress = ordine.billingAddress;
                        var shippingAddress = ordine.shippingAddress;
                        // True only when both addresses exist and differ in street lines, city,
                        // zip or country code; a different name or phone alone does not count, and
                        // a missing address on either side yields false.
                        bool spedizioneDiversa = shippingAddress != null && billingAddress != null &&
                            (shippingAddress.address1 != billingAddress.address1 || shippingAddress.address2 != billingAddress.address2 || shippingAddress.city != billingAddress.city || shippingAddress.zip != billingAddress.zip || shippingAddress.countryCodeV2 != billingAddress.countryCodeV2);

                        // When the addresses match, every Sped_ field is null, so the header
                        // carries only the billing data.
                        string Sped_RS = spedizioneDiversa ? ordine.shippingAddress.name : null;
                        // Joins address1 and address2 with a space, e.g. "Via Roma 1" + "Int. 3"
                        // gives "Via Roma 1 Int. 3".
                        string Sped_Indirizzo = spedizioneDiversa ? string.IsNullOrEmpty(ordine.shippingAddress.address1) && string.IsNullOrEmpty(ordine.shippingAddress.address2) ? null : (ordine.shippingAddress.address1 + " " + ordine.shippingAddress.address2).Trim() : null;
                        // Trim removes the trailing space left when address2 is null or empty,
                        // e.g. "Via Roma 1" + null gives "Via Roma 1"; both parts empty gives
                        // null.
                        string Sped_CAP = spedizioneDiversa ? ordine.shippingAddress?.zip : null;
                        string Sped_Loc = spedizioneDiversa ? ordine.shippingAddress?.city : null;
                        string Sped_Prov = spedizioneDiversa ? ordine.shippingAddress?.provinceCode : null;
                        string Sped_Naz = spedizioneDiversa ? ordine.shippingAddress?.countryCodeV2 : null;
                        string Sped_Tel = spedizioneDiversa ? ordine.shippingAddress?.phone : null;
                        // Mappa gateway Shopify → codice Evtevan
                        var gatewayToEvtevanCode = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                        {
                            { "bank deposit", "FD16" },
                            { "shopify_payments", "VISA" },
                            { "paypal", "PAY" }
                        };

                        // Estrai primo gateway o null
                        string gateway = ordine?.transactions?.FirstOrDefault()?.gateway;

                        // Trova codice Evtevan corrispondente o fallback
                        string Pag = "NN";
                        // Only the first transaction's gateway is checked, case-insensitively:
                        // "PayPal" maps to "PAY". A missing, blank or unknown gateway, or no
                        // transactions at all, leaves the code "NN".
                        if (!string.IsNullOrWhiteSpace(gateway) && gatewayToEvtevanCode.ContainsKey(gateway))
                        {
                            Pag = gatewayToEvtevanCode[gateway];
                        }
                        // CodIva
                        string CodIva = "81A";
                        // Without tax lines the code stays "81A"; otherwise only the first tax
                        // line decides it, for the header and for all rows of the order.
                        if (ordine?.taxLines != null && ordine.taxLines.Any())
                        {
                            Taxes primaTassa = ordine.taxLines.First();
                            string country = ordine.billingAddress?.countryCodeV2;
                            decimal rate = Convert.ToDecimal(primaTassa.rate, CultureInfo.InvariantCulture);
                            // The rate is a fraction and becomes a whole percentage, e.g. 0.22 *
                            // 100 = 22.0 gives 22; 0.055 gives 5.5, which rounds away from zero to
                            // 6.
                            int rounded = (int)Math.Round(rate * 100, 0, MidpointRounding.AwayFromZero);

                            if (string.Equals(country, "IT", StringComparison.OrdinalIgnoreCase))
                            {
                                // The "00" format pads to two digits, so a 4% rate becomes "04"
                                // and 22% becomes "22"; for Italy no prefix is added.
                                CodIva = rounded.ToString("00");
                            }
                            else
                            {
                                // Takes the tax title up to the first space as prefix, e.g. title
                                // "GB VAT" with rate 0.2 gives "GB20"; a null title gives just the
                                // digits.
                                string prefix = primaTassa.title?.Split(' ').FirstOrDefault(); // Es. "GB"
                                CodIva = $"{prefix}{rounded:00}";
                            }
                        }

                        // Info riga testata
                        var parametri = new
                        {
                            idUtenteIns = idUtente,
                            IdDocEsterno = ordine.legacyResourceId,
                            IdCliEsterno = ordine.customer != null ? ordine.customer.legacyResourceId : null,
                            VsOrdineNumero = string.IsNullOrEmpty(ordine.name) ? null : ordine.name,
                            Note = string.IsNullOrEmpty(ordine.note) ? null : ordine.note,
                            VsOrdineData = VsOrdineData,
                            Email = ordine?.email,
                            RagioneSociale = string.IsNullOrWhiteSpace(ordine.billingAddress?.name) ? null : ordine.billingAddress.name,
                            Cognome = string.IsNullOrWhiteSpace(ordine.customer?.lastName) ? null : ordine.customer.lastName,
                            Nome = string.IsNullOrWhiteSpace(ordine.customer?.firstName) ? null : ordine.customer.firstName,
                            Telefono = string.IsNullOrWhiteSpace(ordine.billingAddress?.phone) ? null : ordine.billingAddress.phone,
                            Cap = string.IsNullOrWhiteSpace(ordine.billingAddress?.zip) ? null : ordine.billingAddress.zip,
                            Indirizzo = string.IsNullOrWhiteSpace(ordine.billingAddress?.address1) ? null : ordine.billingAddress.address1,
                            Località = string.IsNullOrWhiteSpace(ordine.billingAddress?.city) ? null : ordine.billingAddress.city,
                            Provincia = !string.IsNullOrWhiteSpace(billingAddress?.provinceCode) && !string.Equals(billingAddress?.countryCodeV2, "IT", StringComparison.OrdinalIgnoreCase) ? billingAddress?.provinceCode : null,
                            Nazione = string.IsNullOrWhiteSpace(billingAddress?.countryCodeV2) ? null : billingAddress?.countryCodeV2,
                            Libero1 = ordine.totalDiscountsSet?.shopMoney?.amount,
                            TotRiga = double.TryParse(ordine.originalTotalPriceSet?.shopMoney?.amount, NumberStyles.Any, CultureInfo.InvariantCulture, out var totriga) ? totriga : 0.0,
                            SpeseTrasporto = double.TryParse(ordine.totalShippingPriceSet?.shopMoney?.amount, NumberStyles.Any, CultureInfo.InvariantCulture, out var spedizione) ? spedizione : 0.0,
                            CISpeseTrasporto = CodIva,
                            Prezzo = double.TryParse(ordine.originalTotalPriceSet?.shopMoney?.amount, NumberStyles.Any, CultureInfo.InvariantCulture, out var prezzo) ? prezzo : 0.0,

                            Sped_RS = string.IsNullOrWhiteSpace(Sped_RS) ? null : Sped_RS,
                            Sped_Indirizzo = string.IsNullOrWhiteSpace(Sped_Indirizzo) ? null : Sped_Indirizzo,
                            Sped_CAP = string.IsNullOrWhiteSpace(Sped_CAP) ? null : Sped_CAP,
                            Sped_Località = string.IsNullOrWhiteSpace(Sped_Loc) ? null : Sped_Loc,
                            Sped_Provincia = !string.IsNullOrWhiteSpace(Sped_Prov) && !string.Equals(Sped_Naz, "IT", StringComparison.OrdinalIgnoreCase) ? Sped_Prov : null,
                            Sped_Nazione = string.IsNullOrWhiteSpace(Sped_Naz) ? null : Sped_Naz,
                            Sped_Telefono = string.IsNullOrWhiteSpace(Sped_Tel) ? null : Sped_Tel,
                            TipoRecord = "T",
                            CodiceFiscale = string.IsNullOrWhiteSpace(PIVA) ? null : PIVA,
                            Pagamento = Pag,
                            NomeTassa = CodIva,
                        };
                        // The whole parameter object is serialized to indented JSON only for this
                        // log call, which Serilog emits only when the Debug level is enabled.
                        Log.Debug("Dati ordine:\n{Ordine}", JsonConvert.SerializeObject(parametri, Formatting.Indented));

                        // Inserisci in Access
                        db.Query(insertSql, parametri);
                        Log.Information("Inserito ordine");

                        // Rows reuse the open connection and the order's tax code. ScriviRighe
                        // catches its own errors, so a bad row does not stop the next orders.
                        ScriviRighe(db, ordine.lineItems.edges, ordine.legacyResourceId, idUtente, CodIva);
                        // Sconto
                        if (decimal.TryParse(ordine.totalDiscountsSet?.shopMoney?.amount, NumberStyles.Any, CultureInfo.InvariantCulture, out var importoSconto) && importoSconto > 0)
                        {
                            // Runs only when the discount amount parses as a positive number;
                            // zero, negative or unparsable amounts write no discount record.
                            ScriviRigaSconto(db, ordine.legacyResourceId, importoSconto, idUtente, CodIva);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown here, including ones from ScriviRigaSconto, ends the whole
                // loop; orders and rows already inserted stay in the table.
                MessageBox.Show(ex.ToString() ?? "", "Errore ScriviOrdini Generale", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Log.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Inserts one "C" record per line item with a valid node, price and quantity, using the
        /// connection opened by the caller, which it does not close.
        /// </summary>
        public void ScriviRighe(OleDbConnection db, IEnumerable<Edge1> elencoRighe, string idOrdinePadre, int idUtente, string CodIva)
        {
            try
            {
                // A null or empty list logs a warning and returns, leaving the already-inserted
                // header without rows.
                if (elencoRighe == null || !elencoRighe.Any())
                {
                    Log.Warning("Nessuna riga da inserire per l'ordine con IdDocEsterno: {IdDocEsterno}", idOrdinePadre);
                    return; // Esce dalla funzione senza fare nulla
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString() ?? "", "Errore ScriviRighe 1", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Log.Error(ex.ToString());
                return;
            }
            
            // A parse or insert error in this block stops the remaining rows of this order only;
            // control then returns to ScriviOrdini, which continues with the discount and the next
            // order.
            try
            {
                string insertSqlRiga = @"INSERT INTO Import_Documenti (idUtenteIns, IdDocEsterno, Descrizione, Qta, Codart, Prezzo, TotRiga, CodIva, TipoRecord) VALUES (@idUtente, @IdDocEsterno, @Descrizione, @Qta, @Codart, @Prezzo, @TotRiga, @CodIva, @TipoRecord)";
                Log.Verbose("Query di inserimento righe nel db:\n" + insertSqlRiga);
                {
                    // Each skipped row below shows a blocking message box and inserts nothing for
                    // that item.
                    foreach (var elemento in elencoRighe)
                    {
                        // Controllo su elemento null o elemento.node null
                        if (elemento?.node == null)
                        {
                            MessageBox.Show("Nodo NULL per ordine " + idOrdinePadre);
                            continue;
                        }
                        // Controllo prezzo e quantità nulli
                        if (elemento.node.originalUnitPriceSet?.shopMoney?.amount == null)
                        {
                            MessageBox.Show("Prezzo NULL per ordine " + idOrdinePadre);
                            continue;
                        }
                        if (string.IsNullOrEmpty(elemento.node.quantity))
                        {
                            MessageBox.Show("Quantità NULL per ordine " + idOrdinePadre);
                            continue;
                        }
                        // Amounts use invariant culture, so "12.50" is twelve and a half; a value
                        // such as "12,50" throws FormatException and ends the remaining rows.
                        decimal prezzoUnitario = decimal.Parse(elemento.node.originalUnitPriceSet.shopMoney.amount, CultureInfo.InvariantCulture);
                        decimal quantita = decimal.Parse(elemento.node.quantity, CultureInfo.InvariantCulture);
                        // Computed in decimal and converted to double only for the insert, e.g.
                        // 12.50 × 3 = 37.50.
                        decimal TotRiga = prezzoUnitario * quantita;
                        var parametriRiga = new
                        {
                            idUtente = idUtente,
                            IdDocEsterno = idOrdinePadre,
                            Descrizione = string.IsNullOrEmpty(elemento.node.title) ? null : elemento.node.title,
                            Qta = (double)quantita,
                            Codart = string.IsNullOrEmpty(elemento.node.sku?.ToString()) ? null : elemento.node.sku.ToString(),
                            Prezzo = (double)prezzoUnitario,
                            TotRiga = (double)TotRiga,
                            CodIva = CodIva,
                            TipoRecord = "C"
                        };
                        // The full row parameters are serialized to JSON only for this log entry.
                        Log.Debug("Dati riga ordine:\n{Riga}", JsonConvert.SerializeObject(parametriRiga, Formatting.Indented));

                        // IdDocEsterno repeats the header's value, which is what links this row to
                        // its order.
                        db.Query(insertSqlRiga, parametriRiga);
                        Log.Information("Inserita riga");
                    }

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString() ?? "", "Errore ScriviRighe Generale", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Log.Error(ex.ToString());
            }
           
        }
        /// <summary>
        /// Writes the order's total discount as a single negative row, with quantity 1 and code
        /// "DISCOUNT", and the same tax code as the other rows.
        /// </summary>
        private void ScriviRigaSconto(OleDbConnection db, string idOrdinePadre, decimal importoSconto, int idUtente, string CodIva)
        {
            string insertSqlSconto = @"INSERT INTO Import_Documenti (idUtenteIns, IdDocEsterno, Descrizione, Qta, Codart, Prezzo, TotRiga, CodIva, TipoRecord) VALUES (@idUtente, @IdDocEsterno, @Descrizione, @Qta, @Codart, @Prezzo, @TotRiga, @CodIva, @TipoRecord)";

            // Both price and total become negative, e.g. a discount of 5.00 gives Prezzo -5.0 and
            // TotRiga -5.0.
            var parametriSconto = new
            {
                idUtente = idUtente,
                IdDocEsterno = idOrdinePadre,
                Descrizione = "Discount",
                Qta = 1, 
                Codart = "DISCOUNT",
                Prezzo = -1 * (double)importoSconto,
                TotRiga = -1 * (double)importoSconto,
                CodIva = CodIva,
                TipoRecord = "C"
            };

            // This method has no try/catch, so an insert error propagates to the general catch in
            // ScriviOrdini and stops the remaining orders.
            db.Query(insertSqlSconto, parametriSconto);
            Log.Information("Inserita riga sconto per ordine {Ordine}", idOrdinePadre);
        }

    }
}

using Dati.Api;
using Dati.DB;
using Dati.Model;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;


namespace OrdiniShopifyApp
{
	/// <summary>
	/// Classe di connessione e gestione delle operazioni con Shopify
	/// </summary>  
	public class ShopifyConnector
    {
        #region Campi
        /// <summary>
        /// Istanza di <see cref="ShopifyAPI"/> utilizzata per la comunicazione con Shopify.
        /// </summary>
        private ShopifyAPI shopifyApi;

		/// <summary>
		/// Istanza di <see cref="AccessDB"/> utilizzata per le operazioni sul database.
		/// </summary>
		private AccessDB db;

		/// <summary>
		/// Data degli ordini in formato stringa.
		/// </summary>
		private string dataParam;

		// Dichiarazione delle impostazioni
		/// <summary>
		/// Istanza di <see cref="Impostazioni"/> per la gestione delle impostazioni globali dell'applicazione.
		/// </summary>
		private Impostazioni impostazioni = new Impostazioni();
		#endregion

		#region Metodi

		#region Costruttore
		/// <summary>
		/// Costruttore per l'inizializzazione del connettore con parametri esterni.  
		/// </summary>  
		public ShopifyConnector(string data, string dbConnection, string url, string accessToken, int idUtente)
        {
            
            // The settings file is never read here; every value, including idUtente, comes from
            // the caller.
            dataParam = data;
            impostazioni = new Impostazioni
            {
                dbConnection = dbConnection,
                url = url,
                accessToken = accessToken,
                idUtente = idUtente,
            };
            // The API version matches the one in MainForm, so keep both in step.
            shopifyApi = new ShopifyAPI(impostazioni.url, impostazioni.accessToken, "2025-07");
            db = new AccessDB(impostazioni.dbConnection);

        }

        #endregion

        /// <summary>
        /// Metodo asincrono per elaborare i dati Shopify.
        /// Carica gli ordini da Shopify a partire dalla data specificata e li scrive nel database.
        /// </summary>
        public async Task ElaboraAsync()
        {
            // Both a blank date and an unparsable one end in the same error message.
            if (!string.IsNullOrWhiteSpace(dataParam)) //Caricamento dati ordini in automatico
            {
                // TryParse follows the current culture, so the same string can mean different
                // dates on machines with different regional settings.
                if (DateTime.TryParse(dataParam, out DateTime dataOrdini))
                {
                    List<Ordine> ordini = await ElencoOrdiniAsync(dataOrdini); //Recupera ordini
                    if (ordini.Count > 0) //Se ci sono ordini
                    {
                       // The user must close this dialog before the write starts. Exceptions from
                       // ScriviOrdini reach the caller of ElaboraAsync.
                       MessageBox.Show($"Trovati {ordini.Count} ordini da elaborare.", //Testo del messaggio
										"Informazione", //Titolo della finestra di dialogo
                                        MessageBoxButtons.OK, //Pulsanti della finestra di dialogo
                                        MessageBoxIcon.Information); //Icona della finestra di dialogo

                        db.ScriviOrdini(ordini, impostazioni.idUtente); //Scrive gli ordini nel database
					}
                    else //Se non ci sono ordini
                    {
                        MessageBox.Show("Nessun ordine trovato per la data specificata.", //Testo del messaggio
                                        "Informazione", //Titolo della finestra di dialogo
                                        MessageBoxButtons.OK, //Pulsanti della finestra di dialogo
                                        MessageBoxIcon.Information); //Icona della finestra di dialogo
                    }
                }
                else //Se la data non è valida
                {
                    MessageBox.Show("Data non valida o non specificata.", //Testo del messaggio
                                    "Errore", //Titolo della finestra di dialogo
                                    MessageBoxButtons.OK, //Pulsanti della finestra di dialogo   
                                    MessageBoxIcon.Error); //Icona della finestra di dialogo
                    throw new ArgumentException("Data non valida o non specificata.");
                }
			}
			else //Se la data non è specificata
            {
                MessageBox.Show("Data non valida o non specificata.", //Testo del messaggio
				                "Errore", //Titolo della finestra di dialogo
				                MessageBoxButtons.OK, //Pulsanti della finestra di dialogo
				                MessageBoxIcon.Error); //Icona della finestra di dialogo
                throw new ArgumentException("Data non valida o non specificata.");
			}
		}

        /// <summary>
        /// Ottiene la lista degli ordini da Shopify a partire dalla data e ora specificate.
        /// </summary>
        /// <param name="data">Data e ora</param>
        /// <returns>
        /// Un'istanza di <see cref="Task{Ordine}"/> che gestisce la risposta contenente
        /// i dati relativi al liste degli ordini
        /// </returns>
        private async Task<List<Ordine>> ElencoOrdiniAsync(DateTime data)
        {
            try
            {
                // ConfigureAwait(false) can resume this method on a thread-pool thread, so the
                // MessageBox in the catch below may be shown off the UI thread.
                var elencoOrdini = (await shopifyApi.ElencoOrdini(dataInizio: data, pageSize: 50).ConfigureAwait(false)).ToList(); //Recupera ordini
                Log.Information($"Trovati {elencoOrdini.Count} ordini."); //Messaggio di log
                return elencoOrdini; //Restituisce la lista degli ordini
			}
            catch (Exception ex)
            {
				MessageBox.Show("Errore durante il recupero degli ordini: " + ex.Message, "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error); // Messaggio all'utente
				Log.Error(ex, "Errore durante il recupero degli ordini."); //Messaggio effettivo per log
                // The error reaches the caller of ElaboraAsync, so the launcher reports false.
                throw; // Rilancia l'errore al chiamante
			}
        }
		#endregion
	}
}

using Dati.Api;
using Dati.DB;
using Dati.Model;
using Serilog;
using Serilog.Core;
using Serilog.Sinks.RichTextBoxForms;
using Serilog.Sinks.RichTextBoxForms.Themes;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace OrdiniShopifyApp
{
    public partial class MainForm : Form
    {
        #region Metodi

        #region Costruttori
		/// <summary>
		/// Inizializzazione MainForm
		/// </summary>
		public MainForm()
        {
            // The logger is created right after the controls so the RichTextBox sink has a target,
            // and before the settings load, so a settings error can already be logged.
            InitializeComponent();
            CreaLogger();
            CaricaImpostazioniEApi();
            Load += MainForm_Load;
		}


        /// <summary>
        /// Inizializzazione MainForm con parametro data
        /// </summary>
        /// <param name="data">Data</param>
        public MainForm(string data) : this ()
        {
           // The base constructor has already run and added the Load handler, so the date is set
           // before Load fires and the automatic load uses it.
           dataParam = data;
        }

		/// <summary>
		/// Costruttore per l'inizializzazione del form con parametri esterni.  
		/// </summary>  
		public MainForm(string data, string dbConnection, string url, string accessToken)
        {
            // This overload does not read the settings file; its values come only from the
            // parameters, and the user id is always 1.
            InitializeComponent();
            CreaLogger();
            dataParam = data;
            impostazioni = new Impostazioni
            {
                dbConnection = dbConnection,
                url = url,
                accessToken = accessToken,
                idUtente = 1
            };
			// The Shopify API version is hard-coded here and in the other constructor, so both
			// need to change together.
			shopify = new ShopifyAPI(impostazioni.url, impostazioni.accessToken, "2025-07");
			db = new AccessDB(impostazioni.dbConnection);

            Load += MainForm_Load;
        }

		#endregion

		/// <summary>
		/// Elabora gli ordini dal negozio e li salva nel database.
		/// </summary>
		public async void Elabora()
        {
            if (!string.IsNullOrWhiteSpace(dataParam)) //Caricamento dati ordini in automatico
            {
                if (DateTime.TryParse(dataParam, out DateTime dataOrdini))
                {
                    // Fetch errors are caught inside ElencoOrdiniAsync and come back as an empty
                    // list, so a failed fetch looks the same as no orders.
                    List<Ordine> ordini = await ElencoOrdiniAsync(dataOrdini);
					if (ordini.Count > 0)
					{
						MessageBox.Show($"Trovati {ordini.Count} ordini da elaborare.",
										"Informazione",
										MessageBoxButtons.OK,
										MessageBoxIcon.Information);

                        // The write waits until the user closes the dialog, and exceptions from it
                        // are not caught. In an async void method they reach the UI thread
                        // unhandled.
                        db.ScriviOrdini(ordini, impostazioni.idUtente);
					}
				}
			}
		}

		#region Gestione eventi Form

		/// <summary>
		/// Caricamento MainForm
		/// </summary>
		/// <param name="sender">Oggetto che genera l'evento</param>
		/// <param name="e">Evento</param>
		private async void MainForm_Load(object sender, EventArgs e)
		{
			// This repeats the work of Elabora. If both run for the same date, the orders are
			// written twice.
			if (!string.IsNullOrWhiteSpace(dataParam)) //Caricamento dati ordini in automatico
			{
				if (DateTime.TryParse(dataParam, out DateTime dataOrdini))
				{
					Log.Debug("Data inserita:\n{dataOrdini} {oraOrdini}", dataOrdini.ToLongDateString(), dataOrdini.ToLongTimeString());
					// ConfigureAwait(false) inside ElencoOrdiniAsync does not affect this await,
					// so execution returns here on the UI thread.
					var ordini = await ElencoOrdiniAsync(dataOrdini);
					if (ordini.Count > 0)
                        db.ScriviOrdini(ordini, impostazioni.idUtente);
				}
				else
					Log.Warning("La data '" + dataParam + "' non è valida.");
			}
		}
		#endregion

		#region Funzioni di logica

		/// <summary>
		/// Caricamento impostazioni e API Shopify
		/// </summary>
		private void CaricaImpostazioniEApi()
        {
            try
            {
                // If the file is missing or invalid, shopify and db stay null, and the later fetch
                // or write fails.
                impostazioni.CaricaImpostazioni("impostazioni.json");
				shopify = new ShopifyAPI(impostazioni.url, impostazioni.accessToken, "2025-07");
				db = new AccessDB(impostazioni.dbConnection);
				Log.Debug("Impostazioni caricate correttamente");
            }
            catch (Exception e)
            {
                Log.Error(e.ToString());   
            }
        }
		

		/// <summary>
		/// Creazione del logger
		/// </summary>
		private void CreaLogger()
        {
            // The File sink treats this path as a file name prefix. With rolling by day, each file
            // is named with the date appended, for example a yyyyMMdd suffix.
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Verbose()
                .WriteTo.RichTextBox(
                    richTextBox1,
					theme: ThemePresets.Luminous,
                    autoScroll: true,
                    outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}"
                )
                .WriteTo.File(
                    path: "C:\\Dinamico\\log\\",
                    outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                    rollingInterval: RollingInterval.Day,
                    rollOnFileSizeLimit: true,
                    retainedFileCountLimit: 31,
                    fileSizeLimitBytes: 1073741824L
                )
                .CreateLogger();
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
				// ElencoOrdini reads every page, 50 orders per call.
				var elencoOrdini = (await shopify.ElencoOrdini(dataInizio: data, pageSize: 50).ConfigureAwait(false)).ToList();
				Log.Information($"Trovati {elencoOrdini.Count} ordini.");
                return elencoOrdini;
			}
            catch (Exception ex)
            {
				Log.Error(ex, "Errore durante il recupero degli ordini.");
				// An empty list instead of an exception means callers never see the error except
				// in the log.
				return new List<Ordine>();
			}
        }
		#endregion
		#endregion

		#region Dichiarazioni
		//Controlli
		/// <summary>
		/// Controllo RichTextBox
		/// </summary>
		private RichTextBox richTextBox1;

        // Campi
        /// <summary>
        /// Istanza di <see cref="ShopifyAPI"/> utilizzata per la comunicazione con Shopify.
        /// </summary>
        private ShopifyAPI shopify;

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
	}
}

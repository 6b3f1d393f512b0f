/*
 * Holds the connection string, shop address, access token and user id read from impostazioni.json.
 * CaricaImpostazioni deserializes the file into a temporary instance and copies its four values
 * onto the current one. Any read or parse failure is logged and rethrown to the caller.
 */
using Newtonsoft.Json;
using Serilog;
using System;

namespace Dati.Model
{
    public class Impostazioni
    {
        public string dbConnection { get; set; }
        public string url { get; set; }
        public string accessToken { get; set; }
        public int idUtente { get; set; }
        /// <summary>
        /// Metodo per caricare le preferenze
        /// </summary>
        public void CaricaImpostazioni(string percorso)
        {
            try
            {
                string percorsoCartella = AppDomain.CurrentDomain.BaseDirectory;
                // The argument is overwritten here, so the file always comes from the
                // application's base directory.
                percorso = System.IO.Path.Combine(percorsoCartella, "impostazioni.json");
                string prefJSON = System.IO.File.ReadAllText(percorso);
                Impostazioni preferenze = JsonConvert.DeserializeObject<Impostazioni>(prefJSON);
                this.dbConnection = preferenze.dbConnection;
                this.url = preferenze.url;
                this.accessToken = preferenze.accessToken;
                this.idUtente = preferenze.idUtente;
            }
            catch (Exception ex)
            {

                Log.Error(ex.ToString());
                // Rethrowing leaves the fields as they were before the call, because they are
                // assigned only after a successful parse.
                throw;
            }
        }
    }
}

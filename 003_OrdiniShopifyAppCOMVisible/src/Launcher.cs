using System;
using System.Runtime.InteropServices;
using OrdiniShopifyApp;               // servizi core esistenti

namespace OrdiniShopifyAppCOMVisible
{
    // Interfaccia dispatch visibile a VBScript
    [ComVisible(true)]
    [Guid("7b1d5135-2dc6-4f95-af28-6cd6ba91b6f9")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ILauncher
    {
        /// <summary>
        /// Dispatch-only interface, so late-bound scripting clients can call it by name; the member
        /// list and the GUID above form the contract those clients see.
        /// </summary>
        bool RunProgram(string data,
                        string dbConnection,
                        string url,
                        string accessToken,
                        int idUtente);
    }

    // Main classe esposta a COM (ProgID facile)
    [ComVisible(true)]
    [Guid("948adc28-ea0b-46b6-b200-6f2ef48ec3e2")]
    [ProgId("DinamicoShopManager")]
    [ClassInterface(ClassInterfaceType.None)]   // obbliga a usare interfaccia
    public class Launcher : ILauncher
    {
        /// <summary>
        /// Avvia il download ordini Shopify.<br/>
        /// Torna True se tutto OK, False in caso di eccezione.
        /// </summary>
        public bool RunProgram(string data,
                               string dbConnection,
                               string url,
                               string accessToken,
                               int idUtente)
        {
            try
            {
                var connector = new ShopifyConnector(data, dbConnection, url, accessToken, idUtente);
                // Blocks until the async import finishes, because COM callers cannot await; a
                // failure surfaces here as an exception.
                connector.ElaboraAsync().GetAwaiter().GetResult();
                return true;
            }
            catch (Exception)
            {
                // Any exception, including a bad argument, becomes false, so the caller gets no
                // error message.
                return false;
            }
        }
    }
}

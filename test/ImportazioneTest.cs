using Dati.Api;
using OrdiniShopifyApp;
using OrdiniShopifyAppCOMVisible;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace Test
{
    /// <summary>
    /// Importazioni contro il sostituto della Admin API di Shopify (avviato da test.sh con stubs/ShopifyAdmin/negozio.json)
    /// </summary>
    public class ImportazioneTest
    {
        /// <summary>
        /// Thread della finestra con il suo ciclo di messaggi, come nel programma. Mono lega il contesto di
        /// WinForms al primo thread che lo crea: lo si crea qui, prima che il Launcher mostri i suoi dialoghi
        /// </summary>
        private static readonly SynchronizationContext finestra;

        static ImportazioneTest()
        {
            var pronto = new TaskCompletionSource<SynchronizationContext>();
            var thread = new Thread(() => { pronto.SetResult(new WindowsFormsSynchronizationContext()); Application.Run(); }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            finestra = pronto.Task.Result;
        }

        private readonly ShopifyAPI shopify = new ShopifyAPI("localhost", "SHOPIFY_ACCESS_TOKEN");

        [Fact]
        public async Task ElencoOrdini_PagatiEAggiornatiDallaData_SuPiuPagine()
        {
            var ordini = (await shopify.ElencoOrdini(new DateTime(2025, 7, 1), pageSize: 1)).ToList();

            Assert.Equal(new[] { "5001", "5002" }, ordini.Select(o => o.legacyResourceId));
            Assert.Equal("consegna=mattina", string.Join(";", ordini[0].NoteAttributes.Select(a => a.name + "=" + a.value)));
            Assert.Empty(ordini[1].NoteAttributes);

            // Secchio REST vuoto: la richiesta delle note fallisce e la pagina si ripete, senza ordini doppi
            await Task.WhenAll(Enumerable.Range(0, 60).Select(_ => Record.ExceptionAsync(() => shopify.GetNoteAttributesByOrderId("5001"))));
            Assert.Equal(new[] { "5001", "5002" }, (await shopify.ElencoOrdini(new DateTime(2025, 7, 1), pageSize: 1)).Select(o => o.legacyResourceId));
        }

        [Fact]
        public async Task ElencoProdotti_TutteLePagine()
        {
            Assert.Equal(new[] { "Tazza", "Piattino", "Vaso" }, (await shopify.ElencoProdotti(2)).Select(p => p.title));
        }

        [Fact]
        public async Task ElencoOrdini_TokenErrato_FallisceDopoITentativi()
        {
            await Assert.ThrowsAsync<HttpRequestException>(() => new ShopifyAPI("localhost", "sbagliato").ElencoOrdini(new DateTime(2025, 7, 1)));
        }

        [Fact]
        public async Task RispostaConSoliErrori_Eccezione()
        {
            // 1000 per pagina supera il costo massimo di una query: la risposta ha errors e nessun dato
            await Assert.ThrowsAsync<HttpRequestException>(() => shopify.ElencoProdotti(1000));
            await Assert.ThrowsAsync<HttpRequestException>(() => shopify.ElencoOrdini(new DateTime(2025, 7, 1), 1000));
        }

        [Fact]
        public void MainForm_ImportaAlCaricamento()
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ordini.accdb");
            Banca.Nuovo(file);
            MainForm form = null;
            finestra.Send(_ => { form = new MainForm("2025-07-01"); form.Show(); }, null);
            var limite = DateTime.Now.AddSeconds(60);
            while (Banca.Righe(file).Count == 0 && DateTime.Now < limite) Thread.Sleep(100);
            finestra.Send(_ => form.Dispose(), null);

            var righe = Banca.Righe(file);
            Assert.Equal(new[] { "5001 T", "5001 C", "5001 C", "5001 C", "5002 T", "5002 C" }, righe.Select(r => r["IdDocEsterno"] + " " + r["TipoRecord"]));
            Assert.All(righe, r => Assert.Equal(2L, r["idUtenteIns"]));
        }

        [Fact]
        public async Task Launcher_RunProgram_ScriveGliOrdini_OppureAvvisaErrori()
        {
            string file = Path.Combine(Path.GetTempPath(), "launcher-test.db");
            string connessione = Banca.Nuovo(file);
            var chiudi = ChiudiDialogo("Informazione");
            Assert.True(new Launcher().RunProgram("2025-07-01", connessione, "localhost", "SHOPIFY_ACCESS_TOKEN", 5));
            Assert.True(await chiudi);
            Assert.Equal(6, Banca.Righe(file).Count(r => (long)r["idUtenteIns"] == 5));

            connessione = Banca.Nuovo(file);
            chiudi = ChiudiDialogo("Errore");
            new Launcher().RunProgram("non è una data", connessione, "localhost", "SHOPIFY_ACCESS_TOKEN", 5);
            Assert.True(await chiudi);
            Assert.Empty(Banca.Righe(file));

            // Token errato: il dialogo d'errore, nessun "Nessun ordine trovato", e false
            chiudi = ChiudiDialogo("(Errore|Informazione)");
            Assert.False(new Launcher().RunProgram("2025-07-01", connessione, "localhost", "sbagliato", 5));
            Assert.True(await chiudi);
        }

        /// <summary>
        /// Chiude con Invio, come farebbe l'utente, il dialogo con il titolo dato appena è visibile (xdotool sotto Xvfb,
        /// senza window manager); ripete finché il dialogo non è chiuso
        /// </summary>
        private static Task<bool> ChiudiDialogo(string titolo) => Task.Run(() =>
        {
            bool visto = false;
            for (int i = 0; i < 300; i++, Thread.Sleep(200))
            {
                string finestra = Xdotool($"search --onlyvisible --name \"^{titolo}$\"").Split('\n')[0].Trim();
                if (finestra.Length > 0)
                {
                    visto = true;
                    Xdotool($"windowfocus {finestra} key Return");
                }
                else if (visto) return true;
            }
            return false;
        });

        private static string Xdotool(string argomenti)
        {
            using (var p = Process.Start(new ProcessStartInfo("xdotool", argomenti) { RedirectStandardOutput = true, UseShellExecute = false }))
            {
                string uscita = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return uscita;
            }
        }
    }
}

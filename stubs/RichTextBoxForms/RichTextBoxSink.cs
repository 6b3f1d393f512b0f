// Sostituto (stub) del pacchetto Serilog.Sinks.RichTextBoxForms, che qui non è servito:
// solo i membri che MainForm chiama, scritti a partire dal chiamante.
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting.Display;
using Serilog.Sinks.RichTextBoxForms;
using Serilog.Sinks.RichTextBoxForms.Themes;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Serilog
{
    /// <summary>
    /// Estensione di configurazione che scrive i log in una RichTextBox
    /// </summary>
    public static class RichTextBoxSinkExtensions
    {
        /// <summary>
        /// Scrive ogni evento nella RichTextBox secondo il modello, colorato per livello dal tema.
        /// </summary>
        public static LoggerConfiguration RichTextBox(this LoggerSinkConfiguration sinkConfiguration, RichTextBox richTextBox,
            Theme theme, bool autoScroll, string outputTemplate)
        {
            return sinkConfiguration.Sink(new RichTextBoxSink(richTextBox, theme, autoScroll,
                new MessageTemplateTextFormatter(outputTemplate, null)));
        }
    }
}

namespace Serilog.Sinks.RichTextBoxForms
{
    /// <summary>
    /// Sink che accoda il testo alla RichTextBox sul thread della casella
    /// </summary>
    internal class RichTextBoxSink : ILogEventSink
    {
        #region Campi
        private readonly RichTextBox casella;
        private readonly Theme tema;
        private readonly bool scorrimento;
        private readonly MessageTemplateTextFormatter formattatore;
        #endregion

        /// <summary>
        /// Inizializzazione del sink
        /// </summary>
        public RichTextBoxSink(RichTextBox casella, Theme tema, bool scorrimento, MessageTemplateTextFormatter formattatore)
        {
            this.casella = casella;
            this.tema = tema;
            this.scorrimento = scorrimento;
            this.formattatore = formattatore;
        }

        /// <summary>
        /// Scrive un evento
        /// </summary>
        public void Emit(LogEvent logEvent)
        {
            if (casella.IsDisposed) return;
            var testo = new StringWriter();
            formattatore.Format(logEvent, testo);
            Color colore = tema.Colori.TryGetValue(logEvent.Level, out var c) ? c : Color.Black;
            Action accoda = () =>
            {
                casella.SelectionStart = casella.TextLength;
                casella.SelectionLength = 0;
                casella.SelectionColor = colore;
                casella.AppendText(testo.ToString());
                if (scorrimento)
                {
                    casella.SelectionStart = casella.TextLength;
                    casella.ScrollToCaret();
                }
            };
            if (casella.InvokeRequired) casella.BeginInvoke(accoda);
            else accoda();
        }
    }
}

namespace Serilog.Sinks.RichTextBoxForms.Themes
{
    /// <summary>
    /// Colori del testo per livello di log
    /// </summary>
    public class Theme
    {
        /// <summary>
        /// Colore per ogni livello
        /// </summary>
        public IDictionary<LogEventLevel, Color> Colori { get; set; } = new Dictionary<LogEventLevel, Color>();
    }

    /// <summary>
    /// Temi predefiniti
    /// </summary>
    public static class ThemePresets
    {
        /// <summary>
        /// Tema chiaro: testo scuro su fondo bianco
        /// </summary>
        public static Theme Luminous { get; } = new Theme
        {
            Colori =
            {
                [LogEventLevel.Verbose] = Color.Gray,
                [LogEventLevel.Debug] = Color.DimGray,
                [LogEventLevel.Information] = Color.Black,
                [LogEventLevel.Warning] = Color.DarkOrange,
                [LogEventLevel.Error] = Color.Red,
                [LogEventLevel.Fatal] = Color.DarkRed,
            }
        };
    }
}

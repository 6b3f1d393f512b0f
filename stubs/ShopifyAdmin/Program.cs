// Sostituto (stub) della Admin API di Shopify: GraphQL "orders" e "products", REST "orders/{id}.json".
// Serve i dati di un file del negozio dato all'avvio, su HTTPS 127.0.0.1:443.
// Argomenti: file dati, token di accesso, certificato PEM, chiave PEM.
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;

var negozio = JsonNode.Parse(File.ReadAllText(args[0]))!;
var ordini = negozio["orders"]!.AsArray();
var prodotti = negozio["products"]!.AsArray();
string token = args[1];

// Secchio dei costi delle query: 1000 punti, 50 restituiti al secondo; una query che costa più di 1000 non passa mai.
// Oltre il limite la risposta ha stato 200 e solo errors, come quella di GraphQL
const double massimo = 1000, ritmo = 50;
double disponibili = massimo;
var ultimo = DateTime.UtcNow;
// Secchio delle richieste REST: 40 richieste, 2 restituite al secondo; oltre, stato 429
const double massimoRest = 40, ritmoRest = 2;
double disponibiliRest = massimoRest;
var ultimoRest = DateTime.UtcNow;
var blocco = new object();

var builder = WebApplication.CreateBuilder();
builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, 443,
    l => l.UseHttps(X509Certificate2.CreateFromPemFile(args[2], args[3]))));
var app = builder.Build();

app.Use(async (ctx, next) =>
{
    if (ctx.Request.Headers["X-Shopify-Access-Token"] != token)
    {
        ctx.Response.StatusCode = 401;
        await ctx.Response.WriteAsJsonAsync(new { errors = "[API] Invalid API key or access token" });
        return;
    }
    await next();
});

app.MapPost("/admin/api/{versione}/graphql.json", async (HttpRequest richiesta) =>
{
    var corpo = (await JsonNode.ParseAsync(richiesta.Body))!;
    var variabili = corpo["variables"]!;
    int primi = (int)variabili["first"]!;
    string? dopo = (string?)variabili["after"];
    bool suOrdini = ((string)corpo["query"]!).Contains("orders(");

    int costo = primi + 1;
    if (costo > massimo) return Results.Json(new { errors = new[] { new { message = $"Query cost is {costo}, which exceeds the single query max cost limit ({massimo})" } } });
    int rimasti;
    lock (blocco)
    {
        if (!Preleva(ref disponibili, ref ultimo, massimo, ritmo, costo)) return Results.Json(new { errors = new[] { new { message = "Throttled" } } });
        rimasti = (int)disponibili;
    }

    // Ordini: ogni termine "chiave:valore" (o "chiave:>=data") della queryString deve valere
    List<JsonNode> elenco;
    if (suOrdini)
    {
        var termini = ((string?)variabili["queryString"] ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
        elenco = ordini.Where(o => termini.All(t =>
        {
            var (chiave, valore) = (t[..t.IndexOf(':')], t[(t.IndexOf(':') + 1)..]);
            string? campo = (string?)o![chiave];
            return campo != null && (valore.StartsWith(">=")
                ? DateTimeOffset.Parse(campo) >= DateTimeOffset.Parse(valore[2..])
                : string.Equals(campo, valore, StringComparison.OrdinalIgnoreCase));
        })).Select(o => o!["node"]!).ToList();
    }
    else elenco = prodotti.Select(p => p!).ToList();

    // Pagine: il cursore è la posizione nell'elenco filtrato
    int inizio = dopo == null ? 0 : int.Parse(dopo) + 1;
    var pagina = elenco.Skip(inizio).Take(primi).Select((n, i) => new JsonObject
    {
        ["cursor"] = (inizio + i).ToString(),
        ["node"] = n.DeepClone()
    }).ToList();
    var connessione = new JsonObject
    {
        ["edges"] = new JsonArray(pagina.ToArray<JsonNode?>()),
        ["pageInfo"] = new JsonObject
        {
            ["hasNextPage"] = inizio + primi < elenco.Count,
            ["endCursor"] = pagina.LastOrDefault()?["cursor"]?.DeepClone()
        }
    };
    return Results.Json(new JsonObject
    {
        ["data"] = new JsonObject { [suOrdini ? "orders" : "products"] = connessione },
        ["extensions"] = new JsonObject
        {
            ["cost"] = new JsonObject
            {
                ["requestedQueryCost"] = costo,
                ["actualQueryCost"] = costo,
                ["throttleStatus"] = new JsonObject
                {
                    ["maximumAvailable"] = massimo,
                    ["currentlyAvailable"] = rimasti,
                    ["restoreRate"] = ritmo
                }
            }
        }
    });
});

app.MapGet("/admin/api/{versione}/orders/{id}.json", (string id) =>
{
    lock (blocco)
        if (!Preleva(ref disponibiliRest, ref ultimoRest, massimoRest, ritmoRest, 1)) return Results.Json(new { errors = "Exceeded 2 calls per second for api client" }, statusCode: 429);
    var ordine = ordini.FirstOrDefault(o => (string?)o!["node"]!["legacyResourceId"] == id);
    return ordine == null
        ? Results.NotFound(new { errors = "Not Found" })
        : Results.Json(new { order = new JsonObject { ["id"] = long.Parse(id), ["note_attributes"] = ordine["note_attributes"]?.DeepClone() ?? new JsonArray() } });
});

app.Run();

// Riempie il secchio per il tempo passato dall'ultima richiesta e toglie il costo, se i punti bastano
static bool Preleva(ref double disponibili, ref DateTime ultimo, double massimo, double ritmo, double costo)
{
    var adesso = DateTime.UtcNow;
    disponibili = Math.Min(massimo, disponibili + (adesso - ultimo).TotalSeconds * ritmo);
    ultimo = adesso;
    if (costo > disponibili) return false;
    disponibili -= costo;
    return true;
}

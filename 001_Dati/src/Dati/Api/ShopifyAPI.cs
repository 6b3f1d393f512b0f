/*
 * Reads products and paid orders from a Shopify shop's Admin API, using GraphQL for the lists and
 * the REST order endpoint for each order's note attributes. Both list methods page by cursor: each
 * request sends `first` and `after`, appends the returned nodes, then takes `hasNextPage` and
 * `endCursor` to decide whether to continue and where. The order listing wraps each page in
 * retries with exponential backoff, handles HTTP 429, and paces itself from the query cost data.
 * The product listing throws on its first failure. Every request builds its own `HttpClient`
 * carrying the access-token header, and the only shared state is the strings fixed in the
 * constructor.
 */
using Dati.Models.Shopify;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading.Tasks;
using static System.Net.WebRequestMethods;

namespace Dati.Api
{
    /// <summary>
    /// An instance holds only the shop host, token, API version and the endpoint built from them,
    /// so its public methods need no call order.
    /// </summary>
    public class ShopifyAPI
    {



        private string _url { get; }
        private string _accessToken { get; }
        private string _apiVersion { get; }
        /// <summary>
        /// Built once in the constructor and reused for every GraphQL request made by this
        /// instance.
        /// </summary>
        private string graphQlEndpoint { get; }


        public ShopifyAPI(string url, string accessToken, string apiVersion = "2025-07")
        {

            // This assigns a process-wide static setting, so it reaches beyond this instance, and
            // every new instance assigns it again.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            _url = url;
            _accessToken = accessToken;
            _apiVersion = apiVersion;

            graphQlEndpoint = "https://" + _url + "/admin/api/" + _apiVersion + "/graphql.json";
        }

        /// <summary>
        /// Recupera tutti i prodotti dal negozio Shopify utilizzando la GraphQL API
        /// </summary>
        /// <param name="pageSize">Numero di prodotti da recuperare per pagina (default: 50)</param>
        /// <returns>Lista di prodotti</returns>
        public async Task<IEnumerable<Prodotto>> ElencoProdotti(int pageSize = 50)
        {
            // A null cursor on the first request starts at the beginning of the list, and
            // hasNextPage starts true so the loop runs at least once.
            var allProducts = new List<Prodotto>();
            string after = null;
            bool hasNextPage = true;

            while (hasNextPage)
            {
                // Query per recuperare i prodotti da Shopify
                var query = @"
                query Products($first: Int!, $after: String) {
                products(first: $first, after: $after) {
                    pageInfo {
                    hasNextPage
                    hasPreviousPage
                      startCursor
                      endCursor
                    }
                    edges {
                      cursor
                      node {
                        bodyHtml
                        combinedListingRole
                        createdAt
                        customProductType
                        defaultCursor
                        description
                        descriptionHtml
                        descriptionPlainSummary
                        giftCardTemplateSuffix
                        handle
                        hasOnlyDefaultVariant
                        hasOutOfStockVariants
                        hasVariantsThatRequiresComponents
                        id
                        isGiftCard
                        legacyResourceId
                        onlineStorePreviewUrl
                        onlineStoreUrl
                        productType
                        publishedAt
                        requiresSellingPlan
                        sellingPlanGroupCount
                        status
                        storefrontId
                        tags
                        templateSuffix
                        title
                        totalInventory
                        totalVariants
                        tracksInventory
                        updatedAt
                        vendor
                        customAttributes {
                            key
                            value
                        }
                      }
                    }
                  }
                }";

                // Newtonsoft writes the null `after` as JSON null, which the GraphQL variable
                // `$after: String` accepts as "no cursor".
                var requestBody = new
                {
                    query = query,
                    variables = new
                    {
                        first = pageSize,
                        after = after
                    }
                };

                // A new client is created and disposed for each page, and the token header is
                // added again every time.
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Clear();
                    client.DefaultRequestHeaders.Add("X-Shopify-Access-Token", _accessToken);
                    client.DefaultRequestHeaders.Add("Accept", "application/json");

                    var content = new StringContent(
                        Newtonsoft.Json.JsonConvert.SerializeObject(requestBody),
                        Encoding.UTF8,
                        "application/json"
                    );

                    var response = await client.PostAsync(graphQlEndpoint, content);
                    // Any non-2xx status throws at once here, because this method has no retry
                    // loop.
                    response.EnsureSuccessStatusCode();

                    var responseContent = await response.Content.ReadAsStringAsync();

                    // Converte la risposta JSON nell'oggetto ProductRootobject
                    var rootObject = JsonConvert.DeserializeObject<ProductRootobject>(responseContent);

                    // A response with no edges, for example an error payload for a throttled query,
                    // throws with its first error message. This call does not retry or wait for
                    // throttling.
                    if (rootObject?.data?.products?.edges == null)
                    {
                        // When the payload has no errors array the message is null, so the
                        // exception carries its default text.
                        throw new HttpRequestException(rootObject?.errors?.FirstOrDefault()?.message);
                    }

                    // Aggiunge i prodotti alla lista
                    foreach (var edge in rootObject.data.products.edges)
                    {
                        // Nodes are appended in the order the API returns them, page after page.
                        allProducts.Add(edge.node);
                    }

                    // Controlla se ci sono altre pagine
                    hasNextPage = rootObject.data.products.pageInfo.hasNextPage;
                    // The last cursor of this page becomes `after` for the next request. An empty
                    // edges list ends with hasNextPage false, so an empty shop returns an empty
                    // list.
                    after = rootObject.data.products.pageInfo.endCursor;
                }
            }

            return allProducts;
        }

        /// <summary>
        /// Recupera tutti gli ordini dal negozio Shopify utilizzando la GraphQL API
        /// </summary>
        /// <param name="pageSize">Numero di ordini da recuperare per pagina (default: 50)</param>
        /// <returns>Lista di ordini</returns>
        public async Task<IEnumerable<Model.Ordine>> ElencoOrdini(DateTime? dataInizio = null, int pageSize = 50)
        {
            var allOrders = new List<Model.Ordine>();
            string after = null;
            bool hasNextPage = true;

            // The value is written without any time-zone conversion, and T and Z are copied as
            // literal characters.
            string dataInizioStr = dataInizio?.ToString("yyyy-MM-ddTHH:mm:ssZ"); // ISO 8601

            while (hasNextPage)
            {
                string query = @"
query Orders($first: Int!, $after: String, $queryString: String!) {
  orders(
    first: $first,
    after: $after,
    query: $queryString
  ) {
    edges {
      cursor
      node {
        legacyResourceId
        name
        note        
        email
        createdAt
        customAttributes {
                key
                value
            }
        customer {
          id
          legacyResourceId
          firstName
          lastName
          defaultEmailAddress { emailAddress }
          displayName
          addresses {
            city zip phone province country address1 address2
          }
        }
        transactions {
            gateway
        }
        taxLines {
            rate
            title
      }
        totalDiscountsSet { shopMoney { amount currencyCode } }
        currentSubtotalPriceSet { shopMoney { amount currencyCode } }
        originalTotalPriceSet { shopMoney { amount currencyCode } }
        totalShippingPriceSet { shopMoney { amount currencyCode } }
        billingAddress { address1 address2 name phone city country countryCodeV2 zip provinceCode province }
        shippingAddress { address1 address2 name phone city country countryCodeV2 zip provinceCode province }
        lineItems(first: 50) {
          edges {
            cursor
            node {
              title quantity sku variantTitle
              originalUnitPriceSet { shopMoney { amount currencyCode } }
            }
          }
          pageInfo { hasNextPage endCursor }
        }
      }
    }
    pageInfo { hasNextPage endCursor }
  }
}";

                // Logged only for the first page, since the query text is the same for every page.
                if (after == null) Log.Verbose("Query elenco ordini:\n" + query);

                string queryStr = "financial_status:paid"; // default
                // With a start date, both terms are sent in one search string, so only paid orders
                // updated at or after that instant are matched. The string is identical on every
                // page.
                if (dataInizio != null) queryStr = "updated_at:>=" + dataInizioStr + " financial_status:paid";

                // The null `after` on the first page serializes as JSON null, as in the product
                // request.
                var variables = new Dictionary<string, object>
{
    { "first", pageSize },
    { "after", after },
    { "queryString", queryStr }
};

                var requestBody = new { query = query, variables = variables };

                // The retry counters are reset for each page. Errors wait 1000, 2000, 4000, 8000,
                // 16000 ms, and the sixth failure rethrows. A 429 response waits in the same way
                // and shares retryCount with the errors; past maxRetries it fails like them.
                int maxRetries = 5;
                int retryCount = 0;
                bool success = false;
                int delayMs = 0;

                // Repeats the same page request, with the same cursor, until it succeeds or the
                // catch rethrows.
                while (!success)
                {
                    // Each attempt gets a fresh client with a 30-second timeout. A timeout
                    // surfaces as an exception and takes the retry path below.
                    using (var client = new HttpClient())
                    {
                        client.Timeout = TimeSpan.FromSeconds(30);
                        client.DefaultRequestHeaders.Clear();
                        client.DefaultRequestHeaders.Add("X-Shopify-Access-Token", _accessToken);
                        client.DefaultRequestHeaders.Add("Accept", "application/json");

                        var content = new StringContent(
                            Newtonsoft.Json.JsonConvert.SerializeObject(requestBody),
                            Encoding.UTF8,
                            "application/json"
                        );

                        try
                        {
                            var response = await client.PostAsync(graphQlEndpoint, content);

                            if ((int)response.StatusCode == 429)
                            {
                                // At the limit, this call throws inside the try. The catch then
                                // sees retryCount already at maxRetries and rethrows, so no sixth
                                // wait happens.
                                if (retryCount >= maxRetries) response.EnsureSuccessStatusCode();
                                // Post-increment: the first 429 waits 2^0 × 1000 = 1000 ms and
                                // leaves retryCount at 1.
                                delayMs = (int)Math.Pow(2, retryCount++) * 1000;
                                Log.Warning("Throttling rilevato. Attesa di {Delay} ms...", delayMs);
                                await Task.Delay(delayMs);
                                // Leaves the using block, which disposes the client, and goes back
                                // to the retry loop without touching success.
                                continue; // riprova
                            }

                            response.EnsureSuccessStatusCode();

                            var responseContent = await response.Content.ReadAsStringAsync();

                            var json = JsonConvert.DeserializeObject<JObject>(responseContent);

                            // Usa il campo extensions per il throttling se presente
                            var cost = json["extensions"]?["cost"];

                            if (cost != null)
                            {
                                // Missing throttle fields fall back to 1000 available and a
                                // restore rate of 50, which skips the wait below.
                                int currentlyAvailable = cost["throttleStatus"]?["currentlyAvailable"]?.Value<int>() ?? 1000;
                                int restoreRate = cost["throttleStatus"]?["restoreRate"]?.Value<int>() ?? 50;

                                Log.Debug("Throttling: currentlyAvailable={Available}, restoreRate={Rate}", currentlyAvailable, restoreRate);

                                // Se la disponibilità è bassa, calcola il delay da rispettare
                                if (currentlyAvailable < 200)
                                {
                                    // Example: 100 available at restore rate 50 gives (200 − 100)
                                    // / 50 × 1000 = 2000 ms. 190 available gives 200 ms, which is
                                    // raised to 500. The wait comes after this page's response, so
                                    // it delays the page's processing and the next request.
                                    int waitMs = (int)((200 - currentlyAvailable) / (double)restoreRate * 1000);
                                    waitMs = Math.Max(waitMs, 500); // almeno 500ms
                                    Log.Debug("Attesa di {Delay} ms per evitare throttling...", waitMs);
                                    await Task.Delay(waitMs);
                                }
                            }

                            // Deserializza nel tuo RootObject
                            var rootObject = json.ToObject<Dati.Model.OrderRootObject>();

                            // A response without edges, such as an errors payload for a throttled
                            // query, throws with its first error message and takes the retry path.
                            if (rootObject?.data?.orders?.edges == null)
                            {
                                throw new HttpRequestException(rootObject?.errors?.FirstOrDefault()?.message);
                            }

                            // Errors that arrive alongside usable edges are only logged, first
                            // message only, and the page is still processed.
                            if (rootObject?.errors != null && rootObject?.errors?.Count() > 0) Log.Error(rootObject.errors[0].message);

                            // Recupero note attributes per ogni ordine
                            foreach (var ordine in rootObject.data.orders.edges.Select(e => e.node))
                            {
                                // One REST call per order, made one after another, so a full page
                                // of 50 costs 51 requests. These calls are not part of the GraphQL
                                // cost pacing above.
                                var attrs = await GetNoteAttributesByOrderId(ordine.legacyResourceId);
                                ordine.NoteAttributes = attrs;
                            }

                            // Aggiungi ordini recuperati
                            allOrders.AddRange(rootObject.data.orders.edges.Select(e => e.node));

                            hasNextPage = rootObject.data.orders.pageInfo.hasNextPage;
                            after = rootObject.data.orders.pageInfo.endCursor;
                            // success is set last, so an exception anywhere above, including from
                            // a note-attribute request, sends the whole page back through the
                            // retry path; its orders are added only once all their notes are read.
                            success = true;
                        }
                        catch (Exception ex)
                        {
                            // retryCount counts 429 waits and exceptions together, so five retries
                            // of any mix exhaust it.
                            if (retryCount >= maxRetries)
                            {
                                Log.Error(ex, "Errore persistente nella chiamata GraphQL");
                                // `throw;` keeps the original stack trace. Orders gathered from
                                // earlier pages are lost with the exception.
                                throw;
                            }

                            // Example: the third failure has retryCount 2, so it waits 4000 ms and
                            // retryCount becomes 3. The log shows the incremented count, so the
                            // first retry reads #1 with 1000 ms.
                            delayMs = (int)Math.Pow(2, retryCount++) * 1000;
                            Log.Warning("Errore nella chiamata. Retry #{Retry} dopo {Delay} ms", retryCount, delayMs);
                            await Task.Delay(delayMs);
                        }
                    }
                }
            }

            return allOrders;
        }

        /// <summary>
        /// A single REST GET with no retry of its own. A non-2xx status throws to the caller, which
        /// in the order listing sends the whole page back through its retries.
        /// </summary>
        public async Task<List<NoteAttribute>> GetNoteAttributesByOrderId(string orderId)
        {
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Clear();
                client.DefaultRequestHeaders.Add("X-Shopify-Access-Token", _accessToken);
                client.DefaultRequestHeaders.Add("Accept", "application/json");

                // Endpoint REST per singolo ordine
                string url = $"https://{_url}/admin/api/{_apiVersion}/orders/{orderId}.json";

                var response = await client.GetAsync(url);
                response.EnsureSuccessStatusCode();

                var json = await response.Content.ReadAsStringAsync();

                // Parse JSON
                var orderObject = JsonConvert.DeserializeObject<JObject>(json);
                JToken attributes = orderObject["order"]?["note_attributes"];

                // A response without an "order" object or without "note_attributes" yields an
                // empty list rather than null.
                if (attributes == null) return new List<NoteAttribute>();

                // Each array element's name and value properties map onto NoteAttribute by
                // property name.
                return attributes.ToObject<List<NoteAttribute>>();
            }
        }
        /// <summary>
        /// Writes a fixed Information entry through the static Serilog logger, so it shows only
        /// where Log.Logger has been configured.
        /// </summary>
        public void TestLog()
        {
            Log.Information("Prova");
        }

        /// <summary>
        /// Lower-case property names mirror the JSON keys read from the REST order response. The
        /// order listing stores these lists on each order as NoteAttributes.
        /// </summary>
        public class NoteAttribute
        {
            public string name { get; set; }
            public string value { get; set; }
        }
    }
}

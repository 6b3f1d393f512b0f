/*
 * Classes into which the GraphQL products response is deserialized: a page of product edges with
 * cursors, paging info in both directions, and query cost. The short names Data, Edge, Pageinfo,
 * Extensions, Cost and Throttlestatus also exist in Dati.Model with other shapes, so code
 * importing both namespaces must qualify them. Errors reuse Dati.Model.Errori.
 */
using System;

namespace Dati.Models.Shopify
{
    /// <summary>
    /// Root of the GraphQL products response: data holds the product page, extensions the query
    /// cost, errors the messages of a failed query.
    /// </summary>
    public class ProductRootobject
    {
        public Dati.Model.Errori[] errors { get; set; }
        public Data data { get; set; }
        public Extensions extensions { get; set; }
    }

    public class Data
    {
        public Products products { get; set; }
    }

    public class Products
    {
        public Pageinfo pageInfo { get; set; }
        /// <summary>
        /// Each edge carries one product (node) and the cursor used to resume paging from it.
        /// </summary>
        public Edge[] edges { get; set; }
    }

    public class Pageinfo
    {
        public bool hasNextPage { get; set; }
        public bool hasPreviousPage { get; set; }
        /// <summary>
        /// Unlike the orders page info, this one also exposes startCursor and hasPreviousPage, so
        /// backward paging is possible.
        /// </summary>
        public string startCursor { get; set; }
        public string endCursor { get; set; }
    }

    public class Edge
    {
        public string cursor { get; set; }
        public Prodotto node { get; set; }
    }

    public class Prodotto
    {
        public string bodyHtml { get; set; }
        public object combinedListingRole { get; set; }
        /// <summary>
        /// Parsed straight into DateTime by Newtonsoft.Json, unlike order dates, which stay
        /// strings.
        /// </summary>
        public DateTime createdAt { get; set; }
        public string customProductType { get; set; }
        public string defaultCursor { get; set; }
        public string description { get; set; }
        public string descriptionHtml { get; set; }
        public string descriptionPlainSummary { get; set; }
        public string giftCardTemplateSuffix { get; set; }
        public string handle { get; set; }
        public bool hasOnlyDefaultVariant { get; set; }
        public bool hasOutOfStockVariants { get; set; }
        public bool hasVariantsThatRequiresComponents { get; set; }
        public string id { get; set; }
        public bool isGiftCard { get; set; }
        public string legacyResourceId { get; set; }
        public string onlineStorePreviewUrl { get; set; }
        public object onlineStoreUrl { get; set; }
        public string productType { get; set; }
        /// <summary>
        /// Nullable, so a JSON null for a product that is not published deserializes without error.
        /// </summary>
        public DateTime? publishedAt { get; set; }
        public bool requiresSellingPlan { get; set; }
        public int sellingPlanGroupCount { get; set; }
        public string status { get; set; }
        public string storefrontId { get; set; }
        public string[] tags { get; set; }
        public string templateSuffix { get; set; }
        public string title { get; set; }
        public int totalInventory { get; set; }
        public int totalVariants { get; set; }
        public bool tracksInventory { get; set; }
        public DateTime updatedAt { get; set; }
        public string vendor { get; set; }
    }

    public class Extensions
    {
        public Cost cost { get; set; }
    }

    public class Cost
    {
        /// <summary>
        /// Numeric here, whereas the orders model keeps the same cost fields as strings.
        /// </summary>
        public int requestedQueryCost { get; set; }
        public int actualQueryCost { get; set; }
        public Throttlestatus throttleStatus { get; set; }
    }

    public class Throttlestatus
    {
        public float maximumAvailable { get; set; }
        public int currentlyAvailable { get; set; }
        public float restoreRate { get; set; }
    }
}

/*
 * Classes into which Newtonsoft.Json maps the shop's GraphQL orders response: the root holds
 * errors, the data with the order page, and the query-cost extensions. Orders and their line items
 * are each wrapped in edges carrying a cursor, with a page-info object whose endCursor and
 * hasNextPage describe the next page. Monetary amounts stay strings and are parsed later with
 * invariant culture by AccessDB, which also reads createdAt with a fixed month-first pattern.
 * Property names match the JSON fields, since no attributes rename them.
 */
using System.Collections.Generic;

namespace Dati.Model
{
    public class OrderRootObject
    {
        /// <summary>
        /// Filled when the query fails; the same type is reused by the products root object.
        /// </summary>
        public Errori[] errors { get; set; }
        public Data data { get; set; }
        public Extensions extensions { get; set; }
    }

    public class Errori
    {
        public string message { get; set; }
    }

    public class Data
    {
        public Orders orders { get; set; }
    }

    public class Orders
    {
        /// <summary>
        /// Each edge wraps one order (node) and its cursor; pageInfo tells whether more orders
        /// remain after endCursor.
        /// </summary>
        public Edge[] edges { get; set; }
        public Pageinfo pageInfo { get; set; }
    }

    public class Pageinfo
    {
        public bool hasNextPage { get; set; }
        public string endCursor { get; set; }
    }

    public class Edge
    {
        public string cursor { get; set; }
        public Ordine node { get; set; }
    }

    public class Ordine
    {
        public string id { get; set; }
        public string legacyResourceId { get; set; }
        public string email { get; set; }
        /// <summary>
        /// Kept as text; AccessDB parses it with the pattern "MM/dd/yyyy HH:mm:ss", so any other
        /// layout throws during the write.
        /// </summary>
        public string createdAt { get; set; }
        public string name { get; set; }
        public string note { get; set; }
        public Totaldiscountsset totalDiscountsSet { get; set; }
        public Originaltotalpriceset originalTotalPriceSet { get; set; }
        public Currentsubtotalpriceset currentSubtotalPriceSet { get; set; }
        public Totalshippingpriceset totalShippingPriceSet { get; set; }
        /// <summary>
        /// AccessDB reads the gateway of the first entry only, to pick the payment code.
        /// </summary>
        public Transaction[] transactions { get; set; }
        public Address billingAddress { get; set; }
        public Address shippingAddress { get; set; }
        public Lineitems lineItems { get; set; }
        public Customer customer { get; set; }

        public List<Dati.Api.ShopifyAPI.NoteAttribute> NoteAttributes { get; set; }
        /// <summary>
        /// AccessDB reads only the first entry, expecting key "vat_number".
        /// </summary>
        public CustomAttributes[] customattributes { get; set; }
        /// <summary>
        /// Only the first entry is used by AccessDB: its rate is a fraction (0.22 for 22%) and its
        /// title supplies the country prefix for non-Italian addresses.
        /// </summary>
        public Taxes[] taxLines { get; set; }
    }

    public class CustomAttributes
    { 
        public string key { get; set; }
        public string value { get; set; }
    }

    public class Totaldiscountsset
    {
        public Shopmoney shopMoney { get; set; }
    }

    public class Shopmoney
    {
        /// <summary>
        /// Decimal amount as text, parsed with invariant culture, so a dot is the decimal
        /// separator.
        /// </summary>
        public string amount { get; set; }
        public string currencyCode { get; set; }
    }

    public class Originaltotalpriceset
    {
        public Shopmoney shopMoney { get; set; }
    }

    public class Currentsubtotalpriceset
    {
        public Shopmoney shopMoney { get; set; }
    }

    public class Totalshippingpriceset
    {
        public Shopmoney shopMoney { get; set; }
    }

    public class Address
    {
        public string address1 { get; set; }
        public string address2 { get; set; }
        public string name { get; set; }
        public string phone { get; set; }
        public string city { get; set; }
        public string province { get; set; }
        public string country { get; set; }
        public string zip { get; set; }
        public string countryCodeV2 { get; set; }
        public string provinceCode { get; set; }
    }

    public class Lineitems
    {
        /// <summary>
        /// Line items are paged separately from orders, hence the distinct Edge1 and Pageinfo1
        /// types.
        /// </summary>
        public Edge1[] edges { get; set; }
        public Pageinfo1 pageInfo { get; set; }
    }

    public class Pageinfo1
    {
        public bool hasNextPage { get; set; }
        public string endCursor { get; set; }
    }

    public class Edge1
    {
        public string cursor { get; set; }
        public Riga node { get; set; }
    }

    public class Riga
    {
        public string title { get; set; }
        /// <summary>
        /// Text rather than a number; an empty value makes AccessDB skip the row.
        /// </summary>
        public string quantity { get; set; }
        /// <summary>
        /// Left as object so any JSON form deserializes; AccessDB writes its ToString() result, or
        /// null when that is empty.
        /// </summary>
        public object sku { get; set; }
        public string variantTitle { get; set; }
        public Originalunitpriceset originalUnitPriceSet { get; set; }
    }

    public class Originalunitpriceset
    {
        public Shopmoney2 shopMoney { get; set; }
    }

    public class Shopmoney2
    {
        public string amount { get; set; }
        public string currencyCode { get; set; }
    }

    public class Customer
    {
        public string id { get; set; }
        public string legacyResourceId { get; set; }
        public string displayName { get; set; }
        public string firstName { get; set; }
        public string lastName { get; set; }
        public Address[] addresses { get; set; }
        public DefaultEmailAddress defaultemailaddress { get; set; }
    }


    public class DefaultEmailAddress
    {
        public string emailAddress { get; set; }
    }

    public class Extensions
    {
        public Cost cost { get; set; }
    }

    public class Cost
    {
        public string requestedQueryCost { get; set; }
        public string actualQueryCost { get; set; }
        public Throttlestatus throttleStatus { get; set; }
    }

    public class Throttlestatus
    {
        public string maximumAvailable { get; set; }
        public string currentlyAvailable { get; set; }
        public string restoreRate { get; set; }
    }
    public class Transaction
    {
        /// <summary>
        /// Compared case-insensitively with the keys of AccessDB's payment code table.
        /// </summary>
        public string gateway { get; set; } // Es. "shopify_payments", "paypal", "manual"
    }

    public class Taxes
    {
        /// <summary>
        /// Converted to decimal and multiplied by 100 to build the tax code.
        /// </summary>
        public float rate { get; set; }

        public string title { get; set; }
    }
}

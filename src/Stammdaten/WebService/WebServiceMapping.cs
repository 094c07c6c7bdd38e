/*
 * Plain Newtonsoft.Json data classes whose lowercase property names follow the keys of the web
 * service replies. One reply is a table with metadata and items, the other a list describing
 * collections, and each is wrapped together with a status Result.
 */
using System.Collections.Generic;
using System.Web.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SOSTAT.Services.Stammdaten.WebService
{
    internal class Collection
    {
        public string code { get; set; }
        public string name { get; set; }
        public string lastupdate { get; set; }
        public int estimatedsize { get; set; }
    }

    internal class GetTableResponse
    {
        public Metadata metadata { get; set; }
        public List<Item> items { get; set; }
    }

    internal class GetTableRootObject
    {
        public Result result { get; set; }
        public GetTableResponse response { get; set; }
    }

    /// <summary>
    /// value is the key several strategies write into their primary key column. labels supply the
    /// name text through their first entry, validity holds the dates and scope read by ScopeMapper,
    /// and additionaldata is read by AdditionalDataHelper.
    /// </summary>
    internal class Item
    {
        public string value { get; set; }
        public string type { get; set; }
        public List<Label> labels { get; set; }
        public Validity validity { get; set; }
        public List<JObject> additionaldata { get; set; }
    }

    internal class Label
    {
        public string language { get; set; }
        public string label { get; set; }
    }

    internal class ListResponse
    {
        public List<Collection> collections { get; set; }
    }

    internal class ListResponseRootObject
    {
        public Result result { get; set; }
        public ListResponse response { get; set; }
    }

    internal class Metadata
    {
        public string code { get; set; }
        public string name { get; set; }
        public string lastupdate { get; set; }
    }

    internal class Result
    {
        public string status { get; set; }
        public string message { get; set; }
    }

}

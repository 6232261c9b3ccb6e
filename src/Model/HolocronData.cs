/*
 * Nested JSON shape for a response that contains a viewer and its list of keystone keys. Each key
 * has a license key, a default flag and a list of entitlements. Each entitlement carries its term
 * start and end dates, the purchased and used volume, and a list of products with a name and a
 * code. JSON fields that are missing leave the .NET defaults in place: null for objects and lists,
 * false, 0 and DateTime.MinValue.
 */
using razorjson = Newtonsoft.Json;

namespace Draberia.Model
{
    public class HolocronData
    {
        /// <summary>
        /// The outer JSON key is "Data" with a capital D, unlike the camel-case keys further down.
        /// </summary>
        [razorjson::JsonProperty(PropertyName = "Data")]
        public Data Data { get; set; }
    }

    public class Data
    {
        [razorjson::JsonProperty(PropertyName = "viewer")]
        public Viewer Viewer { get; set; }
    }

    public class Viewer
    {
        [razorjson::JsonProperty(PropertyName = "keystoneKeys")]
        public System.Collections.Generic.List<KeystoneKey> KeystoneKeys { get; set; }
    }

    public class KeystoneKey
    {
        [razorjson::JsonProperty(PropertyName = "licenseKey")]
        public string LicenseKey { get; set; }
        [razorjson::JsonProperty(PropertyName = "default")]
        public bool Default { get; set; }
        [razorjson::JsonProperty(PropertyName = "entitlements")]
        public System.Collections.Generic.List<Entitlement> Entitlements { get; set; }
    }

    public class Entitlement
    {
        [razorjson::JsonProperty(PropertyName = "termStartsOn")]
        public System.DateTime TermStartsOn { get; set; }
        [razorjson::JsonProperty(PropertyName = "termEndsOn")]
        public System.DateTime TermEndsOn { get; set; }
        [razorjson::JsonProperty(PropertyName = "volumePurchased")]
        public int VolumePurchased { get; set; }
        [razorjson::JsonProperty(PropertyName = "volumeUsed")]
        public int VolumeUsed { get; set; }
        /// <summary>
        /// Holds a JSON array of products despite the singular property name.
        /// </summary>
        [razorjson::JsonProperty(PropertyName = "product")]
        public System.Collections.Generic.List<Product> Product { get; set; }
    }

    public class Product
    {
        [razorjson::JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
        [razorjson::JsonProperty(PropertyName = "code")]
        public string Code { get; set; }
    }
}

/*
 * Loads and saves JSON text through coroutines, and converts between MiniJSON dictionary trees and
 * Unity JsonUtility objects. CollectionToJsonObject turns each item into JSON with JsonUtility and
 * reparses it with MiniJSON, so a collection becomes an object keyed "0", "1" and so on.
 * JsonArrayToCollection reverses this. JsonObjToDict turns such a parsed object into a typed
 * dictionary, and FormatJson pretty-prints a compact JSON string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using Facebook.MiniJSON;
using UnityEngine;
using com.galrarex;

public class JsonUtils {

    const string INDENT_STRING = "    ";

    public JsonUtils () {}
	
	/// <summary>
	/// Coroutine: a path containing "://" is fetched with WWW and yields until the download
	/// finishes, and any other path is read from disk if the file exists. The callback always
	/// receives a string, which is empty when the local file is missing.
	/// </summary>
	public static IEnumerator LoadJson (string filePath, Action<string> callback) {

        string jsonResult = string.Empty;

        if (filePath.Contains("://")) {
            // Load from server
            WWW www = new WWW(filePath);
            yield return www;
            jsonResult = www.text;

        } else if (File.Exists(filePath)) {
            // Load from disk
            jsonResult = File.ReadAllText(filePath);
        }

        if (callback != null) callback(jsonResult);

    }

    /// <summary>
    /// A path containing "://" yields one frame and reports false. Any other path is overwritten
    /// with json and reports true, so the callback runs only after File.WriteAllText returns.
    /// </summary>
    public static IEnumerator SaveJson (string json, string filePath, Action<bool> callback = null) {

        bool success = false;

        if (filePath.Contains("://")) {

            yield return null;

            Debug.LogWarning("Write to server not yet supported");

        } else {
            File.WriteAllText(filePath, json);
            success = true;
        }

        if (callback != null) callback(success);
    }

    public static object Deserialize(string json) {
        return Json.Deserialize(json);
    }
    public static string Serialize(object data) {
        return Json.Serialize(data);
    }

    // Array doesn't work, need dictionary
    public static IEnumerable CollectionToJsonObject<T>(IEnumerable<T> collection)
    {
        // Running index that becomes each item's key: three items give keys "0", "1" and "2", so
        // keys never collide.
        int n = 0;

        Dictionary<string, object> jsonObject = new Dictionary<string, object>();

        foreach (T item in collection)
        {
            string json = JsonUtility.ToJson(item);

            // The item goes to JsonUtility text and back through MiniJSON, so the stored value is
            // a plain Dictionary<string, object> that Json.Serialize can write.
            jsonObject.Add(n++.ToString(), Json.Deserialize(json) as Dictionary<string, object>);
        }

        // Declared as IEnumerable, but the caller gets the Dictionary itself, ready to nest in a
        // larger MiniJSON tree.
        return jsonObject;
    }

    public static IEnumerable<T> JsonArrayToCollection<T>(object jsonArray)
    {
        
        // bail if not an object (supposed to be) for PropertyBags
        if (!(jsonArray is Dictionary<string, object>)) return null;

        List <T> collection = new List<T>();

        // Keys are ignored. Each value is turned back into text because JsonUtility.FromJson reads
        // strings, and items are appended in the dictionary's enumeration order.
        foreach(KeyValuePair<string, object> val in jsonArray as Dictionary<string, object>) {
            string json = Json.Serialize(val.Value); // we don't need to deserialize then serialize, but we need the String obj that is returned

            T item = JsonUtility.FromJson<T>(json);

            collection.Add(item);
        }

        return collection;
    }

    // Converting from json complex objects to C# native dictionaries!
    public static Dictionary<TKey,TValue> JsonObjToDict<TKey,TValue>(object jsonObj)
    {
        // bail if not an object (supposed to be) for PropertyBags
        if (!(jsonObj is Dictionary<string, object>)) return null;

        // Keys go through TKey's TypeConverter from their string form. Values use TValue's
        // converter when it accepts the value's runtime type, else Convert.ChangeType for numbers,
        // so a long 256 lands as int 256 when TValue is int. Null or unconvertible values are
        // skipped.
        Dictionary<TKey,TValue> dict = new Dictionary<TKey, TValue>();

        foreach(KeyValuePair<string, object> val in jsonObj as Dictionary<string, object>) {

            TKey key;
            TValue value;

            TypeConverter keyConverter = TypeDescriptor.GetConverter(typeof(TKey));

            if (keyConverter != null)
            { 
                key = (TKey)keyConverter.ConvertFromString(val.Key);
            }  else {
                Debug.LogWarning("JsonObjToDict couldn't convert key: " + val.Key);
                continue;
            }

            // Null JSON values are dropped before any converter runs, which also keeps
            // IsNumericType from receiving null.
            if (val.Value == null) continue;
            TypeConverter valueConverter = TypeDescriptor.GetConverter(typeof(TValue));
            if (valueConverter != null && valueConverter.CanConvertFrom(val.Value.GetType())) {
                value = (TValue)valueConverter.ConvertFrom(val.Value);
            } else if (IsNumericType(val.Value)) {
                value = (TValue)System.Convert.ChangeType(val.Value, typeof(TValue));
            }
            else 
            {
                Debug.LogWarning("JsonObjToDict couldn't convert value for " + val.Key + ": " + val.Value.ToString() + " (" + typeof(TValue) + "->" + val.Value.GetType() + ")");

                continue;
            }

            if (key != null && value != null) {
                // Add throws if two string keys convert to the same TKey, for example "1" and "01"
                // with int keys.
                dict.Add(key, value);
            }

        }

        return dict;
    }

    public static bool IsNumericType(object o)
    {   

        // Matches every built-in integer and floating-point type plus decimal. Bool, char and
        // string return false, and o must not be null.
        switch (Type.GetTypeCode(o.GetType()))
        {
            case TypeCode.Byte:
            case TypeCode.SByte:
            case TypeCode.UInt16:
            case TypeCode.UInt32:
            case TypeCode.UInt64:
            case TypeCode.Int16:
            case TypeCode.Int32:
            case TypeCode.Int64:
            case TypeCode.Decimal:
            case TypeCode.Double:
            case TypeCode.Single:
                return true;
            default:
                return false;
        }
    }

    public static void TestJSON()
    {
        // Round-trip check: location configs go out through CollectionToJsonObject and
        // Json.Serialize, come back through Json.Deserialize and JsonArrayToCollection, and the
        // first name is logged.
        Dictionary<string, object> jsonRoot = new Dictionary<string, object>() {

            { "locations", CollectionToJsonObject(GameData.Get.locationConfig) },
        };

        string serialized = Json.Serialize(jsonRoot);

        Debug.Log("serialize: " + serialized);

        var deserialized = Json.Deserialize(serialized) as Dictionary<string, object>;

        var locConfig = JsonArrayToCollection<LocationConfig>(deserialized["locations"]) as List<LocationConfig>;
        Debug.Log("from json " + locConfig[0].name);

        // Example of a "native" Json object being loaded into an object
        string testJson = "{ \"array\": [1.44,2,3], \"name\": \"DUCK\",\"object\": {\"key1\":\"value1\", \"key2\":256}, \"string\": \"The quick brown fox \\\"jumps\\\" over the lazy dog \", \"unicode\": \"\\u3041 Menú sesión\", \"int\": 65536, \"float\": 3.1415926, \"bool\": true, \"null\": null }";

        // Parses a hand-written literal directly into LocationConfig, and a UnityException from
        // JsonUtility is logged rather than thrown.
        try {
            var testLocConfig = JsonUtility.FromJson<LocationConfig>(testJson);

            Debug.Log("test " + testLocConfig.name);            
        } catch (UnityException e) {
           Debug.Log("exc " + e.Message);
        }

    }

    /// <summary>
    /// Copies str one character at a time and adds line breaks and INDENT_STRING indentation only
    /// outside string literals. For {"a":1} the output is {, then a new line with four spaces and
    /// "a": 1, then a new line and }. Whitespace already in str is copied unchanged.
    /// </summary>
    public static string FormatJson (string str)
    {
        int tabCounter = 0;
        // True while the scan is inside a quoted string, where braces, commas and colons are
        // copied with no formatting.
        bool hasStringValue = false;

        var sb = new StringBuilder();

        for (var i = 0; i < str.Length; i++)
        {
            char character = str[i];

            switch (character)
            {
                case '{' :
                case '[' :
                    sb.Append(character);
                    if (!hasStringValue) 
                    { 
                        sb.AppendLine();

                        // Depth rises before indenting, so the first member of a top-level object
                        // gets one level.
                        Enumerable.Range(0, ++tabCounter).Each(item => sb.Append(INDENT_STRING));
                    }
                    break;

                case '}' :
                case ']' :
                    if (!hasStringValue) 
                    {
                        sb.AppendLine();

                        // Closers lower the depth first, so the closing brace lines up with the
                        // line of its opener.
                        Enumerable.Range(0, --tabCounter).Each(item => sb.Append(INDENT_STRING));
                    }
                    sb.Append(character);
                    break;

                case '"' :
                    sb.Append(character);

                    // check for escaped value ie \"
                    bool escaped = false;
                   
                    int j = i;
                    // Counts the backslashes just before the quote, and an odd count means the
                    // quote is escaped. For \\" the two backslashes flip escaped twice, so the
                    // quote still ends the string.
                    while(j > 0 && str[--j] == '\\')
                    {
                        escaped = !escaped;
                    }

                    if (!escaped) 
                    {
                        hasStringValue = !hasStringValue;
                    }

                    break;

                case ',':

                    sb.Append(character);

                    if (!hasStringValue) 
                    {
                        sb.AppendLine();

                        Enumerable.Range(0, tabCounter).Each(item => sb.Append(INDENT_STRING));
                    }
                    break;

                case ':':
                    sb.Append(character);

                    if (!hasStringValue) 
                    {
                        sb.Append(" ");
                    }

                    break;

                default :
                    sb.Append(character);
                    break;

            }

        }

        return sb.ToString();
    }
}

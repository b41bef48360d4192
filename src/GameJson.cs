/*
 * Parses a JSON string into a top-level dictionary and reads entries by key, or by numeric id
 * turned into its decimal string.
 */
using UnityEngine;
using Facebook.MiniJSON;
using System.IO;
using System.Collections.Generic;

//已經拿掉multi-typingers= =, 因為一定要是System.collections.generic..不然DLL會跪低
public class GameJson
{
    System.Collections.Generic.Dictionary<string, object> datas = null;

    public GameJson(string jsonstr)
    {
        // Text that is not a JSON object leaves datas null, and the get methods read datas
        // directly, so check hasData first.
        datas = Json.Deserialize(jsonstr) as Dictionary<string, object>;
    }

    public bool hasData
    {
        get
        {
            return datas != null;
        }
    }

    public System.Collections.Generic.Dictionary<string, object> get(string key)
    {
        object obj;
        if (datas.TryGetValue(key, out obj) == true)
        {
            return obj as Dictionary<string, object>;
        }

        return null;
    }

    public T get<T>(string key)
    {
        object obj;
        if (datas.TryGetValue(key, out obj) == true)
        {
            // This is an unboxing cast, so T must match the stored type exactly. MiniJSON stores
            // whole numbers as long, so get<int> on one throws.
            return (T)obj;
        }
        return default(T);
    }

	public System.Collections.Generic.Dictionary<string, object> get(int id)
	{
		return get(id.ToString());
	}

    public string str(int id, string fieldName)
    {
        object obj;
        var data = get(id);
        if (data != null)
        {
            if(data.TryGetValue(fieldName, out obj) == true)
            {
                return obj as string;
            }
        }

        // A missing id or field gives string.Empty, but a field whose value is not a string gives
        // null from the as cast.
        return string.Empty;
    }

	public string ToString(System.Collections.Generic.Dictionary<string, object> ds = null)
    {
        if(ds == null)
        {
            ds = this.datas;
        }

        StringWriter sb = new StringWriter();
        foreach(var data in ds)
        {
            // Each pair is written on its own line as "key = value".
            sb.WriteLine(string.Format("{0} = {1}", data.Key.ToString(), data.Value));
        }

        return sb.ToString();
    }
}

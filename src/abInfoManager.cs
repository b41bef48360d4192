/*
 * Holds a version string and a map from relative path to abInfo, read from and written to disk as
 * serialized, compressed bytes. compare returns the subset that differs from another manager,
 * which is the set that patch code downloads. updateInfo and save let that code record its
 * progress.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System;

[System.Serializable]
public class abInfoManager
{
	public delegate void onDiffDelegate(ref abInfo abiMy, ref abInfo abiNew);

	public string version = "0.0"; 
	public Dictionary<string, abInfo> abInfos = new Dictionary<string, abInfo>();

	public abInfoManager()
	{
	}

	public int count
	{
		get { return abInfos.Count; }
	}

	public static bool load(string fullpath, out abInfoManager abm)
    {
        return load(mitevex.utils.loadFile(fullpath), out abm);
    }

    public static bool load(byte[] bytes, out abInfoManager abm)
    {
        // Null input, or any exception in decompress or unserialize, gives false with an empty
        // manager, so callers can keep using abm after a failed load.
        if (bytes == null)
        {
            abm = new abInfoManager();
            return false;
        }
        byte[] dat = null;
        
        try
        {
            dat = mitevex.utils.decompress(bytes);
            abm = mitevex.utils.unserialize(dat) as abInfoManager;
        }
        catch (System.Exception e)
        {
            Debug.LogWarning(string.Format("abInfoManager:load({0}, {1}) exception - {2}", bytes != null ? bytes.Length : -1, dat != null ? dat.Length : -1, e.Message));
            abm = new abInfoManager();
            return false;
        }
        return true;
    }

	public bool save(string fullpath, bool includeDependAssets = true)
	{
		byte[] dat = null;
		if (includeDependAssets)
		{
			dat = mitevex.utils.serialize(this);
		}
		else
		{
			// The depend assets are cleared only on the entries of the clone, so the saved bytes
			// leave them out while this manager's own map is never iterated.
			abInfoManager theclone = this.clone();

			foreach (KeyValuePair<string, abInfo> kp in theclone.abInfos)
			{
				kp.Value.clearDepAssets();
			}
			dat = mitevex.utils.serialize(theclone);
			theclone = null;
		}
		if (dat != null)
		{
			Debug.Log("abLoaderInfo Save: version:" + version + ", bytes = " + dat.Length);
			byte[] cdat = mitevex.utils.compress(dat);
			
			mitevex.utils.saveFile(fullpath, cdat);
			return true;
		}
		else
		{	
			return false;
		}		
	}

	public abInfoManager clone()
	{
		abInfoManager abm = new abInfoManager();
		abm.version = version;
		foreach (KeyValuePair<string, abInfo> kp in abInfos)
		{
			abm.addInfo(kp.Key, kp.Value.clone());
		}
		return abm;
	}

	/// <summary>
	/// Keeps the entries of this manager that are missing from orgInfos or differ in crc or size,
	/// and entries found only in orgInfos are not reported. For example, if this has a (crc 5) and
	/// b, and orgInfos has only a with crc 7, both a and b are returned. The result takes this
	/// manager's version, and cb receives the original entry and its clone.
	/// </summary>
	public abInfoManager compare(abInfoManager orgInfos, onDiffDelegate cb = null)
	{
		abInfoManager abmDiff = new abInfoManager();
		
		foreach (KeyValuePair<string, abInfo> kp in abInfos)
		{
			abInfo abi = kp.Value;
			abInfo orgabi = orgInfos.getInfo(kp.Key);

			if (orgabi == null || abi.crc != orgabi.crc || abi.size != orgabi.size)
			{
				abInfo abinew = abi.clone();
				abmDiff.addInfo(kp.Key, abinew);
				if (cb != null)
				{
					cb(ref abi, ref abinew);
				}
			}
		}
		abmDiff.version = version;
		return abmDiff;
	}

	public abInfo getInfo(string rpath)
	{
		abInfo abi;
		if (abInfos.TryGetValue(rpath, out abi))
		{
			return abi;
		}
		else
		{
			return null;
		}
	}

	public void addInfo(string rpath, abInfo abi)
	{
		// Dictionary.Add throws on a duplicate path, so use updateInfo to replace an entry.
		abInfos.Add(rpath, abi);
	}

	public void updateInfo(string rpath, abInfo abi)
	{
		if (abInfos.ContainsKey(rpath))
		{
			abInfos[rpath] = abi;
		}
		else
		{
			abInfos.Add(rpath, abi);
		}
	}

	public string ToString(bool includeDepend = true)
	{
		StringWriter writer = new StringWriter();
		writer.WriteLine("VERSION " + version);

		foreach (KeyValuePair<string, abInfo> kp in abInfos)
		{
			writer.Write(kp.Value.ToString(includeDepend));
		}
		return writer.ToString();
	}

}

/*
 * Records, for one asset bundle file, its CRC, size and the assets it uses from each bundle it
 * directly depends on. abInfo maps each depended bundle name to an abAssets, which maps asset file
 * names to the distinct types used from them. addDepend passes through both levels and creates
 * entries the first time they are used. clone copies both levels, so the copy's dictionaries and
 * type lists change independently of the source. The two ToString methods format these two levels
 * as a readable dump.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Ab info.
///		资源 - 直接依赖的AssetBundle信息
/// </summary>
[Serializable]
public class abInfo
{
	/// <summary>
	/// ab资源文件名
	/// </summary>
	public string	abFile;
	/// <summary>
	/// CRC
	/// </summary>
	public uint		crc		= 0;
	/// <summary>
	/// AB文件大小
	/// </summary>
	public long		size	= 0;
	/// <summary>
	/// ab资源发布之版本，暂时不用
	/// </summary>
	public string	version;
	/// <summary>
	/// 直接依赖的AssetBundle及其使用的相应的Asset
	/// </summary>
	public Dictionary<string, abAssets> depBundles = new Dictionary<string, abAssets>();
	/// <summary>
	/// 添加依赖asset
	/// </summary>
	/// <returns><c>true</c> if this instance add depend the specified bundleFile file type; otherwise, <c>false</c>.</returns>
	/// <param name="bundleFile">Bundle file.</param>
	/// <param name="file">File.</param>
	/// <param name="type">Type.</param>
	public bool	addDepend(string bundleFile, string file, Type type)
	{
		// The linear scan with Equals matches keys exactly, just as a dictionary lookup would.
		// When the bundle is found, abAssets.add decides whether the file and type pair is a
		// duplicate.
		foreach (KeyValuePair<string, abAssets> kv in depBundles) {
			if (kv.Key.Equals(bundleFile)) {
				return kv.Value.add(file, type);
			}
		}
		// The first dependency on a bundle creates its asset set. The result is then always true,
		// because a new set cannot already hold the pair.
		abAssets assets = new abAssets();
		depBundles.Add(bundleFile, assets);
		return assets.add(file, type);
	}
	/// <summary>
	/// 清空ab信息
	/// </summary>
	public void	clear()
	{
		// crc and size keep their values; only the names and dependencies are reset.
		abFile	= string.Empty;
		version	= string.Empty;
		depBundles.Clear();
	}
	/// <summary>
	/// 清空ab所有依赖asset
	/// </summary>
	public void clearDepAssets()
	{
		// The bundle keys are kept, so depBundles still lists every depended bundle, each now with
		// no assets. clear, by contrast, drops the keys too.
		foreach (KeyValuePair<string, abAssets> kv in depBundles) {
			kv.Value.clear();
		}
	}
	/// <summary>
	/// 克隆ab信息
	/// </summary>
	/// <returns></returns>
	public abInfo clone()
	{
		abInfo info = new abInfo();
		info.abFile = abFile;
		info.crc	= crc;
		info.size	= size;
		info.version= version;
		foreach (KeyValuePair<string, abAssets> kv in depBundles) {
			// Each abAssets is cloned rather than shared, so later addDepend calls on the copy
			// leave this instance unchanged.
			info.depBundles.Add(kv.Key, kv.Value.clone());
		}
		return info;
	}

	/// <summary>
	/// Convert to string.
	/// </summary>
	/// <param name="includeDepend">Include depend.</param>
	public string ToString(bool includeDepend = true)
	{
		StringWriter s = new StringWriter();
		// size is not written to this line.
		s.WriteLine(abFile + ", ver:" + version + ", crc:" + crc);
		if (includeDepend) {
			foreach (KeyValuePair<string, abAssets> kv in depBundles) {
				s.WriteLine("\t" + kv.Key.ToString() + " ==> " + kv.Value.ToString());
			}
		}
		return s.ToString();
	}
	/// <summary>
	/// 依赖abAssets
	/// </summary>
	[Serializable]
	public class abAssets
	{
		/// <summary>
		/// 直接依赖的AssetBundle及其使用的相应的Asset
		/// </summary>
		private Dictionary<string, List<Type>> assets = new Dictionary<string, List<Type>>();
		/// <summary>
		/// 添加依赖
		/// </summary>
		/// <returns><c>true</c> if this instance add the specified file type; otherwise, <c>false</c>.</returns>
		/// <param name="file">File.</param>
		/// <param name="type">Type.</param>
		public bool	add(string file, Type type)
		{
			List<Type> val;
			// Returns false only when the file already holds the same Type. For example, adding
			// ("a.png", Texture2D) twice gives true and then false. Adding ("a.png", Sprite) after
			// that gives true, and the list then holds two types.
			if (assets.TryGetValue(file, out val))
            {
				foreach (Type t in val) {
					if (t == type)
						return false;
				}
				val.Add(type);
			} else {
				val = new List<Type>();
				val.Add(type);
				assets.Add(file, val);
			}
			return true;
		}
		/// <summary>
		/// 清空ab依赖asset
		/// </summary>
		public void	clear()
		{
			assets.Clear();
		}
		/// <summary>
		/// 克隆ab依赖asset
		/// </summary>
		/// <returns></returns>
		public abAssets	clone()
		{
			abAssets aa = new abAssets();
			foreach (KeyValuePair<string, List<Type>> kv in assets) {
				// A new List is made for each key, so the clone's type lists do not share storage
				// with this one.
				aa.assets.Add(kv.Key, new List<Type>(kv.Value));
			}
			return aa;
		}
		/// <summary>
		/// Convert to string.
		/// </summary>
		public override string ToString()
		{
			StringWriter s = new StringWriter();
			foreach (KeyValuePair<string, List<Type>> kv in assets) {
				// Entries with an empty key or an empty type list are skipped. Each kept entry
				// becomes "file(TypeA,TypeB), ", always ending in a comma and a space.
				if (string.IsNullOrEmpty(kv.Key))
					continue;
				string val = string.Empty;
				foreach (System.Type t in kv.Value) {
					if (!string.IsNullOrEmpty(val)) {
						val += ",";
					}
					val += t.ToString();
				}
				if (!string.IsNullOrEmpty(val))
					s.Write(kv.Key + "(" + val + "), ");
			}
			return s.ToString();
		}
	}
}

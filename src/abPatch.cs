/*
 * Brings local asset bundles up to date with a remote info file as a coroutine. It downloads the
 * remote info and compares it with the current info loaded in the constructor to get the patch
 * set. It then fetches each entry from smallest to largest and records each success in the current
 * info, so a failed run can resume. Callers poll the public counters, isDone and error.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class abPatch
{
	private abInfoManager abmCur;
	private abInfoManager abmNew;
	private abInfoManager abmPatch;


	public int downloadCount = 0;
	public int downloadTotal = 0;
	public bool isDone = false;

	public string error = null;
	public string curInfoFilePath;
	public string patchInfoFile;

	private WWW curWWW = null;

	public abPatch(string curInfoFile, string pachInfoFile)
	{
		this.isDone = false;
		this.error = null;
		this.curInfoFilePath = abLoader.abFilePath(curInfoFile);
		this.patchInfoFile = pachInfoFile;
		
		abInfoManager.load(this.curInfoFilePath, out abmCur);
	}

	public int count
	{
		get { return this.downloadTotal; }
	}

	public int leftCount
	{
		// Reads abmPatch, which is set only after the info download in patchRoutine succeeds.
		get { return abmPatch.count - downloadCount; }
	}

	public string version
	{
		get { return abmCur.version; }
	}

	public float progress
	{
		get 
		{  
			if (this.downloadTotal <= 0)
			{
				return 0.0f;
			}
			float pv = (float)this.downloadCount / this.downloadTotal;

			// Holds near-complete values below 1, so 199 of 200 (0.995) shows as 0.99 and only a
			// finished count reports 1.
			if (pv >= 0.995f && pv < 1.0f)
			{
				pv = 0.99f;
			}
			return pv;
		}
	}

	public float fileProgress
	{
		get 
		{
			if (this.curWWW == null)
			{
				return 0.0f;
			}
			return this.curWWW.progress; 
		}
	}

	public string newVersion
	{
		get 
		{
			if (abmNew != null)
			{
				return abmNew.version;
			}
			else
			{
				return string.Empty;
			}
		}
	}

	public void beginPatch(MonoBehaviour mb)
	{
		mb.StartCoroutine(patchRoutine(mb));
	}

	private IEnumerator patchRoutine(MonoBehaviour mb)
	{
		this.error = null;		
		this.isDone = false;

		string downloadInfoFilename = patchInfoFile + ".tmp";
		// Once the remote info has loaded, this step is skipped, so a second beginPatch after a
		// failure reuses the same patch set. The info download counts as one item of one.
		if (abmNew == null)
		{
			this.downloadCount = 0;
			this.downloadTotal = 1;
			yield return mb.StartCoroutine(abLoader.download(patchInfoFile, downloadInfoFilename, (err)=>{
				if (err != null)
				{
					this.error = err;
					this.isDone = true;
					return;
				}
	
				string filepath = abLoader.abFilePath(downloadInfoFilename);
				if (!abInfoManager.load(filepath, out abmNew))
				{
					this.error = "load patch info file failed.";
					this.isDone = true;
				} 
				else
				{
					this.abmPatch = abmNew.compare(abmCur);
					Debug.Log(abLoader.serverURL + ", " + abmPatch.count + " of files to download: "+ abmPatch.ToString(false));					
				}
			}, (WWW www)=>{
				this.curWWW = www;
			}));			
			// The callback sets error on a download or load failure, which ends the routine before
			// abmPatch is used.
			if (error != null)
			{
				Debug.LogWarning("err: " + error);
				yield break;
			}
		}

		curWWW = null;
		
		List<KeyValuePair<string, abInfo>> files = mitevex.utils.sortDictionary<string, abInfo>(this.abmPatch.abInfos, (v1, v2) => {return (int)(v1.size - v2.size);});

		downloadCount = 0;
		downloadTotal = this.abmPatch.count;

		string erroutMaxRetryFailed;

		foreach (KeyValuePair<string, abInfo> e in files)
		{
			abInfo abi = e.Value;
			// The test retry-- > 0 passes three times, so each file gets up to four attempts, with
			// a one-second wait after every failure.
			int retry = 3;
			do
			{
				erroutMaxRetryFailed = null;
				bool isSkip = false;
				string rfile = abLoader.abFilePath(abi.abFile);
				// A local file whose size and crc match is not downloaded again, but it is still
				// counted and recorded as done.
				if (mitevex.utils.filesize(rfile) == abi.size)
				{
					byte[] bytes = mitevex.utils.loadFile(rfile);
					if (bytes != null && mitevex.utils.crc(bytes) == abi.crc)
					{
						isSkip = true;
					}
				}
				if (!isSkip)
				{
					yield return mb.StartCoroutine(abLoader.download(abi.abFile, abi.abFile, (err)=>
					                                                 {erroutMaxRetryFailed = err;}
					                                                 , (WWW www)=>
					                                                 {curWWW = www;}
					));
				}
				if (erroutMaxRetryFailed == null)
				{
					abmCur.updateInfo(abi.abFile, abi);
					++downloadCount;
					break;					
				}
				Debug.LogWarning("error: " + erroutMaxRetryFailed + "\nretry left: " + retry + ",file: " +abi.abFile);
				yield return new WaitForSeconds(1);
			} while (retry-- > 0);
			
			if (erroutMaxRetryFailed != null)
			{
				// Saving here keeps the entries recorded so far, so a later run's compare treats
				// them as current.
				this.abmCur.save(this.curInfoFilePath);				
				this.error = erroutMaxRetryFailed;
				this.isDone = true;
				yield break;
			}
		}
		
		curWWW = null;
		
		this.isDone = true;
		this.abmCur.version = abmNew.version;
		// If the merged info cannot be saved, the downloaded remote info file is copied over the
		// current one instead.
		if (!this.abmCur.save(this.curInfoFilePath))
		{
			Debug.LogWarning("save cur abInfoManager failed, use copy.");
			System.IO.File.Copy(abLoader.abFilePath(downloadInfoFilename), curInfoFilePath, true);
			Debug.LogWarning("update infofile: " + abLoader.abFilePath(downloadInfoFilename) + " => " + curInfoFilePath);
		}
		yield return 0;
	}

	
}

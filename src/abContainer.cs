/*
 * Keeps a list of Unity objects and returns the first whose name exactly matches the requested
 * name, or null.
 */
using UnityEngine;
using System.Collections.Generic;

public class abContainer : MonoBehaviour
{
    public  List<UnityEngine.Object> abFiles;
    public UnityEngine.Object getObject(string name)
    {
        foreach(var file in abFiles)
        {
            if (name.Equals(file.name))
                return file;
        }
        return null;
    }
}

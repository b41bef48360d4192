/*
 * Factory that attaches or fetches an abUpdater component on the given object, or on any
 * GameObject found in the scene when none is given.
 */
using System.Security.Cryptography;
using UnityEngine;

public class abUpdater : abLoader
{
    //---------------------------------------------------------
    public abUpdater() : base()
    {
    }

    public static abUpdater newInstance(GameObject parent = null)
    {
        if (parent == null)
        {
            // With no parent, the first active GameObject the search returns becomes the host.
            parent = (GameObject)GameObject.FindObjectOfType(typeof(GameObject));
        }
        abUpdater m = mitevex.utils.tryComponent<abUpdater>(parent);
        return m;
    }
}

/*
 * A ucSprite that also carries an index and an id, both -1 when unset. resetData, and setData
 * called with no arguments, both put them back to -1.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ucSpriteData : mitevex.ucSprite
{
    public int daIndex = -1;
    public int daId = -1;

    #region default functions
    public void Awake()
    {
        base.Awake();
    }
        
    #endregion

    public void resetData() {
        daIndex = -1;
        daId = -1;
    }
    public void setData(int index = -1, int id = -1) {
        daIndex = index;
        daId = id;
    }
    public int getIndex() {
        return daIndex;
    }
    public int getId() {
        return daId;
    }
}

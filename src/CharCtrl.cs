using UnityEngine;

public class CharCtrl : MonoBehaviour {

	private gcChar mChar;

	[Tooltip("爆炸特效ID")]
	public int explodeEffectID;
    [Tooltip("爆炸特效ID(sp技)")]
    public int explode2EffectID;
	[Tooltip("受擊特效ID")]
	public int hurtEffectID;
    [Tooltip("受擊特效ID(sp技)")]
    public int hurt2EffectID;
    [Tooltip("死亡特效ID")]
    public int deadEffectID;

	public gcChar owner
	{
		get{
			if(mChar == null)
			{
				mChar = mitevex.utils.initComponent<gcChar>(transform);
			}
			return mChar;
		}
	}

	public void Attack()
	{
		owner.attackHit();
	}

    public void ShootAttObj(int attObjID)
    {
        owner.shootAttObj(2000f, attObjID);
    }

    public void ThrowAttObj(int attObjID)
    {
        owner.shootAttObj(1200f, attObjID);
    }

    /// <summary>
    /// Shoot and Throw differ from ShootAttObj and ThrowAttObj in taking the speed as an argument
    /// and always passing object ID 0. A speed of zero or below falls back to 2000 or 1200.
    /// </summary>
    public void Shoot(float speed)
    {
        if (speed <= 0) speed = 2000f;
        owner.shootAttObj(speed, 0);
    }

    public void Throw(float speed)
    {
        if (speed <= 0) speed = 1200f;
        owner.shootAttObj(speed, 0);
    }
}

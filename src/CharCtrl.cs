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
        owner.shootAttObj(GameMain.ATTOBJ_SHOOT_SPEED, attObjID);
    }

    public void ThrowAttObj(int attObjID)
    {
        owner.shootAttObj(GameMain.ATTOBJ_THROW_SPEED, attObjID);
    }

    /// <summary>
    /// Shoot and Throw differ from ShootAttObj and ThrowAttObj in taking the speed as an argument
    /// and always passing object ID 0. A speed of zero or below falls back to ATTOBJ_SHOOT_SPEED or
    /// ATTOBJ_THROW_SPEED.
    /// </summary>
    public void Shoot(float speed)
    {
        if (speed <= 0) speed = GameMain.ATTOBJ_SHOOT_SPEED;
        owner.shootAttObj(speed, 0);
    }

    public void Throw(float speed)
    {
        if (speed <= 0) speed = GameMain.ATTOBJ_THROW_SPEED;
        owner.shootAttObj(speed, 0);
    }
}

/*
 * Defines battle objects: a base that walks toward a target each frame and dispatches
 * integer-keyed events, plus projectile, icon-bubble and character kinds built on it. A move
 * starts with moveTo, advances in Update and raises eMove at the start and eMove+1 on arrival.
 * Handlers are combined per event id and looked up on triggerOwner. A character polls a forward
 * raycast every 0.1 s and raises eDetectEnemy. When an attack lands (attackHit, or a projectile's
 * arrival through onShootHit), collideTrigger raises eBeAttack on nearby enemies around the stored
 * hit position. Characters keep ground y in local z times 100 and height in local y, so their
 * virtual x, y, z give a 2.5D layout.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using mitevex;

/// <summary>
/// Base of every battle object: identity, place, movement and events. Positions are local to the
/// parent; moves go through the virtual x, y, z, so subclasses decide what they mean.
/// </summary>
public class gcObject : MonoBehaviour
{
	/// <summary>
	/// owner is the object that raised the event (trigger passes this), from is the other party or
	/// null, and args holds trigger's extra arguments, an empty array when none are passed.
	/// </summary>
	public delegate void eventDelegate(gcObject owner, gcObject from, object[] args);
	/// <summary>
	/// Receives the move target by ref and may rewrite it before moveTo stores it.
	/// </summary>
	public delegate void moveLimitDelegate(gcObject owner, ref Vector3 targetPos);

	// Event ids; eMove is raised when a move starts and eMove+1 when it ends.
	public const int eMove			= 1;
	/// <summary>
	/// 2 is taken by eMove+1, the arrival event.
	/// </summary>
	public const int eCollide		= 3;
	public const int eDetectEnemy	= 4;
	public const int eBeAttack		= 5;

	// Int constants rather than an enum, so align compares and masks with the GameMain ALIGN_ ints.
	public static class eAlign
	{
		public const int Ally	= GameMain.ALIGN_HOME;
		public const int Enemy	= GameMain.ALIGN_FOE;
	}

	// Applied to every move target when set (StageCtrl keeps units between the castles).
	public static moveLimitDelegate sMoveLimitFunc;

	/// <summary>
	/// gcChar uses it as the prefix of its cached animation length keys.
	/// </summary>
	public int		id;
	/// <summary>
	/// Bit flags tested by isClassMask; 0 matches no mask.
	/// </summary>
	public int		objClass;
	public float	speed;
	/// <summary>
	/// When false, Update neither advances a move nor, in gcChar, counts toward detection; moving
	/// stays set, so the move resumes when it is turned back on.
	/// </summary>
	public bool		enableUpdate = true;
	[HideInInspector]
	public bool		moving;
	// Events raised on this object go to the handlers registered on triggerOwner (this by default).
	public gcObject	triggerOwner;

	/// <summary>
	/// Backs plane; gcChar.Awake treats 0 as unset and applies PLANE_CHAR.
	/// </summary>
	[SerializeField]
	protected int	mRenderOrder;
	protected Animator	mAnim;
	[SerializeField]
	int				mAlign;
	/// <summary>
	/// Target in x, y, z property terms, after sMoveLimitFunc has run.
	/// </summary>
	Vector3			mMoveTarget;
	/// <summary>
	/// One combined delegate per event id; reg appends, so registering the same handler twice calls
	/// it twice.
	/// </summary>
	Dictionary<int, eventDelegate> mEvents = new Dictionary<int, eventDelegate>();

	public void Awake()
	{
		// A triggerOwner set in the inspector is kept; otherwise events go to this object's own
		// handlers.
		if (triggerOwner == null) {
			triggerOwner = this;
		}
	}

	/// <summary>
	/// GameMain.ALIGN_ value. Setting it also puts the object on the matching LAYER_ALIGN_ layer,
	/// which the enemy raycast of gcChar selects by.
	/// </summary>
	public int align {
		get { return mAlign; }
		set {
			mAlign = value;
			gameObject.layer = value == GameMain.ALIGN_HOME ? GameMain.LAYER_ALIGN_HOME :
				(value == GameMain.ALIGN_FOE ? GameMain.LAYER_ALIGN_FOE : GameMain.LAYER_ALIGN_NEUTRAL);
		}
	}

	// True when all class bits lie within the mask, e.g. 0x30003 keeps 0x30001 and drops 0x30004.
	public bool isClassMask(int mask) { return objClass != 0 && (objClass & ~mask) == 0; }

	// Neutral objects are nobody's enemy.
	public bool isEnemy(gcObject o)
	{
		return o != null && mAlign != GameMain.ALIGN_NEUTRAL && o.mAlign != GameMain.ALIGN_NEUTRAL && mAlign != o.mAlign;
	}

	/// <summary>
	/// Virtual so subclasses can remap axes; moveTo and Update read and write positions only
	/// through x, y, z, so gcChar moves in its ground and height terms.
	/// </summary>
	public virtual float x { get { return transform.localPosition.x; }
		set { var p = transform.localPosition; p.x = value; transform.localPosition = p; } }
	public virtual float y { get { return transform.localPosition.y; }
		set { var p = transform.localPosition; p.y = value; transform.localPosition = p; } }
	public virtual float z { get { return transform.localPosition.z; }
		set { var p = transform.localPosition; p.z = value; transform.localPosition = p; } }
	public virtual Vector3 pos { get { return transform.localPosition; } set { transform.localPosition = value; } }

	// Facing -x is a negative scale.x; flipSigned is -1 then, else +1.
	public bool flip {
		get { return transform.localScale.x < 0; }
		// Only the sign of scale.x changes and its magnitude is kept, so flipping twice restores
		// the original scale.
		set { var s = transform.localScale; s.x = Mathf.Abs(s.x) * (value ? -1 : 1); transform.localScale = s; }
	}
	public int flipSigned { get { return flip ? -1 : 1; } }

	// The sorting order of every renderer below this object.
	public int plane {
		get { return mRenderOrder; }
		set { mRenderOrder = value; utils.setSpriteRenderOrderAll(transform, value); }
	}

	public void createBoxCollider(Vector3 size)
	{
		// Sets the 2D size of the BoxCollider2D that utils.tryComponent returns; size.z is
		// dropped.
		utils.tryComponent<BoxCollider2D>(gameObject).size = new Vector2(size.x, size.y);
	}

	/// <summary>
	/// Starts a move towards p (in x, y, z terms) at speed, after sMoveLimitFunc; returns the travel
	/// time, 0 when speed is not positive (no move). Arrival raises eMove+1 in a later Update.
	/// </summary>
	public virtual float moveTo(Vector3 p)
	{
		// The limit runs before the speed check, so it also runs for a move that is then refused.
		if (sMoveLimitFunc != null) {
			sMoveLimitFunc(this, ref p);
		}
		// With no speed nothing moves and no eMove is raised; a move already in progress stops
		// without an arrival event.
		if (speed <= 0) {
			moving = false;
			return 0;
		}
		mMoveTarget = p;
		moving = true;
		// Raised after moving is set, so eMove handlers already see moving true.
		trigger(eMove, null);
		// Travel time, e.g. 300 units at speed 100 gives 3 s, which Update covers in steps of
		// speed * deltaTime.
		return Vector3.Distance(new Vector3(x, y, z), p) / speed;
	}

	public float moveTo(float tx, float ty)
	{
		return moveTo(new Vector3(tx, ty, z));
	}

	public virtual void Update()
	{
		if (enableUpdate && moving) {
			Vector3 cur = new Vector3(x, y, z);
			float step = speed * Time.deltaTime;
			// The last step snaps onto the target instead of overshooting: speed 100 and a 0.02 s
			// frame give step 2, so with 1.5 left the object lands on the target and moving clears
			// in this frame.
			if (Vector3.Distance(cur, mMoveTarget) <= step) {
				cur = mMoveTarget;
				moving = false;
			} else {
				cur = Vector3.MoveTowards(cur, mMoveTarget, step);
			}
			// Written back through the virtual setters in x, y, z order; gcChar's y setter keeps
			// the height and its z setter moves the shadow.
			x = cur.x; y = cur.y; z = cur.z;
			if (!moving) {
				// Raised once per move, after the final position is written.
				trigger(eMove+1, null);
			}
		}
	}

	public void reg(int evt, eventDelegate fn)
	{
		eventDelegate old;
		// TryGetValue leaves old null for a new id, and null + fn is just fn.
		mEvents.TryGetValue(evt, out old);
		mEvents[evt] = old + fn;
	}

	// Calls the handlers registered on triggerOwner as (this, from, args).
	public void trigger(int evt, gcObject from, params object[] args)
	{
		eventDelegate fn;
		// The lookup is in triggerOwner's table, so handlers added with reg on this object run
		// here only when triggerOwner is this object.
		if (triggerOwner != null && triggerOwner.mEvents.TryGetValue(evt, out fn) && fn != null) {
			fn(this, from, args);
		}
	}

	/// <summary>
	/// Raises evt (from this) on up to num active objects under the spawn root whose pos lies in the
	/// w x h box centred on c (x and y) and that pass filter, nearest in x first. num <= 0 hits none.
	/// Returns how many were hit.
	/// </summary>
	public int collideTrigger(int evt, Vector3 c, float w, float h, int num, System.Func<gcObject, bool> filter)
	{
		var found = new List<gcObject>();
		// Candidates come from GameMain.spawnParent when it exists, else from under this object's
		// own parent.
		Transform root = GameMain.spawnParent != null ? GameMain.spawnParent.transform : transform.parent;
		if (num <= 0 || root == null) {
			return 0;
		}
		utils.iterateComponents<gcObject>(root, false, (o, arg) => {
			var p = o.pos;
			// Box test on pos, so for a gcChar the y compared is ground y; this object is excluded
			// and a null filter accepts all.
			if (o != this && Mathf.Abs(p.x - c.x) <= w/2 && Mathf.Abs(p.y - c.y) <= h/2 && (filter == null || filter(o))) {
				found.Add(o);
			}
			return true;
		}, null);
		// Nearest in x first, then the list is cut to num: with num 2 and candidates at x
		// distances 5, 30 and 10, the ones at 5 and 10 are hit.
		found.Sort((a, b) => Mathf.Abs(a.pos.x - c.x).CompareTo(Mathf.Abs(b.pos.x - c.x)));
		if (found.Count > num) {
			found.RemoveRange(num, found.Count - num);
		}
		foreach (var o in found) {
			// Each hit object raises evt on its own triggerOwner, with this as from.
			o.trigger(evt, this);
		}
		return found.Count;
	}

	public void destroy(bool immediate)
	{
		if (immediate) {
			// DestroyImmediate removes the object now; Destroy defers removal to the end of the
			// frame.
			DestroyImmediate(gameObject);
		} else {
			Destroy(gameObject);
		}
	}
}

public class gcAttObj : gcObject
{
	/// <summary>
	/// gcChar.onShootHit(gcAttObj) matches this signature.
	/// </summary>
	public delegate void onShootArrive(gcAttObj attObj);
	
	/// <summary>
	/// Its alignment, not the projectile's, decides in OnTriggerEnter2D which colliders count as
	/// enemies.
	/// </summary>
	private gcChar			mOwner;// char object own this
					
	public gcAttObj()
	{
	}
	
	public void init(gcChar c, bool isCollide)
	{	
		// Requires the object to have been created as a child of c.
		mitevex.utils.assert(this.transform.parent == c.transform, string.Format("AttObj {0} parent={1}, is not assigned gcChar {2}",name,this.transform.parent.name,c.name) );
		
		// Moved up to c's parent, so it travels on its own instead of following c.
		transform.parent = c.transform.parent;
		mOwner = c;
		
		// Copies draw order and facing from the owner.
		plane = c.plane;
		flip = c.flip;
		
		if (isCollide) {
			// A kinematic body with a trigger collider lets OnTriggerEnter2D fire without physics
			// pushing the object.
			Rigidbody2D rb = mitevex.utils.tryComponent<Rigidbody2D>(this.gameObject);
			rb.isKinematic = true;
			
			BoxCollider2D bodyCol = mitevex.utils.tryComponent<BoxCollider2D>(this.gameObject);
			bodyCol.isTrigger = true;
			
		} 
	}
	
	public float shoot(float speed, float tx, float ty, object cb)
	{
		this.speed = speed;
	
		// Returns 0 and starts nothing when speed is not positive; the clip is then left at its
		// own speed and no arrival event follows.
		float tm = moveTo(tx,ty);
			
		if (tm > 0)
		{
			Animation anim = GetComponent<Animation>();
			if (anim != null)
			{
				mitevex.utils.assert(anim.animation != null ,string.Format("AttObj {0}, no animaion assigned!", name) );
				mitevex.utils.assert(anim.animation.clip != null ,string.Format("AttObj {0}, no animation clip!!!", name) );
				
				AnimationClip clip = anim.animation.clip;
				// Stretches the legacy Animation clip over the flight: a 1 s clip on a 0.5 s
				// flight plays at speed 2, so it ends on arrival.
				float clipSpeed = clip.length / tm;
				anim.animation[clip.name].speed = clipSpeed;
			}
		}
		
		// The handler goes into this object's table, so it fires only while triggerOwner is this
		// object (Awake's default). cb may be an onShootArrive delegate or a Lua function; for any
		// other value no callback runs, but the object is still destroyed.
		reg(gcObject.eMove+1, delegate(gcObject owner,gcObject from,object[] arg){
			if (!moving) {
				onShootArrive funcShoot = cb as onShootArrive;
				LuaInterface.LuaFunction funcLua = cb as LuaInterface.LuaFunction;
				if (funcShoot != null) {
					funcShoot(this);
				} else if (funcLua != null) {
					funcLua.Call(new object[]{this});
				}
				
				// Destroyed after the callback, so the callback can still read the projectile's
				// pos.
				destroy(false);
			}
		});
	
		return tm;
	}
	
	void OnTriggerEnter2D(Collider2D col)
	{
		gcObject o = col.GetComponent<gcObject>();
		// Raises eCollide with the hit object as from, through the projectile's triggerOwner.
		if (o != null && mOwner.isEnemy(o)) {
			trigger(gcObject.eCollide,o);	
		}
	}
}

public class gcBubble : gcObject
{
	public mitevex.ucSprite	mSprite;
	
	public gcBubble()
	{
	}

	/// <summary>
	/// Goes through mSprite, which Start fills from the "_icon" child, so it works only once Start
	/// has run.
	/// </summary>
	public int icon { get { return mSprite.icon; } set { mSprite.icon = value;} }
	
	// Use this for initialization
	void Start () 
	{
		mSprite = mitevex.utils.initChild<mitevex.ucSprite>(transform, "_icon", true);
	}
}

public class gcChar : gcObject
{
	public const int	MAX_RAYCAST_NUM = 32;
	
	BoxCollider2D 	bodyCol;
	BoxCollider		bodyCol3D;
	
	Transform 		mShadow;

	public int mHp; // current hp
	public int maxHp;
	[HideInInspector]
	public int damage; // current damage
	[HideInInspector]
	public int	mDamageOrg;
	/// <summary>
	/// Setting the base damage also resets the current damage to it.
	/// </summary>
	public int damageOrg { get { return mDamageOrg; } set { mDamageOrg = value; damage = value; } } // original damage
	public int reduceDamage;
	[HideInInspector]
	public int atkRange;
	[HideInInspector]
	public float atkSpeed;
	/// <summary>
	/// Used as the projectile id when shootAttObjX gets none.
	/// </summary>
	[HideInInspector]
	public int outlook;
	public ucBar		hpBar;
	public ucLabel		msgBubble;
	public ucPanel		msgArrow;
	
	public int		lv;
	/// <summary>
	/// Bit set of up to 32 buffs; addBuf and delBuf wrap ids with &amp; 0x1F, so id 33 sets bit 1.
	/// </summary>
	int	buf;
	public void addBuf(int buffID) { buf |= (1<<(buffID&0x1F)); }
	public void delBuf(int buffID) { buf &= ~(1<<(buffID&0x1F)); }
	public bool hasBuf(int buffID) { return (buf & (1<<buffID)) != 0; }
	
	/// <summary>
	/// Ground y lives in local z scaled by 100 and height in local y above it: with y 2 and height
	/// 10 the local position is (x, 12, 200). Setting y keeps the height (a) and rewrites both
	/// local y and depth.
	/// </summary>
	public override float y { get { return transform.localPosition.z / 100; } 
		set { float a = transform.localPosition.y - transform.localPosition.z/100;
			transform.localPosition = new Vector3(transform.localPosition.x, value + a, value * 100); } }
	/// <summary>
	/// Height is local y minus ground y; setting it keeps ground y and moves the shadow child down
	/// by the height, keeping it on the ground.
	/// </summary>
	public override float z { get { return transform.localPosition.y - transform.localPosition.z/100; } 
		set { float a = transform.localPosition.z/100; 
			transform.localPosition = new Vector3(transform.localPosition.x, a + value, transform.localPosition.z); 
			if (mShadow) mShadow.localPosition = new Vector3(0, -(transform.localPosition.y - a), 0);
        } }
	/// <summary>
	/// Returns (x, ground y, depth), not height, as z; the setter ignores value.z and keeps the
	/// current height.
	/// </summary>
	public override Vector3 pos {
		get { return new Vector3( transform.localPosition.x, transform.localPosition.z / 100, transform.localPosition.z ); } 
		set { float a = transform.localPosition.y - transform.localPosition.z/100;
			transform.localPosition = new Vector3( value.x, value.y + a, value.y * 100 ); } }
	
	public int hp
	{ 
		get { return mHp; }
		set { 
			// Only a change updates anything; raising hp above maxHp raises maxHp too, e.g. 120
			// against a max of 100 makes both 120 and fills the bar.
			if (mHp != value ) {
				mHp = value; 
				if (mHp > maxHp) {
					maxHp = mHp;
				}
				
				if (hpBar != null) { 
					mitevex.utils.assert(maxHp > 0, string.Format("char {0}({1}), maxHp<=0,", name, id) );
					hpBar.value = (float)mHp / maxHp; 
				}
			}
		}
	}
	
	public int skill;
	

	CharCtrl mCharCtrl;
		
	Vector3	mSize;
	public Vector3 size { get { return mSize; } }
	
	/// <summary>
	/// 2D collider size first, then 3D; with neither collider a 64 cube.
	/// </summary>
	public Vector3 boxSize {
		get { 
			if (bodyCol != null)
				return bodyCol.size;
			if (bodyCol3D != null) {
				return bodyCol3D.size;
			}
			return new Vector3(64,64,64);// default
		}
	}
		
	public void Awake()
	{
		base.Awake();

		// Effect ids come from this CharCtrl; without one every effect id is 0.
		mCharCtrl = GetComponent<CharCtrl>();

		if (mAnim == null) {
			mAnim = GetComponent<Animator>();
		}

		bodyCol = transform.GetComponent<BoxCollider2D>();
		bodyCol3D = transform.GetComponent<BoxCollider>();
		
		// Taken before the collider is enlarged below, so size keeps the body size.
		mSize = boxSize;
		
		if (mRenderOrder == 0) {
			// 0 means no order was set in the inspector.
			plane = GameMain.PLANE_CHAR;
		}
		
		// The 2D collider is made 200 taller than the body.
		if(bodyCol != null)
			bodyCol.size = new Vector2( mSize.x, mSize.y + 200);
		
		mShadow = utils.initChild(transform, "shadow", true);
		if (mShadow != null) {
			// Shadow width follows body width against a base of 64: a 128-wide body doubles it.
			mShadow.localScale = new Vector3( mShadow.localScale.x * mSize.x / 64, mShadow.localScale.y, mShadow.localScale.z); // resize
			mShadow.renderer.sortingOrder = GameMain.PLANE_SHADOW;
		}
	}

	// Use this for initialization
	public void Start () 
	{
	
	}
		
	/// <summary>
	/// Where the last detected target stood (its pos); melee hits and default projectile targets
	/// land here, and it is left unchanged when a raycast finds nothing.
	/// </summary>
	Vector3	mHitPos;
	
	gcObject mTarget;
	/// <summary>
	/// Length passed to raycastEnemy by detectEnemyRoutine.
	/// </summary>
	[HideInInspector]
	public float atkDistance;
	
	/// <summary>
	/// Nesting count from incNoDetect and decNoDetect; detection runs only at 0 or below.
	/// </summary>
	[HideInInspector]
	public int noDetectCnt = 0;

	/// <summary>
	/// Casts forward along the facing direction, on the foe layer for allies and the home layer for
	/// enemies. Returns null when there is no 2D collider or no ally or enemy alignment. A hit is kept
	/// only if it is active and an enemy; it also sets mHitPos.
	/// </summary>
	public gcObject raycastEnemy(float distance)
	{
		if (bodyCol == null) {
			return null;
		}
		
		// Layer bit of the opposite side, matching the layers the align setter assigns.
		int mask = 0;		
		if (align == eAlign.Ally) {
			mask = 1<<GameMain.LAYER_ALIGN_FOE;
		} else if (align == eAlign.Enemy) {
			mask = 1<<GameMain.LAYER_ALIGN_HOME;
		} else 
			return null;

		// Both the distance and the local position go through LuaWin.win2world, and only the x of
		// the converted distance becomes the ray length.
		var d = mitevex.LuaWin.win2world(new Vector3(distance,0,0)).x;
		var p = transform.localPosition;
		p = mitevex.LuaWin.win2world(p);
		mTarget = null;
		
		// Only the first collider along the ray is examined, so a first hit that fails the checks
		// below leaves no target.
		RaycastHit2D hit = Physics2D.Raycast(p, flipSigned * Vector2.right, d, mask);
		if (hit.collider != null) {
			gcObject beCollider = hit.collider.GetComponent<gcObject>();
			if (beCollider != null) {
				if (beCollider.gameObject.activeSelf) {
					if (isEnemy(beCollider)) {
						mTarget = beCollider;
					}
				}
			}
		}
				
		if (mTarget != null) {
			mHitPos = mTarget.pos;
		}

		return mTarget;
	}
	
	public float 	detectEnemyTick;
	public override void Update()
	{
		base.Update();
		
		if (enableUpdate) {
			// Runs every 0.1 s of accumulated time, about every 6th frame at 60 fps; the excess
			// over 0.1 is dropped on reset, and the timer stops while updates are off.
			detectEnemyTick += Time.deltaTime;
			if (detectEnemyTick >= 0.1f) {
				detectEnemyTick = 0;
				detectEnemyRoutine();
			}
		}
	}

	public override float moveTo(Vector3 p)
	{
		// Keeps the current height, so a move changes only x and ground y.
		return base.moveTo(new Vector3(p.x, p.y, z));
	}
	
	int noMoveCnt = 0;
	/// <summary>
	/// True at 0 or below; incNoMove and decNoMove nest.
	/// </summary>
	public bool canMove { get { return noMoveCnt <= 0; } }
	public void incNoMove() 
	{ 
		noMoveCnt ++;
	}
	
	public void decNoMove()
	{
		noMoveCnt --;
	}
	
	public void incNoDetect() { noDetectCnt ++; }
	public void decNoDetect() { 
		mitevex.utils.assert(noDetectCnt > 0, string.Format("char {0} noDetectCnt={1} is error!", name, noDetectCnt) );  
		noDetectCnt --; 
	}
	public bool canDetectEnemy { get { return noDetectCnt <= 0; } }
	
	public void detectEnemyRoutine() {
		if (noDetectCnt <= 0) {
			var obj = raycastEnemy(atkDistance);
			if (obj != null) {
				// from is the hit object; mTarget and mHitPos were already set by the raycast.
				trigger(gcObject.eDetectEnemy, obj);
			}
		}
	}
	
	public int	hitNum = 0;
	
	
	/// <summary>
	/// While casting, the alternative ids (explode2, hurt2) are used.
	/// </summary>
	public int explodeEffectID { get { return mCharCtrl != null ? (isCasting ? mCharCtrl.explode2EffectID : mCharCtrl.explodeEffectID) : 0; } }
	public int hurtEffectID { get { return mCharCtrl != null ? (isCasting ? mCharCtrl.hurt2EffectID : mCharCtrl.hurtEffectID) : 0; } }
	public int deadEffectID { get { return mCharCtrl != null ? mCharCtrl.deadEffectID : 0; } }
	
	void playExplodeEffect(Vector3 p)
	{
		if (explodeEffectID > 0) {
			// Drawn one order above the current target, or at PLANE_EFFECT with none; the scale
			// copies this character's, so the effect faces the same way.
			var layer = mTarget == null ? GameMain.PLANE_EFFECT : mTarget.plane+1;
			var eff = GameMain.playEffect(explodeEffectID, null, p, layer);
			eff.transform.localScale = transform.localScale;
		}
	}
	
	public void attackHit()
	{
		mitevex.utils.assert(triggerOwner != null, "name: " + name);

		playExplodeEffect(mHitPos);
		
		// A cast ends on its first hit: the stored Lua function is called once instead of dealing
		// area damage. Otherwise up to hitNum enemies in an atkRange square around mHitPos get
		// eBeAttack; hitNum 0 hits nobody.
		if (isCasting) {
			isCasting = false;
			var func = mCastFunc;
			if (func != null) {
				func.Call(this);
			}
		} else {
			collideTrigger(gcObject.eBeAttack, mHitPos, atkRange, atkRange, hitNum, isEnemy);
		}
	}

	public void onShootHit(gcAttObj gcAtt) 
	{
		// Uses mHitPos as it stands at arrival, which later detection may have moved.
		onShootHit(gcAtt, mHitPos);
	}
	
	public void onShootHit(gcAttObj gcAtt, Vector3 hitPos)
	{
		// The effect is drawn where the projectile is, while the damage box centres on hitPos.
		playExplodeEffect(gcAtt.pos);
		
		if (isCasting) {
			isCasting = false;
			var func = mCastFunc;
			if (func != null) {
				func.Call(this);
			}
		} else {
			collideTrigger(gcObject.eBeAttack, hitPos, atkRange, atkRange, hitNum, isEnemy);
		}
	}
	
	public void shootAttObj(float speed, int attObjID) {
		shootAttObjX(speed, attObjID, mHitPos.x);
	}
	
	public void shootAttObjTarget(float speed, int attObjID, gcChar target)
	{
		if (target != null) {
			mHitPos = target.pos;
			shootAttObjX(speed, attObjID, mHitPos.x);
		}
	}
	
	public void shootAttObjX(float speed, int attObjID, float posX) {
		if (attObjID <= 0) { // if no effect, use outlook
			// An id of 0 or below falls back to outlook.
			attObjID = outlook;
		}
		gcAttObj gcAtt = GameMain.createAttObj(attObjID, this, false);		
		gcAttObj.onShootArrive onShootArrive = onShootHit;
		// Flies to posX at the projectile's own current y.
		float tm = gcAtt.shoot(speed, posX, gcAtt.pos.y, onShootArrive);
		
		// A safety destroy ATTOBJ_LIFETIME seconds after the expected arrival, in case the arrival
		// callback never fires.
		Destroy(gcAtt.gameObject, tm + GameMain.ATTOBJ_LIFETIME);
	}
	
	public GameObject playEffect(int eid)
	{
		return GameMain.playEffect(eid, gameObject, Vector3.zero, plane+1);
	}
	
	public GameObject playEffect(int eid, int range)
	{
		// Offsets the effect from the body centre (size / 2) on x and y by utils.rand(range * 2) -
		// range.
		Vector3 pos = new Vector3(size.x/2 + utils.rand(range*2)-range,size.y/2+utils.rand(range*2)-range,0);
		return GameMain.playEffect(eid, gameObject, pos, plane+1);
	}
	
	public GameObject playEffect(int eid, Vector3 addPos)
	{
		return GameMain.playEffect(eid, gameObject, addPos, plane+1);
	}
	
	public ucBar attachHpBar()
	{
		if (hpBar == null) {
			// Placed 20 above the body top; multiplying scale.x by flipSigned cancels a flipped
			// parent's negative scale, so the bar is not mirrored.
			hpBar = GameMain.createUI_HpBar(gameObject, 0, size.y + 20);
			hpBar.value = (float)mHp/maxHp;
			
			var s = hpBar.transform.localScale;
			s.x *= flipSigned;
			hpBar.transform.localScale = s;
		} 
		
		return hpBar;
	}
	
	public ucLabel attachMsgBubble(string msg)
	{
		if (msgBubble == null) { 
			// Created once, 150 above the body; later calls only replace the text and show it
			// again.
			msgBubble = GameMain.createUI_Bubble(gameObject,msg, 0, size.y + 150);
			
			var s = msgBubble.transform.localScale;
			s.x *= flipSigned;
			msgBubble.transform.localScale = s;
			
			LuaWin.addDepthAll(msgBubble.gameObject, GameMain.DEPTH_NPC_BUBBLE);
		} else {
			msgBubble.text = msg;
			msgBubble.visible = true;
		}
		
		return msgBubble;
	}
	
	public ucPanel attachArrow()
	{
		if (msgArrow == null) {
			// Created once and drawn at DEPTH_NPC_ARROW; later calls return the existing arrow.
			msgArrow = GameMain.createUI_Arrow(gameObject);
			
			var s = msgArrow.transform.localScale;
			s.x *= flipSigned;
			msgArrow.transform.localScale = s;
		
			LuaWin.addDepthAll(msgArrow.gameObject, GameMain.DEPTH_NPC_ARROW);
		}
		
		return msgArrow;
	}
	
	public bool anmEnabled { 
		get {
			return mAnim != null ? mAnim.enabled : false;	
		} 
		set { 
			if (mAnim != null) {
				mAnim.enabled = value;
			}
		} 
	}
	
	public string curAnmName;	
	/// <summary>
	/// The wait started by anmPlay; null when none is pending.
	/// </summary>
	IEnumerator coWaitAnim = null;
	public void anmPlay(string anmName, object fnLua = null)
	{
		if (mAnim == null) {
			return;
		}
		if (fnLua == null) {
			mAnim.Play(anmName);
		} else {
			mAnim.Play(anmName);		
			// Restarts the wait only for a new name or when none is pending; replaying the same
			// animation while its wait runs keeps the first callback and ignores the new fnLua.
			if (curAnmName != anmName || coWaitAnim == null) {

				curAnmName = anmName;
				if (coWaitAnim != null) {
					// Stopping the old wait means its callback never fires.
					StopCoroutine(coWaitAnim);
					coWaitAnim = null;
				}
				coWaitAnim = waitAnimationRoutine(anmName, fnLua);
				StartCoroutine(coWaitAnim);
			}
		}
	}
	
	void dumpClips(string title="")
	{
		if (mAnim == null) {
			return;
		}
		
		AnimationInfo[] infos = mAnim.GetCurrentAnimationClipState(0);
		Debug.Log("clips:"+infos.Length);
		foreach(var info in infos) {
			Debug.Log(title + info.clip.name + ":" + info.clip.length);
		}
	}
	
	public bool isCasting;
	/// <summary>
	/// Called by the next attackHit or onShootHit while casting, not at the end of the cast
	/// animation.
	/// </summary>
	LuaInterface.LuaFunction mCastFunc;
	
	/// <summary>
	/// Clip lengths shared by all characters, keyed by id followed by the animation name.
	/// </summary>
	static Hashtable anmLengths = new Hashtable();
	
	public static int anmNameHash(string anmName)
	{
		// Full-path hash of a base-layer state, compared with the current state's nameHash.
		return Animator.StringToHash("Base Layer."+anmName);		
	}
	
	IEnumerator waitAnimationRoutine(string anmName, object fnLua)
	{
		// e.g. id 7 and "attack" give the key "7attack".
		string hashName = id + anmName;
		var f = anmLengths[hashName]; 
		float length = 0.5f;
		if (f != null) {
			length = (float)f;
		} else {
			// First time only: polls each frame until the Animator enters the state, waits one
			// more frame, then reads and caches the first clip's length.
			while(true) {
				var nameHash = anmNameHash(anmName);
				if (mAnim.GetCurrentAnimatorStateInfo(0).nameHash == nameHash) {
					yield return null;
					
					var clips = mAnim.GetCurrentAnimationClipState(0);
					// Without clips the wait ends and fnLua is never called.
					if (clips.Length <= 0) {
						Debug.Log("waitAnimationRoutine clips length is 0!");
						coWaitAnim = null;
						yield break;
					}
						
					length = clips[0].clip.length;
					anmLengths[hashName] = length;	
					
					break;
				}
				yield return null;
			}
		}
		// With a cached length the wait starts at once; otherwise it starts after the state was
		// entered.
		yield return new WaitForSeconds(length);
		// Cleared before the call, so the callback can start a new wait for the same animation.
		coWaitAnim = null;
		((LuaInterface.LuaFunction)fnLua).Call(this);
	}
	
	public void anmAttack(object fnLua = null)
	{
		anmPlay("attack", fnLua);
	}

	
	public void anmCast(object fnLua = null)
	{
		if (mAnim == null) {
			return;
		}
		mAnim.Play("cast");
		
		isCasting = true;
		// The cast plays without a wait; the Lua function is kept for the hit that ends the cast.
		mCastFunc = (LuaInterface.LuaFunction)fnLua;
	}
	
	public void anmHurt(object fnLua = null)
	{
		anmPlay("hurt", fnLua);
	}
	
	public void anmRun(object fnLua = null) 
	{
		// Only a character with positive speed switches to run.
		if (speed > 0) {
			anmPlay("run", fnLua);
		}
	}
	
	public void anmWait(object fnLua = null) 
	{
		anmPlay("wait", fnLua);
	}
	
	public void anmDead(object fnLua = null) 
	{
		anmPlay("dead",fnLua);
	}
}

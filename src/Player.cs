/*
 * Drives a humanoid character through its Animator and Rigidbody. Each FixedUpdate, while the
 * character is alive, it fires queued or automatic shots, picks the animation state and moves
 * along Dir. Shots are raycasts; a hit on Main.mPlayer's transform calls Main.Hit with 20 damage
 * for automatic fire or 100 for a sniper shot. SetWeapon must run before any firing, because it
 * sets Weapon and MuzzleFlash. When ikActive is set, OnAnimatorIK pins the hands, feet and knees
 * to transforms on mBike.
 */
using UnityEngine;

[RequireComponent (typeof (Animator))]

public class Player : MonoBehaviour
{
	public Animator animator;

	public bool ikActive = false;
	public bool foot = false;
	public Bike mBike;
	public Transform lookObj = null;

	public bool hasWeapon=false;
	public bool Riding=false;
	public Transform Hit;
	public Vector3 Dir = Vector3.zero;

	public Rigidbody mRigidbody;
	public GameObject Weapon;
	public int WeaponID;
	public AudioClip aHit,aJump,aSniper,aAK47,aScope;
	public Transform[] WeaponHolder;

	/// <summary>
	/// isGrounded passes this value straight to Physics.CheckSphere as the sphere radius, so it must
	/// be positive for the player to touch the ground.
	/// </summary>
	public static float DistToGround = 0.1f;

	public bool Dead=false;
	public GameObject MuzzleFlash;
	private float FireRate=.15f;
	private float MuzzleActiveTime=.07f;
	public bool FiringAuto=false;
	public AudioSource audioSource;
	public float lastBullet=0.0f;
	public float lastlastBullet=0.0f;

	/// <summary>
	/// Works as a shot counter: any change to lastSniperBullet makes the next FixedUpdate fire one
	/// sniper shot and then copy the value into lastlastSniperBullet.
	/// </summary>
	public int lastSniperBullet=0;
	public int lastlastSniperBullet=0;

	public float Speed = 1;
	public bool Grounded=true;  //is the player on the ground?
	public Vector2 InputAxis=Vector2.zero;

	public int WeaponAmmo=100;
	public Vector3 SniperDirection=Vector3.zero;

	/// <summary>
	/// These are full-path state hashes, compared against fullPathHash of the current state on
	/// animator layer 0.
	/// </summary>
	static int 
	StandardMoveLayer=Animator.StringToHash("Base Layer.StandardMove"),
	JumpLayer=Animator.StringToHash("Base Layer.jump_begin"),
	AimMoveLayer=Animator.StringToHash("Base Layer.AimMove");

	static int 
	AimMove=Animator.StringToHash("BeginAiming"),
	BeginJump=Animator.StringToHash("BeginJump"),
	BeginDie=Animator.StringToHash("Die"),
	StandardMove=Animator.StringToHash("StandardMove"),
	Blend=Animator.StringToHash("Blend"),
	BlendSide=Animator.StringToHash("BlendSide");

	// Use this for initialization
	void Start ()
	{
		animator = GetComponent<Animator>();
		mRigidbody=GetComponent<Rigidbody>();
		audioSource=GetComponent<AudioSource>();
	
	}

    void Update()
    {
    }

	public void SetWeapon(Transform lWeapon, int lWeaponID)
	{
		// Weapon ID 0 starts with 200 rounds and every other ID with 20. The ID also indexes
		// WeaponHolder, so it must lie within that array.
		if (lWeaponID == 0) {
			WeaponAmmo = 200;
				} else {
			WeaponAmmo = 20;		
				}

		WeaponID = lWeaponID;
		hasWeapon = true;
		// Any weapon already held is destroyed before the new one is adopted, so only one weapon
		// is held at a time.
		if (Weapon != null)
			Destroy (Weapon);
		Weapon = lWeapon.gameObject;
		Weapon.transform.parent=WeaponHolder[lWeaponID];
		Weapon.transform.localScale = Vector3.one;
		Weapon.transform.localRotation = Quaternion.identity;
		Weapon.transform.localPosition = Vector3.zero;
		animator.SetTrigger(AimMove);
		// The weapon needs a child named "Shoot" that has at least one child; otherwise this line
		// throws.
		MuzzleFlash = Weapon.transform.FindChild("Shoot").GetChild(0).gameObject;
	}

	public void RemoveWeapon()
	{
		hasWeapon=false;
		FiringAuto=false;
		// Assumes a weapon is held; Weapon must not be null here.
		Destroy(Weapon.gameObject);
		animator.SetTrigger(StandardMove);	
	}
	public void Fire()
	{
		audioSource.PlayOneShot(aAK47);
		WeaponAmmo--;
		RaycastHit lHit;
		// The ray starts 0.2 units ahead of the pivot and 0.41 units above it, and points along
		// the facing direction.
		Ray lRay = new Ray (transform.position + transform.forward * .2f + Vector3.up * 0.41f, transform.forward);
		if (Physics.Raycast (lRay, out lHit)) {
			Transform lImpact=Instantiate (Hit);
			lImpact.position = lHit.point;
			lImpact.forward = lHit.normal;
			// The impact effect is spawned on any surface, but damage only applies when the hit
			// transform is Main.mPlayer's.
			if(Main.mPlayer==null)
				return;
			if (lHit.transform == Main.mPlayer.transform ) {
				Main.Hit (20);
			}
		}
	}

	public void FireSniper()
	{
		
		audioSource.PlayOneShot (aSniper);
		WeaponAmmo--;
		RaycastHit lHit;
		// Aims along SniperDirection instead of the facing direction, so that field must be set
		// before lastSniperBullet is changed.
		Ray lRay = new Ray (transform.position + Vector3.up * 0.4f, SniperDirection);
		if (Physics.Raycast (lRay, out lHit)) {
			Transform lImpact=Instantiate (Hit);
			lImpact.position = lHit.point;
			lImpact.forward = lHit.normal;
			
			if (lHit.rigidbody != null && lHit.rigidbody.gameObject.GetComponent<Fallout>()!=null)
			{
				lHit.rigidbody.gameObject.GetComponent<Fallout>().activatenow();	
			}
			if(Main.mPlayer==null)
				return;
			if (lHit.transform == Main.mPlayer.transform ) {
			// A target farther than 10 units also plays the sniper sound on Main.mPlayer's own
			// audio source.
			if(Vector3.Distance(lHit.point,transform.position)>10)
				{
					Main.mPlayer.PlaySniperSound();
				}
				Main.Hit (100);
			}
		}
	}

	public void PlaySniperSound()
	{
		audioSource.PlayOneShot(aSniper);
	}

	public void Die()
	{
		Dead=true;
		animator.SetTrigger(BeginDie);
	}

	public void Alive()
	{
		Dead=false;
		if(!hasWeapon)
			animator.SetTrigger(StandardMove);
		else
			animator.SetTrigger(AimMove);
	}
	
	void FixedUpdate ()
	{
		if (Dead==false)
		{
		if(lastlastSniperBullet!=lastSniperBullet)
		{
			FireSniper();	
			lastlastSniperBullet=lastSniperBullet;
		}
		
		if(FiringAuto&&hasWeapon==true)
		{
			// Example with FireRate 0.15 and MuzzleActiveTime 0.07: at 0.05 s after a shot the
			// flash shows; at 0.10 s it is turned on and then off again in the same step; after
			// 0.15 s it is hidden and the next shot fires. The flash is therefore visible for the
			// first 0.07 s of each cycle.
			if(Time.time-lastBullet<FireRate)
			{
						MuzzleFlash.gameObject.SetActive(true);
			}

			if(Time.time-lastBullet>MuzzleActiveTime)
			{
				MuzzleFlash.gameObject.SetActive(false);
			}

			if(Time.time-lastBullet>FireRate)
			{
				Fire();
				lastBullet=Time.time;
			}

		}
		else if(hasWeapon)
				MuzzleFlash.SetActive(false);
		Grounded = isGrounded ();
		// Riding counts as grounded, so the movement animation keeps playing on the bike.
		if (Grounded || Riding) { //if grounded, move and set animations
			Main.isGrounded=true;
			animator.SetFloat (Blend, Dir.magnitude);
			animator.SetFloat (BlendSide, Dir.magnitude);
			if(hasWeapon==true && !Riding)
			{
				animator.SetFloat (Blend, 0.0f);
				// The trigger is set only when layer 0 is not already in that state, so it is not
				// re-fired every physics step.
				if(animator.GetCurrentAnimatorStateInfo(0).fullPathHash != AimMoveLayer)
					animator.SetTrigger(AimMove);
			}
			else if(animator.GetCurrentAnimatorStateInfo(0).fullPathHash != StandardMoveLayer)
				animator.SetTrigger(StandardMove);

			if (Dir != Vector3.zero) 
			{
				// During automatic fire the velocity is left alone but the facing still follows
				// Dir, so the character turns in place while shooting.
				if(FiringAuto==false)
				mRigidbody.velocity = Dir * Speed;
				transform.forward = Dir;
			}

		} else if (animator.GetCurrentAnimatorStateInfo (0).fullPathHash != JumpLayer) {
			animator.SetTrigger(BeginJump);	
		}

		}
	}

	public void Jump()
	{
		// Uses the Grounded value from the last FixedUpdate. The jump adds 3 units per second
		// upward to the current velocity.
		if (Grounded==false)
						return;
		transform.position += Vector3.up*.1f;
		mRigidbody.velocity += Vector3.up * 3f;
		audioSource.PlayOneShot (aJump);
	}

	bool isGrounded()
	{
		// Any collider on the default raycast layers that overlaps the sphere at the pivot counts
		// as ground.
		return Physics.CheckSphere(transform.position,DistToGround);
	}

	//a callback for calculating IK
	void OnAnimatorIK ()
	{
		if(ikActive) {
			// Set the look target position, if one has been assigned
			if(lookObj != null) {
				animator.SetLookAtWeight(1f);
				animator.SetLookAtPosition(lookObj.position);
			}

			// Set the hand, foot and knee targets from the bike, if one has been assigned
			if(mBike != null) {
				animator.SetIKPositionWeight(AvatarIKGoal.RightHand,1);
				animator.SetIKRotationWeight(AvatarIKGoal.RightHand,1);  
				animator.SetIKPositionWeight(AvatarIKGoal.LeftHand,1);
				animator.SetIKRotationWeight(AvatarIKGoal.LeftHand,1);
				animator.SetIKPositionWeight(AvatarIKGoal.RightFoot,1);
				animator.SetIKRotationWeight(AvatarIKGoal.RightFoot,1);  
				animator.SetIKPositionWeight(AvatarIKGoal.LeftFoot,1);
				animator.SetIKRotationWeight(AvatarIKGoal.LeftFoot,1);

				animator.SetIKHintPositionWeight(AvatarIKHint.RightKnee,1);
				animator.SetIKHintPositionWeight(AvatarIKHint.LeftKnee,1);
				animator.SetIKHintPosition(AvatarIKHint.RightKnee,mBike.rKnee.position);
				animator.SetIKHintPosition(AvatarIKHint.LeftKnee,mBike.lKnee.position);
				
				animator.SetIKPosition (AvatarIKGoal.RightHand, mBike.rHand.position);
				animator.SetIKRotation (AvatarIKGoal.RightHand, mBike.rHand.rotation);
				
				animator.SetIKPosition (AvatarIKGoal.LeftHand, mBike.lHand.position);
				animator.SetIKRotation (AvatarIKGoal.LeftHand, mBike.lHand.rotation);
				
				animator.SetIKPosition (AvatarIKGoal.RightFoot, mBike.rLeg.position);
				animator.SetIKRotation (AvatarIKGoal.RightFoot, mBike.rLeg.rotation);
				
				animator.SetIKPosition (AvatarIKGoal.LeftFoot, mBike.lLeg.position);
				animator.SetIKRotation (AvatarIKGoal.LeftFoot, mBike.lLeg.rotation);
			}
		}
		else
		{       
			// With IK off, every goal, hint and look-at weight is reset to 0, so the animation
			// alone controls the pose.
			animator.SetIKPositionWeight(AvatarIKGoal.RightHand,0);
			animator.SetIKRotationWeight(AvatarIKGoal.RightHand,0);
			animator.SetIKPositionWeight(AvatarIKGoal.LeftHand,0);
			animator.SetIKRotationWeight(AvatarIKGoal.LeftHand,0);
			animator.SetIKPositionWeight(AvatarIKGoal.RightFoot,0);
			animator.SetIKRotationWeight(AvatarIKGoal.RightFoot,0);  
			animator.SetIKPositionWeight(AvatarIKGoal.LeftFoot,0);
			animator.SetIKRotationWeight(AvatarIKGoal.LeftFoot,0);
			animator.SetIKHintPositionWeight(AvatarIKHint.RightKnee,0);
			animator.SetIKHintPositionWeight(AvatarIKHint.LeftKnee,0);
			animator.SetLookAtWeight(0);
		}
	}
}

/*
 * Drives a flying dragon that follows a Catmull-Rom spline toward a target, eases its speed near
 * the path's end, aims its head at a look target, breathes fire that lights ground cells, and on
 * death falls and damages buildings where it lands. Create must run before the per-frame methods,
 * because it builds the spline, the traveler, the animator reference and the fire particle system;
 * Unpack calls it when restoring a save. Each frame Update moves the dragon and then picks
 * desiredLookTargetPosition, and LateUpdate smooths the head toward that point. Jaw motion is a
 * DOTween tween on animator layer 1 that also sets jawOpenAmount and the fire emission rate, and a
 * roar locks the jaw until its sequence ends.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using Assets.Code;
public class Dragon : MonoBehaviour, IProjectileHitable
{

	#region Members
	/// <summary>
	/// Snapshot of health, flight tuning and transform; flySpeed maps to maxFlySpeed and
	/// strengthScaler to flyStrength.
	/// </summary>
	[System.Serializable]
	public class DragonSaveData: SaveClass<Dragon, DragonSaveData>
	{
		float hp;
		float maxHp;
		float waggleIntensity;
		float flySpeed;
		float strengthScaler;

		SerializableVector3 position;
		SerializableQuaternion rotation;

		public DragonSaveData()
		{
		}

		public override Dragon.DragonSaveData Pack( Dragon d )
		{
			this.hp = d.hp;
			this.maxHp = d.maxHp;
			this.waggleIntensity = d.waggleIntensity;
			this.flySpeed = d.maxFlySpeed;
			this.strengthScaler = d.flyStrength;
			this.position = d.transform.position;

			this.rotation = d.transform.rotation;
			return this;
		}

		public override Dragon Unpack( Dragon d )
		{
			d.hp = this.hp;
			d.maxHp = this.maxHp;
			d.waggleIntensity = this.waggleIntensity;
			d.maxFlySpeed = this.flySpeed;
			d.flyStrength = this.strengthScaler;
			// Create moves the dragon to its spawn point, so the saved position and rotation must
			// be written after it.
			d.Create( d.hp, d.flyStrength );
			d.transform.position = this.position;
			d.transform.rotation = this.rotation;
			return d;
		}

	}
	#endregion


	private ParticleSystem fire;
	private GameObject fireBreath;
	public GameObject head;
	public GameObject fireBreathPrefab;
	public AudioClip SFX_dragonFlap;
	public AudioClip SFX_dragonBreath;
	public AudioClip SFX_dragonRoar;
	public float animationSpeed = 1.0f;

	private Animator animator;
	private float hp;
	private float maxHp;

	Vector3 desiredLookTargetPosition = Vector3.zero;
	Vector3 lookTargetPosition = Vector3.zero;
	Vector3 lookVelocity = Vector3.zero;
	object lookTarget;

	float flyAccel = 0f;
	float flyStrength = 1f;
	float flyCurrVelocity = 0f;
	float flyDesiredVelocity = 0f;
	float fallVelocity = 0f;
	float waggleIntensity;
	float maxFlySpeed = 1f;
	bool fireEnabled;
	bool stopped;
	bool dying;
	bool falling;
	bool dead;

	float originalEmissionRate = 0f;

	SplineControlPoint<object> nextPoint;
	CatmullRomSpline<object> spline;
	public SplineTraveler<object> splineTravler;

	bool jawOpen = false;
	float jawOpenAmount = 0f;
	bool roaring = false;

	float startStopping = 3f;
	float endStopping = 1f;

	float startDie;
	/// <summary>
	/// Selects which cells HitGround damages: the landing cell alone, plus its neighbors, or its
	/// extended neighbors.
	/// </summary>
	public enum GroundDestructionType
	{
		SingleCell,
		PlusSign,
		ThreeByThree
	}
	public GroundDestructionType destructionType;
	/// <summary>
	/// Buildings whose UniqueName is listed here are not damaged by the landing.
	/// </summary>
	readonly string[] buildingSquishIgnore = new string[] {
		"keep", "road"
	};

	float IProjectileHitable.GetRadius()
	{
		return 1.0f;
	}

	Vector3 IProjectileHitable.GetPosition()
	{
		return transform.position;
	}

	Vector3 IProjectileHitable.GetPredictedPosition( float time )
	{
		return PredictPosition( time );
	}

	/// <summary>
	/// Current speed along forward, the same model PredictPosition uses.
	/// </summary>
	Vector3 IProjectileHitable.GetVelocity()
	{
		return transform.forward * flyCurrVelocity;
	}

	void IProjectileHitable.TakeProjectileDamage( float dmg, Vector3 incomingVel )
	{
		TakeDamage( dmg );
		// Children without a Flash receiver are ignored rather than raising an error.
		gameObject.BroadcastMessage( "Flash", SendMessageOptions.DontRequireReceiver );
	}

	/// <summary>
	/// Sets hp and maxHp to the same value, keeps an existing spline but replaces the traveler, and
	/// destroys any earlier fire breath before making a new one under the head.
	/// </summary>
	public void Create( float hp, float strengthScaler )
	{
		this.hp = hp;
		this.maxHp = hp;

		flyStrength = strengthScaler;

		dying = false;
		if ( spline == null )
			spline = new CatmullRomSpline<object>( false );
		splineTravler = new SplineTraveler<object>( spline );

		animator = GetComponent<Animator>();
		animator.speed = animationSpeed;

		if ( fireBreath != null )
			Destroy( fireBreath );
		fireBreath = Instantiate( fireBreathPrefab );
		fireBreath.transform.SetParent( head.transform, false );
		fireBreath.transform.localPosition = Vector3.zero;
		fireBreath.transform.localRotation = Quaternion.identity;

		fire = fireBreath.GetComponentInChildren<ParticleSystem>();

		// The prefab's rate is kept as the full-open rate; the system then stays playing at rate
		// zero so the JawOpen tween only has to raise the rate, not restart it.
		originalEmissionRate = fire.emissionRate;
		fire.Stop();
		fire.Clear();
		fire.enableEmission = true;
		fire.Play();
		fire.emissionRate = 0;

		transform.position = new Vector3( 0, 3f, 0 );
		// Initial gaze is the middle of the grid's far edge.
		desiredLookTargetPosition = new Vector3( World.inst.GridWidth / 2, 0, World.inst.GridHeight );
	}


	public void PlayFlap()
	{
		SfxSystem.inst.PlayFromBank( "DragonWingFlap", transform.position, 0.2f );
	}

	public void PlayBurn()
	{
		SfxSystem.inst.PlayFromBank( "DragonFlameThrower", transform.position );
	}

	public bool JawOpen
	{
		set
		{
			// Do not modify while roaring
			if ( roaring ) return;

			if ( jawOpen != value ) // if state changed, do interpolation stuff and whatnot
			{
				if ( tweener != null ) tweener.Kill();

				// Tweens layer 1 from its current weight to 1 or 0 over one second; any running
				// tween is killed first so two tweens don't fight over the weight.
				tweener = DOTween.To( () =>
				{
					return animator.GetLayerWeight( 1 );
				}, ( val ) =>
				{
					animator.SetLayerWeight( 1, val );
					jawOpenAmount = val;

					// some compensation to make flames break later
					float emissionRateScaler = 0f;
					// For example, weight 0.5 gives half of originalEmissionRate, weight 0.2 gives
					// none, and fireEnabled false gives none at any weight.
					if ( val > 0.3f ) emissionRateScaler = val;
					fire.emissionRate = originalEmissionRate * emissionRateScaler * ( fireEnabled ? 1f : 0f );
				}, value ? 1f : 0f, 1.0f );
			}
			jawOpen = value;

		}
		get
		{
			return jawOpen;
		}
	}

	/// <summary>
	/// Only subtracts; hp may go below zero, and Die is not called here.
	/// </summary>
	public void TakeDamage( float damage )
	{
		hp -= damage;
	}

	private void Update()
	{
		UpdateMovement();
		UpdateActions();
	}

	private void LateUpdate()
	{
		LookWithHead();
	}

	/// <summary>
	/// Ignored while roaring or with the jaw open; opens layer 1 in 0.2s, holds 1s, closes in 0.3s,
	/// then clears roaring. UpdateActions lights no fire while roaring is set.
	/// </summary>
	public void Roar()
	{
		if ( roaring || JawOpen ) return;
		roaring = true;

		var seq = DOTween.Sequence();
		SfxSystem.inst.PlayFromBank( "DragonRoar", transform.position );
		seq.Append( DOTween.To( () =>
		{
			return animator.GetLayerWeight( 1 );
		}, ( val ) =>
		{
			animator.SetLayerWeight( 1, val );
			jawOpenAmount = val;
		}, 1f, 0.2f ) );
		seq.AppendInterval( 1f );
		seq.Append( DOTween.To( () =>
		{
			return animator.GetLayerWeight( 1 );
		}, ( val ) =>
		{
			animator.SetLayerWeight( 1, val );
			jawOpenAmount = val;
		}, 0f, 0.3f ) );
		seq.AppendCallback( () =>
		{
			roaring = false;
		} );
	}

	/// <summary>
	/// Straight-line extrapolation: at speed 2, 0.5s ahead is 1 unit along forward.
	/// </summary>
	public Vector3 PredictPosition( float timeAhead )
	{
		return transform.position + transform.forward * timeAhead * flyCurrVelocity;
	}

	public void SetLookTarget( object target )
	{
		lookTarget = target;
	}

	public void FireBreath( bool on )
	{
		this.JawOpen = on;
		fireEnabled = true;
	}

	/// <summary>
	/// Same jaw animation as FireBreath, but emission stays zero.
	/// </summary>
	public void MouthOpen( bool open )
	{
		this.JawOpen = open;
		fireEnabled = false; // don't actually turn on fire
	}

	public void HeadWaggleIntensity( float intensity )
	{
		waggleIntensity = intensity;
	}

	public float HP()
	{
		return this.hp;
	}

	public float MaxHP()
	{
		return this.maxHp;
	}

	public void SetFlySpeed( float newSpeed )
	{
		maxFlySpeed = newSpeed;
	}

	public bool IsMoving()
	{
		return !IsStopped();
	}

	/// <summary>
	/// True within 3 units of the spline's last useful control point; needs the spline that Create
	/// builds.
	/// </summary>
	public bool NearEnd()
	{
		return Vector3.Distance( transform.position, ( Vector3 ) spline.controlPointsList[spline.LastUsefulControlPointIndex()].pos ) < 3f;
	}

	private bool IsStopped()
	{
		return flyCurrVelocity < 0.1;
	}

	/// <summary>
	/// Speed drops to zero at once, and UpdateMovement keeps the desired speed at zero until MoveTo
	/// clears stopped.
	/// </summary>
	public void CancelMove()
	{
		stopped = true;
		flyCurrVelocity = 0;
	}

	/// <summary>
	/// Ignored once dying or dead. FireBreath(false) clears jawOpen first, which lets Roar pass its
	/// check. The descent itself waits for Fall.
	/// </summary>
	public void Die()
	{
		if ( dead || dying ) return;

		FireBreath( false );
		Roar();
		CancelMove();

		// Start time for the head shake in LookWithHead.
		startDie = Time.timeSinceLevelLoad;
		dying = true;
		animator.SetTrigger( "Falling" );
	}

	public void Fall()
	{
		falling = true;
	}

	private void HitGround()
	{
		// Setting dead stops UpdateMovement on later frames; with no cell underneath, the effects
		// still play but nothing is damaged.
		dead = true;
		animator.SetTrigger( "HitGround" );
		Cam.inst.Shake( Vector3.down * 5f );
		EffectsMan.inst.GroundImpactEffect.CreateAndPlay( this.transform.position );
		SfxSystem.inst.PlayFromBank( "DragonFallHit", transform.position, 0f );
		Cell c = World.inst.GetCellData( transform.position );
		if ( c == null ) return;

		// The shared static list is cleared before reuse; SingleCell adds only the landing cell,
		// since the switch has no case for it.
		scratchList.Clear();
		scratchList.Add( c );
		switch ( destructionType )
		{
			case GroundDestructionType.PlusSign:
				scratchList.AddRange( World.inst.GetNeighborCells( c ) );
				break;
			case GroundDestructionType.ThreeByThree:
				scratchList.AddRange( World.inst.GetNeighborCellsExtended( c ) );
				break;
		}
		
		//explode!
		foreach (Cell cc in scratchList)
		{
			if ( cc == null )
				continue;
			Building b = cc.BottomStructure;
			if ( !b )
				continue;
			if ( buildingSquishIgnore.Contains( b.UniqueName ) )
				continue;
			// Each remaining building takes one point of damage at its center.
			b.TakeDamage( 1, b.Center() );
		}
	}

	public void MoveTo( Vector3 pos )
	{
		// Set up the spline and start travelling along it.

		if ( dying || dead ) return;

		stopped = false;

		spline.ClearControlPoints();


		// Lead length is capped at 3 and halved for short moves: a target 2 units away gives 1, a
		// target 10 away gives 3.
		float distanceAmount = Mathf.Min( 3f, Vector3.Distance( pos, transform.position ) );
		if ( distanceAmount < 3 ) distanceAmount *= 0.5f;

		// Approach behind the target, forming a perfect circle if possible.
		Vector3 approachA = transform.position - transform.forward * distanceAmount;
		Vector3 approachB = transform.position;
		Vector3 approachC = transform.position + transform.forward * distanceAmount;
		Vector3 approachD = pos;
		// A and E extend the path before the start and past the target, giving the curve its end
		// tangents; E continues the line from B to D.
		Vector3 approachE = approachD + ( approachD - approachB ).normalized * distanceAmount;
		Vector3 dir = ( approachD - approachB ).normalized;
		spline.AddControlPoint( approachA, null );
		spline.AddControlPoint( approachB, null );
		spline.AddControlPoint( approachC, null );
		spline.AddControlPoint( approachD, null );
		spline.AddControlPoint( approachE, null );
		spline.SplitSplineIntoLengthSegments( 2, 2.0f );

		// If the target is behind us, then AddControlPoint an extra point off to the direction of the direction.
		if ( Vector3.Dot( transform.forward, dir ) < 0f )
		{
			// If index 3 still holds the target, a copy of it is placed at index 3, so moving
			// index 3 sideways bends the path into a turn toward the target's side and keeps the
			// target point.
			if ( ( Vector3 ) spline.controlPointsList[3].pos == approachD )
				spline.AddControlPoint( approachD, null, 3 );
			if ( Vector3.Dot( transform.right, dir ) > 0 )
			{
				spline.controlPointsList[3].pos = ( SerializableVector3 ) ( approachC + transform.right * distanceAmount );
			}
			else
			{
				spline.controlPointsList[3].pos = ( SerializableVector3 ) ( approachC - transform.right * distanceAmount );
			}
		}

		RaisePointsAboveBuildings();

		// The traveler restarts at the beginning of the rebuilt spline.
		splineTravler.Reset();
	}

	void RaisePointsAboveBuildings()
	{
		for ( int i = 0; i < spline.controlPointsList.Count - 2; i++ )
		{
		}
	}

	private void UpdateMovement()
	{
		if ( dead ) return;

		// Fall speed grows by 2 units per second each second; x and z drift toward the cell center
		// by the remaining offset times deltaTime, while y comes from newY, computed before the
		// drift.
		if ( dying && falling )
		{
			Cell cd = World.inst.GetCellData( transform.position );
			fallVelocity += ( 2f * Time.deltaTime );
			float newY = transform.position.y - ( fallVelocity * Time.deltaTime );
			if ( cd != null )
			{
				transform.position += ( cd.Center - this.transform.position ) * Time.deltaTime;
			}
			transform.position = transform.position.xz() + new Vector3( 0, newY, 0 );

			if ( transform.position.y <= 0f )
			{
				HitGround();
			}
		}


		// Use some data to determine blending between stopping and running depending on the distance to the next point (either end skeleton or last "useful" node.
		float rough = spline.RoughDistanceToEnd( splineTravler, startStopping + 0.5f );
		if ( stopped )
			flyDesiredVelocity = 0.0f;
		else if ( rough < startStopping )
		{
			// Speed ramps down between 3 and 1 units from the end: rough 2 gives p 0.5, half of
			// maxFlySpeed; below 1 p is negative and Lerp clamps it to zero.
			float range = startStopping - endStopping;
			float movedIntoRange = rough - endStopping;
			float p = movedIntoRange / range;
			flyDesiredVelocity = Mathf.Lerp( 0, maxFlySpeed, p );
		}
		else
		{
			flyDesiredVelocity = maxFlySpeed;
		}

		// Speed closes the gap in proportion to flyStrength: desired 1, current 0, strength 1 and
		// dt 0.1 give speed 0.1.
		flyAccel = ( flyDesiredVelocity - flyCurrVelocity ) * flyStrength;
		flyCurrVelocity += flyAccel * Time.deltaTime;

		float dist = flyCurrVelocity * Time.deltaTime;

		// Travel along the spline if possible.
		if ( spline != null && spline.Valid() && IsMoving() )
		{
			transform.position = splineTravler.Travel( dist, 0.01 );
			Vector3 forward = splineTravler.GetForward();
			transform.rotation = Quaternion.LookRotation( forward, Vector3.up );

			nextPoint = splineTravler.NextControlPoint();
		}

		animator.SetFloat( "Velocity", flyCurrVelocity / maxFlySpeed );
	}

	void UpdateActions()
	{
		if ( spline != null && spline.Valid() )
		{
			// Figure out the position of the object we are supposed to look at.
			Vector3 dragonLookGoalPosition = transform.position + transform.forward * 3.0f;
			Vector3 posToTarget = dragonLookGoalPosition;
			// The "as X != null" checks use Unity's object equality, so a destroyed target falls
			// back to the point 3 units ahead.
			if ( lookTarget is Vector3 )
				posToTarget = ( Vector3 ) lookTarget;
			else if ( lookTarget is Building && ( lookTarget as Building ) != null )
				posToTarget = ( ( Building ) lookTarget ).Center();
			else if ( lookTarget is Transform && ( lookTarget as Transform ) != null )
				posToTarget = ( ( Transform ) lookTarget ).position;
			else if ( lookTarget is GameObject && ( lookTarget as GameObject ) != null )
				posToTarget = ( ( GameObject ) lookTarget ).transform.position;
			else if ( lookTarget is MonoBehaviour && ( lookTarget as MonoBehaviour ) != null )
				posToTarget = ( ( MonoBehaviour ) lookTarget ).transform.position;
			Vector3 dirToTarget = posToTarget - head.transform.position;
			// A target in front is looked at; a target behind while stopped turns the dragon
			// toward it at 90 degrees per second; a target behind while flying is ignored in favor
			// of looking ahead.
			if ( Vector3.Dot( dirToTarget, transform.forward ) > 0 )
			{
				desiredLookTargetPosition = posToTarget;
				if ( Vector3.Distance( desiredLookTargetPosition.xz(), head.transform.position.xz() ) < 1.0f )
				{// When the target is too close, start backing up.
					transform.position -= transform.forward * Time.deltaTime * 0.2f;
				}
			}
			else if ( IsStopped() )
			{// Cannot look directly at it and also it stopped. Instead look at a position ahead of it . . . which will slightly reposition it correctly by Lerping.
				// Moves the target point forward by as far as it lies behind the head, so the gaze
				// stays beside the dragon while it turns.
				Vector3 towardsAmount = Vector3.Dot( dirToTarget, -transform.forward ) * -transform.forward;
				desiredLookTargetPosition = posToTarget - towardsAmount;

				// Turn, faster than flying would because ground units have to be more responsive.
				int side = Vector3.Dot( posToTarget - transform.position, transform.right ) > 0 ? 1 : -1;
				transform.rotation *= Quaternion.AngleAxis( side * 90 * Time.deltaTime, Vector3.up );
			}
			else
			{
				desiredLookTargetPosition = dragonLookGoalPosition;
			}
		}
		// Wiggle the head left and right when opening/closing mouth.
		desiredLookTargetPosition += jawOpenAmount * ( Mathf.Sin( Time.timeSinceLevelLoad * 2 ) * 0.5f * transform.right * waggleIntensity );

		if ( jawOpenAmount >= 1 && !roaring )
		{ // Play fire when jaw open.
			// Cells burn only while the jaw is fully open; the ray from the head is tested against
			// the y = 0 plane.
			Ray fireRay = new Ray( head.transform.position, head.transform.forward );
			Plane groundPlane = new Plane( new Vector3( 0, 1, 0 ), new Vector3( 0, 0, 0 ) );
			float rayDist;
			groundPlane.Raycast( fireRay, out rayDist );
			// Only create fire if it can hit the ground.
			if ( rayDist < 4 )
			{
				Vector3 firePos = fireRay.GetPoint( rayDist );
				FireManager.inst.StartFireAt( World.inst.GetCellData( firePos ), -1, -1, -1, -1 );
			}
		}
	}

	/// <summary>
	/// Runs in LateUpdate so it poses the head after the Animator has set it for this frame.
	/// </summary>
	void LookWithHead()
	{

		// final reset parent step
		if ( dying )
		{
			if ( !dead )
			{
				// While falling, the head turns toward a fixed sideways pose at up to 45 degrees
				// per frame; before the fall, a 999-degree limit makes it snap to a shaking pose
				// whose size scales with jawOpenAmount.
				if ( falling )
					head.transform.localRotation = Quaternion.RotateTowards( head.transform.localRotation, Quaternion.Euler(
								0, -90, 0 ), 360 / 8 );
				else
				{
					float eyeStart = Mathf.Sin( ( Time.timeSinceLevelLoad - startDie ) * 6 ) * 50f * jawOpenAmount;
					head.transform.localRotation = Quaternion.RotateTowards( head.transform.localRotation, Quaternion.Euler(
								-25, -90 + eyeStart, 0 ), 999 );
				}
			}
		}
		else
		{
			// Smooth time 0.1s, top speed 10; the head and the flame point at the same smoothed
			// spot.
			lookTargetPosition = Vector3.SmoothDamp( lookTargetPosition, desiredLookTargetPosition, ref lookVelocity, 0.1f, 10.0f );
			head.transform.LookAt( lookTargetPosition );

			fire.transform.LookAt( lookTargetPosition );
		}
	}

	private void OnDrawGizmos()
	{
		// Gizmos draw only for the world camera: the path, the smoothed gaze in blue and the
		// desired gaze in magenta.
		if ( spline != null && Camera.current == GameUI.inst.WorldCamera )
		{
			spline.DrawGizmo();
			Gizmos.color = Color.blue;
			Gizmos.DrawLine( head.transform.position, lookTargetPosition );
			Gizmos.color = Color.magenta;
			Gizmos.DrawLine( head.transform.position, desiredLookTargetPosition );
		}
	}

	/// <summary>
	/// The current JawOpen tween, kept so the next state change can kill it.
	/// </summary>
	Tween tweener;
	/// <summary>
	/// One list shared by every dragon and reused by HitGround, so no list is allocated on each
	/// landing.
	/// </summary>
	static List<Cell> scratchList = new List<Cell>();
}

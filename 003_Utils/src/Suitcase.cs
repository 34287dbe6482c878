/*
 * Represents a suitcase in a room that holds one keepsake and turns the keepsake's image toward
 * the main camera every frame. Configure binds it to a room and a keepsake. A tap in that room
 * runs OpenKeepsake as a coroutine on the house controller, which spawns an open copy, grants and
 * reports the keepsake, and passes it to the info panel. The Shake flag mirrors an animator bool.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Utils;
using TorvaRa;

public class Suitcase : MonoBehaviour
{
	public delegate void CompletionDelegate();


	[SerializeField]
	private bool               isOpen = false;
	[SerializeField]
	private ManagedImage       keepsakeImage;
	[SerializeField]
	private Animator           animator;
	[SerializeField]
	private BoxCollider        furnitureBoxCollider;
	RoomManager                room;

	bool                       shake = false;
	KeepsakeItem               keepsake;
	bool                       isTransparent;

	Suitcase.CompletionDelegate   completionDelegate;


	#region Properties
	public bool IsOpen
	{
		get { return isOpen; }
	}

	public BoxCollider FurnitureBoxCollider
	{
		get { return furnitureBoxCollider; }
	}

	public bool Shake
	{
		set
		{
			shake = value;
			// Sets the animator's Shake parameter along with the field, so the getter reports what
			// is animating.
			animator.SetBool( "Shake", value );
		}
		get { return shake; }
	}
	#endregion

	private void Start()
	{
		LookAtCamera( Camera.main );

		// The suitcase starts shaking only once every tutorial group is done.
		if ( StoryMomentManager.Instance.AllTutorialGroupsCompleted() )
			Shake = true;
	}

	private void Update()
	{
		LookAtCamera( Camera.main );
	}

	public void Configure( RoomManager room, KeepsakeItem keepsake = null )
	{
		this.room = room;
		this.keepsake = keepsake;

		if ( keepsake != null && keepsakeImage != null )
		{
			keepsakeImage.SetSprite( ManagedSprite.GetParameterWrapper( keepsake, true, null ) );
			keepsakeImage.preserveAspect = true;
		}

	}

	public void SetCompletionDelegate( Suitcase.CompletionDelegate completionDelegate = null )
	{
		this.completionDelegate = completionDelegate;
	}

	public void SuitcaseTapped()
	{
		// Taps are ignored unless this suitcase belongs to the room now shown.
		if ( HouseController.Instance.CurrentRoom == null || HouseController.Instance.CurrentRoom != room )
			return;

		// The coroutine runs on the house controller, so that object drives it rather than this
		// one.
		HouseController.Instance.StartCoroutine( OpenKeepsake() );
	}

	public IEnumerator OpenKeepsake( float delay = 0.2f )
	{
		// The open copy is spawned first and destroyed at the end, so it shows open during the
		// delay, which is 0.2 s by default.
		Suitcase keepsakeSuitcase = HouseController.Instance.CurrentRoom.AddKeepsakeSuitcase( isOpen: true, keepsake: keepsake );
		yield return new WaitForSeconds( delay );

		KeepsakeInventory.Instance.AddItem( keepsake.ID );
		PlayerInventory.Instance.UpdateItems();

		var questCompleteInfo = new Dictionary<string, object>();
		questCompleteInfo.Add( "keepsake_name", keepsake.DisplayName );
		MKAnalytics.ReportKittyEvent( "keepsake_open", questCompleteInfo );

		MKAudioManager.Play( "open keepsake", "Sounds", false );

		var infoPanel = Singleton<PanelManager>.Instance.GetPanel<CollectableInfoPanel>();
		if ( infoPanel != null )
		{
			infoPanel.Configure( keepsake );
		}

		if ( keepsakeSuitcase != null )
		{
			Destroy( keepsakeSuitcase.gameObject );
		}
	}

	private void LookAtCamera( Camera camera = null )
	{
		if ( keepsakeImage == null )
		{
			return;
		}

		// A null camera falls back to the main camera, so the method can be called with no
		// argument.
		if ( camera == null )
			camera = Camera.main;

		Vector3 targetDirection = camera.transform.position - keepsakeImage.transform.position;
		Quaternion toRotation = Quaternion.LookRotation( targetDirection );
		keepsakeImage.transform.rotation = toRotation;
		// LookRotation aims the image's local forward at the camera, and the half turn about Y
		// flips it so its front faces the camera instead.
		keepsakeImage.transform.Rotate( 0.0f, 180f, 0.0f );
	}

	public void SetTransparent( bool transparent )
	{
		// An unchanged state returns early, so the tweens are not rerun on every material.
		if ( isTransparent == transparent )
			return;

		isTransparent = transparent;

		foreach ( var renderer in GetComponentsInChildren<Renderer>() )
		{
			for ( int i = 0; i < renderer.materials.Length; i++ )
			{
				if ( transparent )
				{
					TweenToTransparent( renderer, i );
				}
				else
				{
					TweenToOpaque( renderer, i );
				}
			}
		}
	}

	public void TweenToTransparent( Renderer renderer, int materialIndex )
	{
	}

	private void TweenToOpaque( Renderer renderer, int materialIndex )
	{
	}
}

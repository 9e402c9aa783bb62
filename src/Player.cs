/*
 * Runs a one-button yoyo-swing game. Input throws a rope, hooks it to whatever it hits and reels
 * it back, while a SpringJoint2D swings the body from the hit point. ChangePlayerState applies
 * each state's entry effects, and Update reads playerState every frame to resize
 * currentRopeLength, test the extending rope and redraw the line and yoyo. FixedUpdate pushes the
 * body rightward while it hangs. Hitting the floor or a cloud lands the player, and one second
 * later the truncated x position is shown as the score and stored as the best score if it is
 * higher.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Player : MonoBehaviour 
{
	[SerializeField] AudioClip jumpSound;
	[SerializeField] AudioClip fallSound;
	[SerializeField] AudioClip shootSound;
	[SerializeField] AudioClip connectSound;
	[SerializeField] AudioClip landSound;
	[SerializeField] SpriteRenderer playerSpriteRenderer;


	
	GameController gameController;
	Vector2 ropeDirection;
	/// <summary>
	/// In degrees: Awake turns this into ropeDirection of about (0.707, 0.707), up and to the
	/// right.
	/// </summary>
	float ropeAngle = 45.0f;
	[SerializeField] Transform ropeTransform;
	float currentRopeLength;
	float maxRopeLength = 11;
	/// <summary>
	/// In units per second, so a full 11-unit throw takes about 0.48 s to extend.
	/// </summary>
	float ropeLengthChangeSpeed = 23;
	/// <summary>
	/// Deleted comes first, so it is the default value of playerState and the state the player
	/// starts in.
	/// </summary>
	enum PlayerState
	{
		Deleted,
		Firing,
		Connected,
		Resuming,
		Landed,
		GameOver
	}

	Transform myTransform;
	Rigidbody2D myRigidbody;
	SpringJoint2D springJoint;
	LineRenderer lineRenderer;
	[SerializeField] GameObject Yoyo;
	Transform yoyoTransform;
	AudioSource audioSource;
	[SerializeField] GUIText gameOverGuiText;
	[SerializeField] GUIText scoreGuiText;
	[SerializeField] GUIText helpText;
	/// <summary>
	/// Retracting after a release shrinks the rope at 23 * 2 = 46 units per second.
	/// </summary>
	float resumeSpeedMultiplier = 2;
	/// <summary>
	/// True while the thrown rope still grows; once false, a Firing rope shrinks back.
	/// </summary>
	bool stretching = true;
	/// <summary>
	/// Unit vector from the rope origin to the anchor, captured when the player lets go, along
	/// which the retracting rope is drawn.
	/// </summary>
	Vector2 resumingFromDirection;
	float accelerationWhileHanging = 150;
	/// <summary>
	/// Re-armed on each connect and cleared once the body moves left while hanging.
	/// </summary>
	bool acceleration = true;
	/// <summary>
	/// Holds whether a touch was down last frame, so a touch acts only on its first frame. Starting
	/// true ignores a touch already held at load.
	/// </summary>
	bool lastTouch = true;

	AdMobPlugin adMob;
	Dictionary<string, Sprite> playerSpriteNameToSprite = new Dictionary<string, Sprite>();

	/// <summary>
	/// The Dictionary indexer throws if no sprite with this name was loaded in Awake.
	/// </summary>
	void ChangePlayerSprite(string name)
	{
		playerSpriteRenderer.sprite = playerSpriteNameToSprite[name];
	}

	PlayerState playerState;


	void ChangePlayerState(PlayerState newPlayerState)
	{
		// Entry effects such as sounds and sprites run only on an actual change of state; GameOver
		// is final.
		if(newPlayerState == playerState || playerState == PlayerState.GameOver)
		{
			return;
		}

		if(newPlayerState == PlayerState.Firing)
		{
			lineRenderer.SetVertexCount(2);
			helpText.enabled = false;
			Yoyo.SetActive(true);
			stretching = true;
			audioSource.PlayOneShot(shootSound);
			ChangePlayerSprite("Throw");
		}
		else if(newPlayerState == PlayerState.Deleted)
		{
			lineRenderer.SetVertexCount(0);
			Yoyo.SetActive(false);
			currentRopeLength = 0;
			springJoint.enabled = false;
			myTransform.rotation = Quaternion.identity;
			ChangePlayerSprite("Prepared");
		}
		else if(newPlayerState == PlayerState.Connected)
		{
			lineRenderer.SetVertexCount(4);
			springJoint.enabled = true;
			acceleration = true;
			stretching = false;
			audioSource.PlayOneShot(connectSound);
			ChangePlayerSprite("Hang");
		}
		else if(newPlayerState == PlayerState.Resuming)
		{
			lineRenderer.SetVertexCount(2);
			// Read before the joint is disabled, while connectedAnchor still marks the hooked
			// point.
			resumingFromDirection = (springJoint.connectedAnchor - (Vector2)ropeTransform.position).normalized;
			springJoint.enabled = false;
			stretching = false;
		}
		else if(newPlayerState == PlayerState.Landed)
		{
			lineRenderer.SetVertexCount(0);
			Yoyo.SetActive(false);
			springJoint.enabled = false;
			myTransform.rotation = Quaternion.identity;
			adMob.Show();
			StartCoroutine(TransitionToGameOver());
		}
		else if(newPlayerState == PlayerState.GameOver)
		{
			// Score is x truncated toward zero, for example 37.8 gives 37. GetInt returns 0 while
			// no best score is saved.
			if((int)myTransform.position.x > PlayerPrefs.GetInt("BestScore"))
			{
				PlayerPrefs.SetInt("BestScore", (int)myTransform.position.x);
			}
			gameOverGuiText.enabled = true;
			gameOverGuiText.text = "Your score: " + (((int)myTransform.position.x) < 0 ? "0" : ((int)myTransform.position.x).ToString()) + "\nBest score: " + PlayerPrefs.GetInt("BestScore");
			scoreGuiText.enabled = false;
		}


		playerState = newPlayerState;
	}

	void Awake()
	{
		myTransform = GetComponent<Transform>();
		myRigidbody = GetComponent <Rigidbody2D>();
		lineRenderer = GetComponent<LineRenderer>();
		springJoint = GetComponent<SpringJoint2D>();
		yoyoTransform = Yoyo.GetComponent<Transform>();
		audioSource = Camera.main.GetComponent<AudioSource>();
		
		// Sprites are keyed by name, so two sprites with the same name make Add throw.
		Sprite[] playerSprites = Resources.LoadAll<Sprite>("PlayerSprites");
		foreach(Sprite sprite in playerSprites)
		{
			playerSpriteNameToSprite.Add(sprite.name, sprite);
		}
		// The swing pivots at the rope origin, not at the body's center.
		springJoint.anchor = ropeTransform.localPosition;
		
		
		ropeDirection = Quaternion.Euler(new Vector3(0, 0, ropeAngle)) * new Vector2(1,0);

		// The help text shows only until a best score above 50 is saved.
		if(PlayerPrefs.GetInt("BestScore") <= 50)
		{
			helpText.enabled = true;
			helpText.text = "Tap anywhere to launch/return yoyo.\nUse clouds to make it as far as possible!";
		}
	}

	void Start()
	{
		adMob = FindObjectOfType<AdMobPlugin>();
		adMob.Hide();
		gameController = FindObjectOfType<GameController>();
	}

	void OnGUI()
	{
		GUIStyle myStyle = new GUIStyle();
		if(playerState == PlayerState.GameOver)
		{
			float width = 216;
			float height = 76;
			// The button is centered horizontally, 35% of the screen height below the middle.
			// Clicking it reloads scene 0.
			if (GUI.Button(new Rect(Screen.width / 2f - width / 2, (Screen.height / 2f) + (Screen.height * 0.35f) - height / 2, width, height), Resources.Load<Texture>("RestartButton"), myStyle))
			{
				Application.LoadLevel(0);
			}
		}
	}

	void Update()
	{
		if(Input.GetKey(KeyCode.Escape))
		{
			Application.Quit();
		}

		// Time to start the game.
		if((Input.anyKeyDown && !Input.GetKey(KeyCode.LeftAlt) && !Input.GetKey(KeyCode.Escape)) || (lastTouch == false && Input.touchCount > 0))
		{
			// A tap counts unless Alt or Escape is held, and a touch counts only on its first
			// frame.
			gameController.BeginCountdown();
			if(playerState == PlayerState.Resuming)
			{
				ChangePlayerState(PlayerState.Deleted);
			}
			// This is a plain if, so a tap during Resuming goes to Deleted and then straight to
			// Firing, throwing again in the same frame.
			if(playerState == PlayerState.Deleted)
			{
				ChangePlayerState(PlayerState.Firing);
			}
			else if(playerState == PlayerState.Connected)
			{
				audioSource.PlayOneShot(jumpSound);
				ChangePlayerState(PlayerState.Resuming);
			}
		}

		lastTouch = Input.touchCount > 0;


		// Change ropes length.
		if(playerState == PlayerState.Connected || playerState == PlayerState.Firing || playerState == PlayerState.Resuming)
		{
			if(stretching)
			{
				currentRopeLength += ropeLengthChangeSpeed * Time.deltaTime;
				if (currentRopeLength >= maxRopeLength)
				{
					currentRopeLength = maxRopeLength;
					stretching = false;
				}
			}
			else
			{
				
				if(playerState == PlayerState.Connected)
				{
					// Visible slack is reeled in toward the real anchor distance. For example,
					// length 11 at a distance of 6 shrinks by 23 units per second until it reaches
					// 6.
					float thisRopeLength = (springJoint.connectedAnchor - (Vector2)ropeTransform.position).magnitude;
					if(currentRopeLength > thisRopeLength)
					{
						currentRopeLength -= ropeLengthChangeSpeed * Time.deltaTime;
						if(currentRopeLength < thisRopeLength)
						{
							currentRopeLength = thisRopeLength;
						}
					}
				}
				if(playerState == PlayerState.Firing)
				{
					// A Firing rope reaches this branch only after it hit maxRopeLength without
					// touching anything, so it shrinks back.
					currentRopeLength -= ropeLengthChangeSpeed * Time.deltaTime;
					if(currentRopeLength <= 0)
					{
						ChangePlayerState(PlayerState.Deleted);
					}
				}
				if(playerState == PlayerState.Resuming)
				{
					currentRopeLength -= ropeLengthChangeSpeed * Time.deltaTime * resumeSpeedMultiplier;
					if(currentRopeLength <= 0)
					{
						ChangePlayerState(PlayerState.Deleted);
					}
				}
			}
		}

		// Check collisions while firing
		if(playerState == PlayerState.Firing)
		{
			// Tests the segment from the rope origin to the current tip, so a hit at any point
			// along the rope hooks it.
			RaycastHit2D hit = Physics2D.Linecast(ropeTransform.position, ropeTransform.position + (Vector3)ropeDirection * currentRopeLength);
			
			if(hit)
			{
				springJoint.connectedAnchor = hit.point;
				// The joint's rest length is the distance at the moment of the hit.
				springJoint.distance = ((Vector2)ropeTransform.position - hit.point).magnitude;
				ChangePlayerState(PlayerState.Connected);
			}
		}

		// Lines and rotation during hanging and throwing.
		if(playerState == PlayerState.Connected || playerState == PlayerState.Firing || playerState == PlayerState.Resuming)
		{
			lineRenderer.SetPosition(0, ropeTransform.position);

			Vector3 otherRopeEnd = new Vector3(0,0,0);
			// hanging
			if(playerState == PlayerState.Connected)
			{
				float thisRopeLength = (springJoint.connectedAnchor - (Vector2)ropeTransform.position).magnitude;
				if(currentRopeLength > thisRopeLength)
				{
					// Leftover length beyond the anchor is drawn along the throw direction, past
					// the hooked point.
					otherRopeEnd = springJoint.connectedAnchor + ropeDirection * (currentRopeLength - thisRopeLength);
				}
				else
				{
					otherRopeEnd = springJoint.connectedAnchor;
				}

				// The sign of cross.z tells whether the anchor lies counterclockwise (+) or
				// clockwise (-) from ropeDirection, and it turns Vector2.Angle's unsigned result
				// into a signed one.
				Vector3 cross = Vector3.Cross(ropeDirection, springJoint.connectedAnchor - (Vector2)ropeTransform.position);
				float sign = Mathf.Sign(cross.z);

				float initialAngle = Vector2.Angle(ropeDirection, springJoint.connectedAnchor - (Vector2)ropeTransform.position);
				float signedAngle = initialAngle * sign;
				// Rotates by the difference to the target, so the final z angle equals signedAngle;
				// eulerAngles.z runs 0 to 360 while signedAngle runs -180 to 180, and a 360 degree
				// offset is the same rotation.
				myTransform.RotateAround(ropeTransform.position, Vector3.forward, signedAngle - myTransform.rotation.eulerAngles.z);

				float overshootLength = currentRopeLength - thisRopeLength;

				// rope puntkin is a weird bit that connects rope to the yoyo.
				lineRenderer.SetPosition(1, springJoint.connectedAnchor);
				// These points draw a short piece 0.1 units past the anchor, in line with the
				// rope.
				lineRenderer.SetPosition(2, springJoint.connectedAnchor + (springJoint.connectedAnchor - (Vector2)ropeTransform.position).normalized * 0.1f);
				lineRenderer.SetPosition(3, springJoint.connectedAnchor + ropeDirection * overshootLength);
			}
			// firing
			else if(playerState == PlayerState.Firing)
			{
				otherRopeEnd = ropeTransform.position + (Vector3)ropeDirection * currentRopeLength;
				lineRenderer.SetPosition(1, otherRopeEnd);
			}
			else if(playerState == PlayerState.Resuming)
			{
				otherRopeEnd = (Vector2)ropeTransform.position + resumingFromDirection * currentRopeLength;
				lineRenderer.SetPosition(1, otherRopeEnd);
			}
			// The yoyo sits at the rope's far end in every rope state.
			yoyoTransform.position = otherRopeEnd;
		}
	}

	void FixedUpdate()
	{
		if(playerState == PlayerState.Connected)
		{
			if(acceleration)
			{
				// The small threshold keeps tiny leftward jitter from stopping the push.
				if(myRigidbody.velocity.x < -0.01f)
				{
					acceleration = false;
				}
			}

			if(acceleration)
			{
				// Adds 150 * fixedDeltaTime of force per physics step, for example 3 at a 0.02 s
				// step.
				myRigidbody.AddForce(new Vector2(accelerationWhileHanging * Time.fixedDeltaTime, 0));
			}
		}
	}

	void OnCollisionEnter2D(Collision2D collision)
	{
		string name = collision.gameObject.name;
		if(name == "Floor")
		{
			ChangePlayerState(PlayerState.Landed);
			audioSource.PlayOneShot(fallSound);
			ChangePlayerSprite("Landing");
		}
		else if(name == "Cloud(Clone)")
		{
			ChangePlayerState(PlayerState.Landed);
			audioSource.PlayOneShot(landSound);
			ChangePlayerSprite("OnCloud");
			// Going kinematic stops physics moving the body, so the coroutine can place it 1.25
			// units above the cloud's center.
			myRigidbody.isKinematic = true;
			StartCoroutine(MoveToPosition((Vector2)collision.gameObject.transform.position + new Vector2(0,1.25f)));
		}
	}

	IEnumerator MoveToPosition(Vector2 position)
	{
		Vector2 offset;
		// Stops within 0.1 units of the target (squared 0.01) and moves at most 2 units per
		// second.
		while((offset = position - (Vector2)myTransform.position).sqrMagnitude > 0.01f)
		{
			myTransform.Translate(Vector2.ClampMagnitude(offset, Time.deltaTime * 2));
			yield return null;
		}
	}

	IEnumerator TransitionToGameOver()
	{
		// The score appears one second after landing.
		yield return new WaitForSeconds(1);
		ChangePlayerState(PlayerState.GameOver);
	}
}

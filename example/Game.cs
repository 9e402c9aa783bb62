// The host: builds scene 0 in code, as the editor would, then plays the arguments.
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class Game
{
	/// <summary>
	/// Build reassigns these on every load, so after a level reload they point at the new scene's
	/// objects, not the ones a caller saved before.
	/// </summary>
	public static GameObject camera, player, yoyo;
	public static SpriteRenderer sprite;
	public static GUIText help, score, gameOver;
	/// <summary>
	/// Build reads this on each load and hands it to GameController, so a value set before
	/// Engine.Load places the first cloud.
	/// </summary>
	public static float firstCloudX = 4;

	static Game()
	{
		// With the invariant culture, float.Parse of the arguments and the 0.00 formats in Print
		// use a dot as the decimal separator on any machine locale.
		CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
		// Runs once, at the first use of Game, so Build is level 0 by the time Main or a test
		// calls Engine.Load(0).
		Engine.levels.Add(Build);
	}

	public static void Main(string[] args)
	{
		Engine.Load(0);
		Print();
		Play(args);
	}

	static void Build()
	{
		camera = new GameObject("Main Camera");
		camera.AddComponent<Camera>();
		camera.AddComponent<AudioSource>();
		camera.transform.position = new Vector3(3, 0, -10);
		player = new GameObject("Player");
		Rigidbody2D body = player.AddComponent<Rigidbody2D>();
		body.isKinematic = true;
		player.AddComponent<LineRenderer>();
		player.AddComponent<SpringJoint2D>().enabled = false;
		player.AddComponent<BoxCollider2D>();
		GameObject ropeStart = new GameObject("RopeStart"), look = new GameObject("Sprite");
		// A child's position is read through the player's rotation, so RopeStart stays 0.3 right
		// and 0.3 up of the player in its own turned frame.
		ropeStart.transform.parent = look.transform.parent = player.transform;
		ropeStart.transform.localPosition = new Vector3(0.3f, 0.3f, 0);
		sprite = look.AddComponent<SpriteRenderer>();
		sprite.sprite = Resources.Load<Sprite>("PlayerSprites/Prepared");
		yoyo = new GameObject("Yoyo");
		yoyo.SetActive(false);
		help = new GameObject("Help").AddComponent<GUIText>();
		score = new GameObject("Score").AddComponent<GUIText>();
		gameOver = new GameObject("GameOver").AddComponent<GUIText>();
		help.enabled = gameOver.enabled = false;
		Player script = player.AddComponent<Player>();
		foreach(string sound in new[] { "jump", "fall", "shoot", "connect", "land" })
		{
			Set(script, sound + "Sound", new AudioClip { name = sound });
		}
		// Names must match private instance fields of Player exactly; an unknown name makes
		// GetField return null and the SetValue call throw.
		Set(script, "playerSpriteRenderer", sprite, "ropeTransform", ropeStart.transform, "Yoyo", yoyo, "gameOverGuiText", gameOver, "scoreGuiText", score, "helpText", help);
		Set(camera.AddComponent<PositionFollow>(), "transformToFollow", player.transform);
		GameObject floor = new GameObject("Floor");
		floor.AddComponent<BoxCollider2D>().size = new Vector2(10000, 2);
		floor.transform.position = new Vector3(0, -6, 0);
		GameObject cloud = new GameObject("Cloud");
		cloud.AddComponent<BoxCollider2D>().size = new Vector2(2, 1);
		// A prefab: kept out of the scene, only its copies play.
		Engine.objects.Remove(cloud);
		Set(new GameObject("GameController").AddComponent<GameController>(), "playerRigidbody", body, "cloudPrefab", cloud, "scoreGuiText", score, "firstCloudX", firstCloudX);
		new GameObject("AdMob").AddComponent<AdMobPlugin>();
	}

	// Fills [SerializeField] fields, given as name and value pairs.
	static void Set(object target, params object[] fields)
	{
		// Takes pairs in order, so ("a", 1, "b", 2) sets a to 1 then b to 2; an odd count leaves
		// the last name without a value and throws.
		for(int i = 0; i < fields.Length; i += 2)
		{
			target.GetType().GetField((string)fields[i], BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, fields[i + 1]);
		}
	}

	// A number runs that many seconds; the rest last one frame.
	public static void Play(params string[] args)
	{
		for(int i = 0; i < args.Length && !Engine.quit; i++)
		{
			switch(args[i])
			{
				case "tap": Press(KeyCode.Space); break;
				case "touch": Input.touchCount = 1; Press(); break;
				case "alt": Press(KeyCode.LeftAlt, KeyCode.Space); break;
				case "escape": Press(KeyCode.Escape); break;
				case "click": GUI.click = new Vector2(float.Parse(args[++i]), float.Parse(args[++i])); Press(KeyCode.Mouse0); break;
				default:
					// The half-frame slack makes whole frames fit despite float sums: at 1/60 s
					// per frame, "1" gives an end of 0.9917 and runs exactly 60 frames, and "0.1"
					// runs 6.
					for(float end = Time.time + float.Parse(args[i]) - Time.deltaTime / 2; Time.time < end && !Engine.quit;)
					{
						Engine.Frame();
					}
					break;
			}
			Print();
		}
	}

	/// <summary>
	/// Keys hold for exactly one frame; touchCount is cleared too, so "touch" lasts one frame while
	/// a touchCount a caller sets directly stays until the next press.
	/// </summary>
	static void Press(params KeyCode[] keys)
	{
		Input.anyKeyDown = keys.Length > 0;
		Input.keys.AddRange(keys);
		Engine.Frame();
		Input.anyKeyDown = false;
		Input.keys.Clear();
		Input.touchCount = 0;
		GUI.click = null;
	}

	static void Print()
	{
		string line = $"t={Time.time:0.00} player={Point(player.transform.position)} rot={player.transform.rotation.eulerAngles.z:0} sprite={sprite.sprite.name}"
			+ $" yoyo={(yoyo.activeSelf ? Point(yoyo.transform.position) : "off")} rope=[{string.Join(" ", player.GetComponent<LineRenderer>().points.Select(Point))}]"
			+ $" sound={camera.GetComponent<AudioSource>().lastPlayed?.name} adShown={Object.FindObjectOfType<AdMobPlugin>().shown} cameraX={camera.transform.position.x:0.00}";
		foreach(GUIText text in new[] { help, score, gameOver }.Where(t => t.enabled))
		{
			line += $" {text.gameObject.name}=\"{text.text?.Replace("\n", " / ")}\"";
		}
		System.Console.WriteLine(line);
	}

	static string Point(Vector3 v)
	{
		return $"({v.x:0.00},{v.y:0.00})";
	}
}

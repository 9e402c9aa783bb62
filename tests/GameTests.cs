/*
 * Drives the whole game through the host: each test rebuilds scene 0 with Begin, feeds tap, click
 * and timed arguments through Game.Play, then checks the player's sprite, last sound, positions,
 * texts and saved best score. Begin sets the best score and first cloud x before loading, because
 * the scene reads them when it loads, and it clears any Engine.quit left by an earlier test.
 * Begin(1000) puts the first cloud far away so no throw can hook one.
 */
using UnityEngine;
using Xunit;

public class GameTests
{
	static Vector3 PlayerAt => Game.player.transform.position;
	static bool AdShown => Object.FindObjectOfType<AdMobPlugin>().shown;
	/// <summary>
	/// Clones join Engine.objects in spawn order, so this is the cloud at firstCloudX.
	/// </summary>
	static Vector2 FirstCloud => Engine.objects.Find(g => g.name == "Cloud(Clone)").transform.position;

	static void Begin(float firstCloudX = 4, int bestScore = 0)
	{
		PlayerPrefs.SetInt("BestScore", bestScore);
		Game.firstCloudX = firstCloudX;
		// An earlier escape test leaves quit set, and Play would then run nothing.
		Engine.quit = false;
		Engine.Load(0);
	}

	static void Sees(string sprite, string sound)
	{
		Assert.Equal(sprite, Game.sprite.sprite.name);
		Assert.Equal(sound, Game.camera.GetComponent<AudioSource>().lastPlayed?.name);
	}

	[Fact]
	public void StartShowsHelpUntilBestScoreAbove50AndHidesTheAd()
	{
		Begin(bestScore: 50);
		Assert.Equal("Tap anywhere to launch/return yoyo.\nUse clouds to make it as far as possible!", Game.help.text);
		Assert.True(Game.help.enabled);
		Assert.False(AdShown);
		Begin(bestScore: 51);
		Assert.False(Game.help.enabled);
	}

	[Fact]
	public void TapThrowsOnceAndTheYoyoComesBackWithNothingInReach()
	{
		Begin(1000);
		Game.Play("alt");
		Sees("Prepared", null);
		Game.Play("tap");
		Sees("Throw", "shoot");
		Assert.True(Game.yoyo.activeSelf);
		Assert.False(Game.help.enabled);
		Game.Play("1.5");
		Sees("Prepared", "shoot");
		Assert.False(Game.yoyo.activeSelf);
		// This stays at 1 across both timed steps, since only Press clears it.
		Input.touchCount = 1;
		Game.Play("0.5");
		Sees("Throw", "shoot");
		Game.Play("1");
		Input.touchCount = 0;
		Sees("Prepared", "shoot");
	}

	[Fact]
	public void ThrowHooksACloudInReach()
	{
		Begin();
		Game.Play("tap", "0.5");
		Sees("Hang", "connect");
		SpringJoint2D joint = Game.player.GetComponent<SpringJoint2D>();
		Vector2 fromCloud = joint.connectedAnchor - FirstCloud;
		Assert.True(joint.enabled && System.Math.Abs(fromCloud.x) < 1.01f && System.Math.Abs(fromCloud.y) < 0.51f);
		Assert.Equal(4, Game.player.GetComponent<LineRenderer>().points.Length);
	}

	[Fact]
	public void TapWhileHangingReturnsAndTapWhileReturningThrowsAgain()
	{
		Begin();
		Game.Play("tap", "0.5", "tap");
		Sees("Hang", "jump");
		Game.Play("0.5");
		Sees("Prepared", "jump");
		Game.Play("tap", "0.5", "tap", "tap");
		Sees("Throw", "shoot");
	}

	[Fact]
	public void FallingOntoTheFloorEndsTheRunAndKeepsTheBestScoreOnlyWhenBeaten()
	{
		foreach(int best in new[] { 10, 50 })
		{
			Begin(1000, best);
			// Starting at x 37.9 gives score 37, below best 50 and above best 10, so both the keep
			// and the replace case run.
			Game.player.transform.position = new Vector3(37.9f, 0, 0);
			Game.Play("tap", "4.2");
			Sees("Landing", "fall");
			Assert.True(AdShown);
			Game.Play("1");
			int kept = System.Math.Max(best, 37);
			Assert.Equal("Your score: 37\nBest score: " + kept, Game.gameOver.text);
			Assert.True(Game.gameOver.enabled);
			Assert.False(Game.score.enabled);
			Assert.Equal(kept, PlayerPrefs.GetInt("BestScore"));
		}
	}

	[Fact]
	public void LandingOnACloudSettlesAboveIt()
	{
		Begin();
		Vector2 cloud = FirstCloud;
		Game.player.transform.position = cloud + new Vector2(0, 3);
		Game.Play("tap", "4");
		Sees("OnCloud", "land");
		Assert.True(((Vector2)PlayerAt - cloud - new Vector2(0, 1.25f)).magnitude <= 0.1f);
	}

	[Fact]
	public void RestartButtonRebuildsTheSceneAfterGameOver()
	{
		Begin(1000, 60);
		Game.Play("tap", "6", "click", "10", "10");
		GameObject player = Game.player;
		Assert.True(Game.gameOver.enabled);
		Game.Play("click", "400", "408");
		Assert.NotSame(player, Game.player);
		Assert.False(Game.gameOver.enabled);
		Assert.False(Game.help.enabled);
	}

	[Fact]
	public void EscapeQuitsAndThrowsNothing()
	{
		Begin();
		Game.Play("escape");
		Assert.True(Engine.quit);
		Sees("Prepared", null);
	}

	[Fact]
	public void CameraFollowsThePlayersXOnly()
	{
		Begin();
		Vector3 camera = Game.camera.transform.position;
		Game.Play("tap", "4");
		Assert.True(PlayerAt.x > 1);
		// To three decimals, the camera's x keeps its starting offset from the player's x while
		// its y and z stay put.
		Assert.Equal(camera.x, Game.camera.transform.position.x - PlayerAt.x, 3);
		Assert.Equal(camera.y, Game.camera.transform.position.y);
		Assert.Equal(camera.z, Game.camera.transform.position.z);
	}

	[Fact]
	public void FirstTapBeginsTheOnlyCountdownAndTheScoreFollowsX()
	{
		Begin();
		// With firstCloudX 4 and heights 3 to 5, the first cloud sits between (4,3) and (4,5).
		Assert.True(FirstCloud.x > 0 && FirstCloud.magnitude < 11);
		Game.player.transform.position = new Vector3(12.7f, 0, 0);
		Game.Play("0.1");
		// 12.7 truncates to 12, and -3 shows as 0.
		Assert.Equal("12", Game.score.text);
		Game.player.transform.position = new Vector3(-3, 0, 0);
		Game.Play("1");
		Assert.Equal("0", Game.score.text);
		// The countdown starts in the first tap's frame and the second tap must not restart it:
		// 2.8 s later the player is still kinematic, and by 3.2 s it has fallen.
		Game.Play("tap", "1", "tap", "1.8");
		Assert.Equal(new Vector3(-3, 0, 0), PlayerAt);
		Game.Play("0.4");
		Assert.True(PlayerAt.y < 0);
	}
}

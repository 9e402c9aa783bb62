/*
 * Keeps cloud copies spawned ahead of the player and shows the player's x, cut to a whole number,
 * as the score. Only the first BeginCountdown call counts: after countdownSeconds it makes the
 * player's body non-kinematic so it falls.
 */
using UnityEngine;
using System.Collections;

public class GameController : MonoBehaviour
{
	[SerializeField] Rigidbody2D playerRigidbody;
	[SerializeField] GameObject cloudPrefab;
	[SerializeField] GUIText scoreGuiText;
	[SerializeField] float firstCloudX = 4;
	[SerializeField] float countdownSeconds = 3;
	float cloudsAhead = 30;
	float nextCloudX;
	bool countdownBegun;

	public void BeginCountdown()
	{
		if(countdownBegun)
		{
			return;
		}
		countdownBegun = true;
		StartCoroutine(Countdown());
	}

	IEnumerator Countdown()
	{
		yield return new WaitForSeconds(countdownSeconds);
		playerRigidbody.isKinematic = false;
	}

	void Start()
	{
		nextCloudX = firstCloudX;
		SpawnClouds();
	}

	void Update()
	{
		SpawnClouds();
		int score = (int)playerRigidbody.transform.position.x;
		scoreGuiText.text = (score < 0 ? 0 : score).ToString();
	}

	void SpawnClouds()
	{
		// From a start at height 0 the 45 degree throw crosses these heights 3 to 5 units ahead.
		while(nextCloudX < playerRigidbody.transform.position.x + cloudsAhead)
		{
			Instantiate(cloudPrefab, new Vector3(nextCloudX, Random.Range(3f, 5f), 0), Quaternion.identity);
			// Gaps are 5 to 9 units; Start fills out to 30 past the player, and each Update
			// extends that.
			nextCloudX += Random.Range(5f, 9f);
		}
	}
}

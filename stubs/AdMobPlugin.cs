// Stand-in for the AdMob ad plugin: serves no ads; Hide and Show only record whether the banner shows.
using UnityEngine;

public class AdMobPlugin : MonoBehaviour
{
	public bool shown = true;
	public void Hide() => shown = false;
	public void Show() => shown = true;
}

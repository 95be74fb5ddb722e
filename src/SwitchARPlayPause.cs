/*
 * Swaps the visible AR button: true shows pause and hides play, false does the reverse.
 */
using UnityEngine;

public class SwitchARPlayPause : MonoBehaviour {

	public Transform playARButton;
	public Transform pauseARButton;

	public void switchARPlayPause( bool toPlay )
	{
		if (toPlay == true)
		{

			playARButton.gameObject.SetActive(false);
			pauseARButton.gameObject.SetActive(true);
		}
		else
		{
			playARButton.gameObject.SetActive(true);
			pauseARButton.gameObject.SetActive(false);
		}
	}
}

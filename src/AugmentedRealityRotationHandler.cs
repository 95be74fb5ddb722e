/*
 * Turns the yaw of this tracked object into playlist skips while the brand augmentation object is
 * active. Each frame Update reads the local Y Euler angle and arms itself when the angle sits in a
 * band around the reset angle. It then fires PlayNextSong or PlayPrevSong when the angle enters a
 * trigger band above or below that band. Both skip methods advance SpotifyManager, refresh the
 * track label through the menu controller, and retexture the left and right album-art panels with
 * the neighbouring tracks.
 */
using UnityEngine;
using System.Collections.Generic;

public class AugmentedRealityRotationHandler : MonoBehaviour
{
	[SerializeField] public PlaylistsDataHolder.eBottleType bottleType;
	/// <summary>
	/// With these values the reset band is 45 to 60 degrees, the next-song band 67.5 to 82.5 and
	/// the previous-song band 22.5 to 37.5, all with open ends; angles between the bands change
	/// nothing.
	/// </summary>
	static float kNeutralAngle = 15f;
	static float kTriggerAngle = 15f;
	static float kResetAngle = 52.5f;
	static double kMinTimeBetweenActions = 2f;
	/// <summary>
	/// MinValue lets the first armed action pass the two-second gap check straight away.
	/// </summary>
	private System.DateTime m_lastActionTime = System.DateTime.MinValue;
	private bool m_hasBeenBackToResetAngle = false;

	[SerializeField] private MenuController menuController;

	[SerializeField] private Transform brandAugmentationObject;

	void Update ()
	{
		if(brandAugmentationObject.gameObject.activeSelf){
			float eulerAngle = transform.localRotation.eulerAngles.y;

			// Reset angle detection is reset period 
			if (eulerAngle > kResetAngle-kNeutralAngle/2 && eulerAngle < kResetAngle+kNeutralAngle/2)
			{
				m_hasBeenBackToResetAngle = true;
			}
			// ignore actions right after an action until the angle is brought back to neutral
			else if(m_hasBeenBackToResetAngle)
			{
				// ignore actions too close from each others
				if((System.DateTime.Now - m_lastActionTime).TotalSeconds > kMinTimeBetweenActions)
				{

					// Trigger area after reset period
					if(eulerAngle > kResetAngle+kNeutralAngle && eulerAngle < kResetAngle+kNeutralAngle+kTriggerAngle)
					{
						m_lastActionTime = System.DateTime.Now;
						// Clearing the flag means the angle must return to the reset band before
						// another skip can fire, so holding the object in a trigger band skips
						// only once.
						m_hasBeenBackToResetAngle = false;

						PlayNextSong();
					}
					// Trigger area before reset period
					if(eulerAngle < kResetAngle-kNeutralAngle && eulerAngle > kResetAngle-kNeutralAngle-kTriggerAngle)
					{
						m_lastActionTime = System.DateTime.Now;
						m_hasBeenBackToResetAngle = false;

						PlayPrevSong();
					}
				}
			}
		}
	}

	private void PlayNextSong()
	{
		SpotifyManager.Instance.skipForward();
		menuController.scanSBCont.SetCurrentTrackText();
		updateAlbumArtsTextures ();
	}
	private void PlayPrevSong()
	{
		SpotifyManager.Instance.skipBackward();
		menuController.scanSBCont.SetCurrentTrackText();
		updateAlbumArtsTextures ();
	}

	void updateAlbumArtsTextures(){
		List<SpotifyTrack> tracks = SpotifyManager.Instance.getCurrentPlaylist().trackList;

		int currTrackNumber = SpotifyManager.Instance.getCurrentPlaylistPosition();

		// Indices wrap around the playlist: with five tracks at position 0 the left panel shows
		// track 4 and the right shows track 1, and with one track both show track 0.
		int previousIndex = currTrackNumber-1;
		if(previousIndex<0) previousIndex = tracks.Count-1;

		int nextIndex = currTrackNumber+1;
		if(nextIndex>=tracks.Count) nextIndex = 0;


		brandAugmentationObject.FindChild ("AlbumArtPanelLeft").GetComponent<MeshRenderer>().material.mainTexture = tracks[previousIndex].albumArt;
		brandAugmentationObject.FindChild ("AlbumArtPanelRight").GetComponent<MeshRenderer>().material.mainTexture = tracks[nextIndex].albumArt;
	}

}

using UnityEngine;

/// <summary>
/// Plays the sound effects on its AudioSource.
/// </summary>
public class SfxManager : SingletonMonoBehaviour<SfxManager>
{
	public AudioClip joinedClip;
	
	public void PlayJoined()
	{
		audio.PlayOneShot(joinedClip);
	}
}

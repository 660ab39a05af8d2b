// Stand-in for the engine's AudioClip and AudioSource: blank clips and a source that plays nothing.
namespace UnityEngine
{
	/// <summary>A sound asset; none are on this machine, so every clip is a blank placeholder.</summary>
	public class AudioClip : Object
	{
		private AudioClip()
		{
		}
	}

	public class AudioSource : Behaviour
	{
		/// <summary>A one-shot sound at the given volume scale; headless, so nothing is heard.</summary>
		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			if (clip == null)
			{
				Debug.LogWarning("PlayOneShot was called with a null AudioClip.");
			}
		}
	}
}

using UnityEngine;

namespace Effects
{
    /// <summary>
    /// Plays its audio source a fixed number of seconds after each time the object is enabled.
    /// </summary>
    public class DelayedSoundPlay : MonoBehaviour
    {
        public float time = 1.0f;
        public AudioSource source;

        void PlaySound()
        {
            source.Play();
        }

        private void OnEnable()
        {
            // Falls back to an AudioSource on the same object when none is assigned.
            if (source == null)
                source = GetComponent<AudioSource>();

            Invoke(nameof(PlaySound), time);
        }
    }
}

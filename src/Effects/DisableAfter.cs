using System.Collections;
using UnityEngine;

namespace Effects
{
    /// <summary>
    /// Deactivates its GameObject a set time after each enable, so the same effect can be enabled
    /// again.
    /// </summary>
    public class DisableAfter : MonoBehaviour
    {
        public float time = 0.5f;

        private void OnEnable()
        {
            StartCoroutine(DelayedDisable(time));
        }

        /// <summary>
        /// Counts down by frame time; deactivation stops this coroutine, and the next enable starts
        /// a fresh countdown.
        /// </summary>
        IEnumerator DelayedDisable(float inTime)
        {
            while (inTime > 0)
            {
                inTime -= Time.deltaTime;
                yield return null;
            }

            gameObject.SetActive(false);
        }
    }
}

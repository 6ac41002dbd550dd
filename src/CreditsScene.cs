/*
 * Scrolls the credits panel upward at rollSpeed units per second and handles the restart and quit
 * buttons.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class CreditsScene : MonoBehaviour
{
    public RectTransform credits;
    public float rollSpeed = 10.0f;

    public void OnRestartButton()
    {
        // Before returning to Intro, destroys the object holding an AudioSource found in the
        // loaded scenes, such as music kept alive across scene loads.
        var audioSource = FindObjectOfType<AudioSource>();
        if (audioSource != null)
        {
            Destroy(audioSource.gameObject);
        }
        SceneManager.LoadScene("Intro");
    }

    public void OnQuitButton()
    {
        Application.Quit();
    }

    private void Update()
    {
        var pos = credits.anchoredPosition;
        pos.y += rollSpeed * Time.deltaTime;
        credits.anchoredPosition = pos;
    }
}

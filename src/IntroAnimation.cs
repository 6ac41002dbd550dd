/*
 * Plays the intro cutscene as one coroutine. It fades in a logo and a subtitle, types out a
 * caption, shows two spoken lines, switches from screen1 to screen2 to screen3, then loads the
 * "Mission1" scene. Escape or a left click cuts short each timed wait. The helper coroutines are
 * awaited in turn, so each step starts only after the previous one ends.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class IntroAnimation : MonoBehaviour
{
    /// <summary>
    /// Seconds between characters. The strict greater-than check means each character waits
    /// slightly longer than this.
    /// </summary>
    public float typeWriterSpeed = 0.1f;
    public Image dietcong;
    public TextMeshProUGUI firstSubtitle;
    public TextMeshProUGUI typeWriter;
    public TextMeshProUGUI t1;
    public GameObject screen1;
    public GameObject screen2;
    public GameObject screen3;

    /// <summary>
    /// Unity runs an IEnumerator Start as a coroutine, so each yield spans frames.
    /// </summary>
    IEnumerator Start()
    {
        yield return new WaitForSeconds(0.5f);

        float time = 0;
        while (time < 1)
        {
            time += Time.deltaTime;
            // Alpha tracks elapsed time, so the logo is fully opaque after about one second.
            dietcong.color = new Color(1, 1, 1, time);
            yield return null;
        }
        firstSubtitle.gameObject.SetActive(true);
        time = 0;
        while (time < 0.5f)
        {
            time += Time.deltaTime;
            // Doubling finishes the fade in half a second; time 0.25 gives alpha 0.5.
            firstSubtitle.color = new Color(1, 1, 1, time*2);
            yield return null;
        }
        time = 0;
        while (time < 4)
        {
            if (Input.GetKeyDown(KeyCode.Escape) || Input.GetMouseButtonDown(0))
            {
                break;
            }
            time += Time.deltaTime;
            yield return null;
        }
        firstSubtitle.gameObject.SetActive(false);
        dietcong.gameObject.SetActive(false);
        // GetKeyDown is true only on the press frame, so this yield stops a skipping press from
        // also skipping the typewriter.
        yield return null;
        yield return TypeWriter("Vietnam, 1967\nVietcong tunnels");
        yield return Say(t1, "Don't worry, comrade.");
        yield return Say(t1, "American airplanes can't bomb us here in this tunnel...");
        yield return new WaitForSeconds(0.5f);
        screen1.SetActive(false);
        screen2.SetActive(true);
        time = 2f;
        while (time > 0)
        {
            if (Input.GetKeyDown(KeyCode.Escape) || Input.GetMouseButtonDown(0))
            {
                break;
            }
            yield return null;
            time -= Time.deltaTime;
        }

        screen2.SetActive(false);
        screen3.SetActive(true);
        yield return null;
        time = 4f;
        while (time > 0)
        {
            if (Input.GetKeyDown(KeyCode.Escape) || Input.GetMouseButtonDown(0))
            {
                break;
            }
            yield return null;
            time -= Time.deltaTime;
        }

        SceneManager.LoadScene("Mission1");
    }

    IEnumerator TypeWriter(string text)
    {
        float time = 0;
        int idx = 0;
        while (idx < text.Length)
        {
            if (Input.GetKeyDown(KeyCode.Escape) || Input.GetMouseButtonDown(0))
            {
                // Skipping shows the whole caption at once. The extra frame stops the same press
                // from ending the next Say.
                typeWriter.text = text;
                yield return null;
                yield break;
            }
            time += Time.deltaTime;
            if (time > typeWriterSpeed)
            {
                time = 0;
                typeWriter.text = text.Substring(0, idx + 1);
                idx++;
            }
            yield return null;
        }
    }


    IEnumerator Say(TextMeshProUGUI t, string text)
    {
        t.gameObject.SetActive(true);
        t.text = text;

        // Display time scales with text length, so 21 characters stay up 4.2 seconds.
        for (float time = text.Length * 0.2f; time > 0; time -= Time.deltaTime)
        {
            if (Input.GetKeyDown(KeyCode.Escape) || Input.GetMouseButtonDown(0))
            {
                break;
            }
            yield return null;
        }
        t.gameObject.SetActive(false);

        yield return new WaitForSeconds(0.2f);
    }
}

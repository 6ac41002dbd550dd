/*
 * Plays the ending cutscene as one coroutine built from three speech texts, three screens and a
 * music object that survives the scene change. Each line goes through Say, which the player can
 * cut short. Two timed screens follow the dialogue, and then Credits is loaded.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class OutroAnimation : MonoBehaviour
{
    public GameObject cong1;
    public GameObject cong2;
    public GameObject cong3;

    public TextMeshProUGUI t1;
    public TextMeshProUGUI t2;
    public TextMeshProUGUI t3;

    public GameObject screen1;
    public GameObject screen2;
    public GameObject screen3;
    public GameObject music;

    private IEnumerator Start()
    {
        // Keeps the music object alive through the load of Credits.
        DontDestroyOnLoad(music);
       
        t3.gameObject.SetActive(false);
        t2.gameObject.SetActive(false);
        t1.gameObject.SetActive(false);

        cong3.SetActive(false);
        yield return Say(t1, "Pho bo!");
        yield return Say(t2, "Gui cuon!");
        yield return Say(t1, "Bun bo hue!");
        yield return Say(t2, "Banh goi!");
        yield return Say(t1, "Enough, comrade. We're Dietcong, communist diet... so what do we have today?");
        yield return Say(t2, "If we're lucky, rice and rat...");
        yield return Say(t1, "And if we're not, dirt and rat droppings...");
        cong3.SetActive(true);
        yield return Say(t3, "Comrades! Comrades!");
        yield return Say(t1, "What is it, comrade?");
        yield return Say(t3, "Comrades! Someone set up us a bomb!");
        // Swaps to the second screen for 2 s, which Escape or a left click can skip.
        screen1.SetActive(false);
        screen2.SetActive(true);
        float time = 2.0f;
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

        time = 4.0f;
        while (time > 0.0f)
        {
            // Input is ignored for the first 0.5 s of the last screen, so a press made just as it
            // appears does not skip it at once.
            if (time < 3.5f &&
                (Input.GetKeyDown(KeyCode.Escape) || Input.GetMouseButtonDown(0)))
            {
                break;
            }

            yield return null;
            time -= Time.deltaTime;
        }

        SceneManager.LoadScene("Credits");
    }

    private IEnumerator Say(TextMeshProUGUI t, string text)
    {
        t.gameObject.SetActive(true);
        t.text = text;
        // Display time is 0.2 s per character. For example, "Pho bo!" has 7 characters and stays
        // for 1.4 s.
        float time = text.Length * 0.2f;
        while (time > 0)
        {
            if (Input.GetKeyDown(KeyCode.Escape) || Input.GetMouseButtonDown(0))
            {
                break;
            }

            yield return null;
            time -= Time.deltaTime;
        }
        t.gameObject.SetActive(false);
        // The 0.2 s gap after each line also keeps one press from skipping the next line, since
        // key-down state lasts only one frame.
        yield return new WaitForSeconds(0.2f);
    }
}

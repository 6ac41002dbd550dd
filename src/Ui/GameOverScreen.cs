/*
 * Shows the game-over screen when the GameManager reports the GameOver state and offers restart
 * and, outside WebGL, quit. The script waits for the GameManager to exist before subscribing and
 * unsubscribes on destroy.
 */
using System.Collections;
using Dungeon;
using UnityEngine;

namespace Ui
{
    public class GameOverScreen : MonoBehaviour
    {
        public GameObject screen;
        public GameObject quitButton;

        IEnumerator Start()
        {
            while (Dungeon.GameManager.Instance == null)
            {
                yield return null;
            }

            Dungeon.GameManager.Instance.OnStateChanged += OnStateChanged;
        }

        void OnStateChanged(Dungeon.GameManager.GameState obj)
        {
            // All other state changes are ignored, and this handler does not hide the screen
            // again.
            if (obj != Dungeon.GameManager.GameState.GameOver)
            {
                return;
            }

            // The quit button is hidden in WebGL builds, where the game runs inside a browser page
            // that Application.Quit cannot close.
            quitButton.SetActive(Application.platform != RuntimePlatform.WebGLPlayer);

            screen.SetActive(true);
        }

        void OnDestroy()
        {
            if (Dungeon.GameManager.Instance != null)
            {
                Dungeon.GameManager.Instance.OnStateChanged -= OnStateChanged;
            }
        }

        public void OnRestartButton()
        {
            GameManager.RestartGame();
        }

        public void OnQuitButton()
        {
            Application.Quit();
        }
    }
}

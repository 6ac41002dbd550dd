/*
 * Shows a status message for the current GameManager state and updates it on each state change. It
 * needs GameManager.Instance set before this component is enabled; OnDisable checks for null
 * because the manager may already be gone.
 */
using Dungeon;
using TMPro;
using UnityEngine;

namespace Ui
{
    public class StatusLine : MonoBehaviour
    {
        public TextMeshProUGUI statusLine;

        private void OnEnable()
        {
            GameManager.Instance.OnStateChanged += OnStateChanged;
            UpdateState();
        }

        private void OnStateChanged(GameManager.GameState obj)
        {
            UpdateState();
        }

        private void UpdateState()
        {
            var gs = GameManager.Instance.State;
            switch (gs)
            {
                case GameManager.GameState.Free:
                    statusLine.text = "Danger close...";
                    break;

                case GameManager.GameState.InCombat:
                    statusLine.text = "COMBAT!";
                    break;

                case GameManager.GameState.GameOver:
                    statusLine.text = "TEAM ANNIHILATED!";
                    break;

                // Special keeps whatever text was shown before.
                case GameManager.GameState.Special:
                    break;

                // Reached only for state values not listed here; shows the raw name.
                default:
                    statusLine.text = GameManager.Instance.State.ToString();
                    Debug.LogError("Unknown game manager state!");
                    break;
            }
        }

        private void OnDisable()
        {
            var gm = GameManager.Instance;
            if (gm != null)
                gm.OnStateChanged -= OnStateChanged;
        }
    }
}

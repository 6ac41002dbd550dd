/*
 * Shows the hint of the hovered action button and falls back to a default prompt when none is
 * hovered.
 */
using TMPro;
using UnityEngine;

namespace Ui
{
    public class HintWindow : MonoBehaviour
    {
        public string defaultText = "Select action or press key!";
        public TextMeshProUGUI textMesh;

        string _currentText;

        void OnEnable()
        {
            textMesh.text = defaultText;
        }

        public void Enter(string text)
        {
            _currentText = text;
            textMesh.text = text;
        }

        public void Exit(string text)
        {
            // Only the hint currently shown can clear itself: after entering A and then B, a late
            // exit of A leaves B visible.
            if (_currentText != text)
            {
                return;
            }

            _currentText = null;
            textMesh.text = defaultText;
        }
    }
}

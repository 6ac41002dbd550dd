/*
 * Shows the last few game messages in a TextMeshPro text, reachable through the static Instance
 * while enabled; each enable starts from an empty log.
 */
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;

namespace Ui
{
    public class ConsoleWindow : MonoBehaviour
    {
        public TextMeshProUGUI console;

        public static ConsoleWindow Instance { get; private set; }

        List<string> lines;

        public int maxLines = 4;

        void OnEnable ()
        {
            if (lines == null)
            {
                lines = new List<string>();
            }
            else
            {
                lines.Clear();
            }

            UpdateText();

            Instance = this;
        }

        void OnDisable()
        {
            Instance = null;
        }

        StringBuilder sb = new StringBuilder();

        void UpdateText()
        {
            // The builder is reused between updates, and every line ends with a newline.
            sb.Clear();

            foreach (string line in lines)
            {
                sb.AppendLine(line);
            }

            console.text = sb.ToString();
        }

        public void Clear()
        {
            lines.Clear();
            UpdateText();
        }

        public void AddMessage(string message)
        {
            // Drops the oldest lines before appending, e.g. with maxLines 4 and four lines held,
            // the first line is removed, so the window stays at four.
            while (lines.Count >= maxLines)
            {
                lines.RemoveAt(0);
            }

            lines.Add(message);
            UpdateText();
        }
    }
}

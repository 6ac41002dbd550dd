/*
 * Represents one combat action button: it shows a numbered label, raises Pressed with its index on
 * a click or a number key, and passes its hint text to a shared HintWindow while the pointer is
 * over it.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Ui
{
    public class CombatActionButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public int index;
        public TextMeshProUGUI text;
        public HintWindow hintWindow;

        public event Action<int> Pressed;

        private string _hint;

        public void Setup(string t, string hint, Sprite icon)
        {
            // Labels are numbered from 1 to match the keyboard shortcut, so index 0 shows (1).
            text.text = $"({index + 1}) {t}";
            _hint = hint;
            
            gameObject.SetActive(true);
        }

        public void OnPressed()
        {
            Pressed?.Invoke(index);
        }

        void Update()
        {
            // Index 0 maps to Alpha1 and index 2 to Alpha3; keys are only polled while the button
            // is active.
            if (Input.GetKeyDown(KeyCode.Alpha1 + index))
            {
                OnPressed();
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            hintWindow.Enter(_hint);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            hintWindow.Exit(_hint);
        }
    }
}

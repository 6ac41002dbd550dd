/*
 * Fills the combat action buttons for the character selected in CombatInterface and forwards a
 * pressed button's index to that character. Buttons are subscribed once in Awake and unsubscribed
 * in OnDestroy. Their labels and visibility are rebuilt in OnEnable, which runs each time
 * CombatInterface reactivates this page.
 */
using System.Collections.Generic;
using Dungeon;
using UnityEngine;

namespace Ui
{
    public class CombatActionInterface : MonoBehaviour
    {
        public CombatInterface combatControl;
        public List<CombatActionButton> buttons;

        void Awake()
        {
            foreach (CombatActionButton combatActionButton in buttons)
            {
                combatActionButton.Pressed += ButtonOnPressed;
            }
        }

        private void ButtonOnPressed(int obj)
        {
            if (combatControl.SelectedCharacter == null)
            {
                Debug.LogError("No character selected!");
                return;
            }

            // The button index equals the position in the list returned by GetPossibleActions, so
            // PerformAction receives the index of the chosen action.
            combatControl.SelectedCharacter.PerformAction(obj);
        }

        private void OnDestroy()
        {
            foreach (CombatActionButton combatActionButton in buttons)
            {
                // Buttons may already be destroyed while the scene is torn down, hence the null
                // check.
                if (combatActionButton != null)
                {
                    combatActionButton.Pressed -= ButtonOnPressed;
                }
            }
        }

        void OnEnable()
        {
            if (combatControl.SelectedCharacter == null)
            {
                Debug.LogError("No selected character?!");
                return;
            }

            // Each tuple holds a label and a hint text.
            List<System.Tuple<string, string>> actions = combatControl.SelectedCharacter.GetPossibleActions();

            int usedButtons = 0;
            foreach (System.Tuple<string, string> action in actions)
            {
                if (usedButtons >= buttons.Count)
                {
                    Debug.LogError("Too many action buttons!");
                    return;
                }
                
                CombatActionButton b = buttons[usedButtons];
                // An empty label hides its button but still uses up its slot, which keeps button
                // indexes aligned with action indexes: with actions A, empty and C and four
                // buttons, the third button shows C, answers key 3 and reports index 2.
                if (string.IsNullOrEmpty(action.Item1))
                {
                    b.gameObject.SetActive(false);
                }
                else
                {
                    b.Setup(action.Item1, action.Item2, null);
                }

                usedButtons++;
            }

            for (int i = usedButtons; i < buttons.Count; i++)
            {
                buttons[i].gameObject.SetActive(false);
            }
        }
    }
}

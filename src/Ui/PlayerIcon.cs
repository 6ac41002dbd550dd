/*
 * Shows one team member in the UI: an HP bar, a KIA marker, a darkened portrait at 0 HP and the
 * count of their special action. It subscribes to the player's HP and special-action events on
 * enable, refreshes everything immediately, and unsubscribes on disable. Clicks are forwarded
 * through OnClicked so a parent panel can select this player and set Selected.
 */
using System;
using Dungeon;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Ui
{
    public class PlayerIcon : MonoBehaviour
    {
        public PlayerCharacter player;
        public Slider hpSlider;
        public Image playerIcon;
        public GameObject kiaImage;
        public Image specialActionImage;
        public TextMeshProUGUI specialActionCount;
        
        public Sprite medikit, grenade, radio;

        public GameObject selectedIcon;

        /// <summary>
        /// Write-only; only toggles the highlight object.
        /// </summary>
        public bool Selected
        {
            set => selectedIcon.SetActive(value);
        }

        public event Action<PlayerIcon> OnClicked;

        public void OnIconClicked()
        {
            OnClicked?.Invoke(this);
        }

        private void OnEnable()
        {
            player.OnHpChanged += PlayerOnOnHpChanged;
            player.OnSpecialActionsChanged += PlayerOnOnSpecialActionsChanged;

            // Both are reshown first so an icon reused for a player with an action recovers from
            // an earlier None.
            specialActionImage.gameObject.SetActive(true);
            specialActionCount.gameObject.SetActive(true);

            switch (player.specialActionType)
            {
                case PlayerCharacter.SpecialActionType.None:
                    specialActionImage.gameObject.SetActive(false);
                    specialActionCount.gameObject.SetActive(false);
                    break;
                case PlayerCharacter.SpecialActionType.Medic:
                    specialActionImage.sprite = medikit;
                    break;
                case PlayerCharacter.SpecialActionType.Grenade:
                    specialActionImage.sprite = grenade;
                    break;
                case PlayerCharacter.SpecialActionType.Radio:
                    specialActionImage.sprite = radio;
                    break;
                default:
                    // Thrown for any enum value not listed above.
                    throw new ArgumentOutOfRangeException();
            }

            PlayerOnOnSpecialActionsChanged();

            PlayerOnOnHpChanged();
            UpdateIcon();
        }

        private void UpdateIcon()
        {
            playerIcon.color = player.Hp == 0 ? Color.black : Color.white;
        }
        
        /// <summary>
        /// At 0 uses the icon greys out and the count turns red. Medic and Grenade show "used/max",
        /// for example "2/3"; Radio shows only the count, since airstrikes are granted one at a
        /// time without a maximum being shown.
        /// </summary>
        private void PlayerOnOnSpecialActionsChanged()
        {
            specialActionImage.color = player.SpecialActions == 0 ? Color.gray : Color.white;
            specialActionCount.color = player.SpecialActions == 0 ? Color.red : Color.white;

            switch (player.specialActionType)
            {
                
                case PlayerCharacter.SpecialActionType.Medic:
                case PlayerCharacter.SpecialActionType.Grenade:
                    specialActionCount.text = $"{player.SpecialActions}/{player.maxSpecialActions}";
                    break;
                case PlayerCharacter.SpecialActionType.Radio:
                    specialActionCount.text = $"{player.SpecialActions}";
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
                // None leaves the text untouched; its count is hidden on enable.
                case PlayerCharacter.SpecialActionType.None:
                    break;
            }
        }

        private void PlayerOnOnHpChanged()
        {
            // Fraction of max HP, for example 3 of 10 gives 0.3.
            hpSlider.value = (float)player.Hp / player.maxHp;
            kiaImage.SetActive(player.Hp == 0);
            UpdateIcon();
        }

        private void OnDisable()
        {
            player.OnHpChanged -= PlayerOnOnHpChanged;
            player.OnSpecialActionsChanged -= PlayerOnOnSpecialActionsChanged;
        }
    }
}

/*
 * A single upgrade card. Bind overwrites every shown field and stores the buy callback. The button
 * forwards clicks to whichever callback the latest Bind supplied, so a card can be re-bound to
 * another upgrade without being rebuilt.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Nositel.UI
{
    public sealed class UpgradeCardView : MonoBehaviour
    {
        [Header("UI")]
        [SerializeField] private Image _icon;
        [SerializeField] private TMP_Text _title;
        [SerializeField] private TMP_Text _desc;
        [SerializeField] private TMP_Text _price;
        [SerializeField] private TMP_Text _tier;
        [SerializeField] private Button _buyButton;

        private Action _onBuy;

        public void Bind(
            Sprite icon,
            string title,
            string description,
            int price,
            int tier,
            int maxTier,
            bool canBuy,
            bool isMaxed,
            Action onBuy)
        {
            if (_icon != null) _icon.sprite = icon;
            if (_title != null) _title.text = title;
            if (_desc != null) _desc.text = description;
            if (_price != null) _price.text = price.ToString();

            // A maxed upgrade shows a fixed label instead of the tier/maxTier count, such as
            // "2/5".
            if (_tier != null)
                _tier.text = isMaxed ? "МАКС" : $"{tier}/{maxTier}";

            _onBuy = onBuy;

            if (_buyButton != null)
            {
                // The button is disabled when the upgrade is either unaffordable per canBuy or
                // already maxed.
                _buyButton.interactable = canBuy && !isMaxed;

                // Clearing first keeps a single runtime listener however often Bind runs, so one
                // click triggers one purchase.
                _buyButton.onClick.RemoveAllListeners();
                _buyButton.onClick.AddListener(OnBuyClicked);
            }
        }

        private void OnBuyClicked()
        {
            _onBuy?.Invoke();
        }
    }
}

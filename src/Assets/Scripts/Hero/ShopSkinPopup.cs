/*
 * Shows the skins of one faction in a centered grid of at most three per row, gold skins first and
 * cheaper before dearer, and refreshes both the slots and the tavern popup after a change.
 */
using System;
using BravelandOnline;
using BravelandOnline.Core;
using UnityEngine;
using RalteNex;

public class ShopSkinPopup : Popup
{
    private const int MaxCountToRow = 3;

    public PPButtonBase closeButton;
    public int spacingHeight;
    public int spacingWidth;
    public ShopSkinSlot skinSlotPrototype;
    public Transform slotsContainer;

    [NonSerialized]
    public CreatureFaction faction;

    [NonSerialized]
    public HeroTavernPopup tavernPopup;

    private ShopSkinSlot[] _skins;

    public void Refresh()
    {
        if (tavernPopup != null)
        {
            tavernPopup.Refresh();
        }

        RefreshSlots();
    }

    private void RefreshSlots()
    {
        if (_skins == null)
            return;

        for (int i = 0; i < _skins.Length; i++)
        {
            if (_skins[i])
            {
                _skins[i].RefreshState();
            }
        }
    }

    protected override void OnConfigure()
    {
        var skins = SkinMetadata.FindCreatureFaction(faction);
        skins.Sort(Compare);

        var skinPosition = Vector3.zero;

        // Rows round up and the grid is centered vertically; 7 skins make 3 rows, so the top row
        // sits one spacingHeight above zero and each next row moves one spacing down.
        var countRows = (skins.Count + MaxCountToRow - 1) / MaxCountToRow;
        skinPosition.y = 0.5f * spacingHeight * (countRows - 1);
        skinPosition.z = -1f;
        _skins = new ShopSkinSlot[skins.Count];

        for (int row = 0; row < countRows; row++)
        {
            // Only the last row can be short; with 7 skins it holds 7 % 3 = 1 slot, centered at x
            // = 0, while full rows start at -spacingWidth.
            var countColumn = MaxCountToRow;
            if (row == countRows - 1)
            {
                if ((skins.Count % MaxCountToRow) != 0)
                {
                    countColumn = skins.Count % MaxCountToRow;
                }
            }

            skinPosition.x = -0.5f * spacingWidth * (countColumn - 1);
            for (int column = 0; column < countColumn; column++)
            {
                var skin = Instantiate(skinSlotPrototype);
                skin.transform.AttachTo(slotsContainer, skinPosition);
                skin.opacityController.opacityController = opacityController;
                skin.Configure(skins[row * MaxCountToRow + column], this);
                skinPosition.x += spacingWidth;
                // Each slot's array index equals its skin's index in the sorted list.
                _skins[row * MaxCountToRow + column] = skin;
            }
            skinPosition.y -= spacingHeight;
        }

        closeButton.Tap = CloseHandler;
    }

    /// <summary>
    /// Gold sorts before any other currency; within one currency, lower cost comes first.
    /// </summary>
    private int Compare(SkinMetadata a, SkinMetadata b)
    {
        if (a.cost.currency != b.cost.currency)
        {
            if (a.cost.currency == GameCurrency.Gold)
            {
                return -1;
            }

            return 1;
        }

        return a.cost.value.CompareTo(b.cost.value);
    }
}

/*
 * Shows a reward message with an image, an animated clip or a hint button, and plays a configured
 * sound. RewardPopup's static Create overloads spawn the RewardPopup prefab from Resources and
 * fill in text, image and hint for a sprite, a creature, an item or a clip. The sound is requested
 * in OnConfigure, played in OnOpen and released in OnDestroy. RewardItemConversionPopup adds a
 * button that applies a crafting recipe conversion after two Yes answers in confirmation prompts.
 * Its onResult callback is cleared before it is invoked, so it fires at most once.
 */
using BravelandOnline.Core;
using PPTech;
using UnityEngine;
using RalteNex;

namespace BravelandOnline
{
    public class RewardItemConversionPopup : RewardPopup
    {
        public PPButtonBase button;

        [System.NonSerialized]
        public CraftingRecipeItemTriggered recipe;

        public bool result { get; private set; }

        public System.Action<RewardItemConversionPopup> onResult { get; set; }

        //=========================================================================

        public static RewardItemConversionPopup Create(string message, CraftingRecipeItemTriggered recipe, int itemLevel)
        {
            // Spawns its own prefab, which must carry this subclass or the cast fails.
            var popup = (RewardItemConversionPopup)Popup.Spawn(Resources.Load<Popup>("Prefabs/RewardItemConversionPopup"));

            popup.SetText(message ?? string.Empty);
            // Without a recipe item, the popup shows no image and no hint.
            if (recipe.item != null)
            {
                // The player's copy of the item decides which icon sprite is used.
                var item = Player.current.GetItem(recipe.item);
                popup.SetImage(recipe.item.iconBundle, recipe.item.GetIconSprite(item));
                popup.OffsetImageToCenter();
                popup.SetHint(p => CommonUI.current.MakeItemInfoPopup(null, recipe.item, itemLevel));
            }

            popup.gameObject.SetActive(true);
            popup.recipe = recipe;

            return popup;
        }

        //-------------------------------------------------------------------------

        protected override void OnConfigure()
        {
            result = false;

            // Dismissing through OK reports false. If RewardPopup.OnOpen runs after this, its +=
            // adds CloseHandler to this handler, so OK both reports and closes.
            okButton.Tap = delegate (PPButtonBase b)
            {
                result = false;
                if (onResult != null)
                {
                    var f = onResult;
                    onResult = null;
                    f(this);
                }
            };

            button.Tap = delegate (PPButtonBase b)
            {
                // Without a recipe, the button does nothing.
                if (recipe != null)
                {
                    PromptPopup.Create(recipe.MessageConversion1(), 1, 1).onResult = delegate (PromptPopup p)
                    {
                        // Declining either prompt leaves the popup open with nothing changed.
                        if (p.result == PromptPopupResult.Yes)
                        {
                            PromptPopup.Create(recipe.MessageConversion2(), 1, 1).onResult = delegate (PromptPopup pop)
                            {
                                if (pop.result == PromptPopupResult.Yes)
                                {
                                    // result is set before the conversion and the callback, so
                                    // onResult sees true.
                                    result = true;
                                    recipe.ApplyConversion();
                                    if (onResult != null)
                                    {
                                        var f = onResult;
                                        onResult = null;
                                        f(this);
                                    }
                                    Close();
                                }
                            };
                        }
                    };
                }
            };

            // Base configuration requests the reward sound.
            base.OnConfigure();
        }
    }

    public class RewardPopup : Popup
    {
        public PPButtonBase okButton;
        public TextMesh text;
        public float imageCenterOffset;
        public PPSprite image;
        public PPOpacityController imageTextOpacityController;
        public FTRuntime.SwfClip clip;
        public TextMesh imageText;
        public PPSprite hintSprite;
        public PPSpriteButton hintButton;
        [PPSoundAlias]
        public string sound;
        private System.Action<RewardPopup> _onHint;
        private PPSound _sound;

        //=========================================================================
        public static RewardPopup Create(string message, PPSpriteBundle spriteBundle, string sprite)
        {
            var popup = (RewardPopup)Popup.Spawn(Resources.Load<Popup>("Prefabs/RewardPopup"));

            popup.SetText(message ?? string.Empty);
            popup.SetImage(spriteBundle, sprite);

            return popup;
        }

        //=========================================================================
        public static RewardPopup Create(CreatureMetadata creature, string message, string comment)
        {
            var popup = Create(message, creature.iconSpriteBundle, creature.iconSprite);

            // Turns on the scaler component on the image for creature icons.
            popup.image.GetComponent<UnitSpriteScaler>().enabled = true;

            // The image text is set only for a non-empty comment; otherwise it keeps its prefab
            // opacity.
            if (!string.IsNullOrEmpty(comment))
                popup.SetImageText(comment);

            popup.SetHint(p => CommonUI.current.MakeUnitInfoPopup(creature));

            return popup;
        }

        //=========================================================================
        public static RewardPopup Create(string text, Item item, int itemLevel)
        {
            var i = Player.current.GetItem(item);
            // Builds on the sprite overload, then centres the image, adds an item info hint and
            // activates the popup.
            var popup = Create(text, item.iconBundle, item.GetIconSprite(i));
            popup.OffsetImageToCenter();
            popup.SetHint(p => CommonUI.current.MakeItemInfoPopup(null, item, itemLevel));
            popup.gameObject.SetActive(true);

            return popup;
        }

        //=========================================================================
        public static RewardPopup Create(string text, FTRuntime.SwfClipAsset clipAsset)
        {
            var popup = (RewardPopup)Popup.Spawn(Resources.Load<Popup>("Prefabs/RewardPopup"));

            popup.SetText(text ?? string.Empty);
            // The clip variant leaves the image untouched and activates the clip object instead.
            popup.clip.gameObject.SetActive(true);
            popup.clip.clip = clipAsset;

            return popup;
        }

        //=========================================================================
        public void SetText(string text)
        {
            // The Create overloads replace a null message with an empty string before calling
            // this.
            this.text.text = text.Wrap(38);
        }

        //=========================================================================
        public void SetImage(PPSpriteBundle spriteBundle, string sprite)
        {
            image.ChangeBundle(spriteBundle);
            image.Play(sprite);
        }

        //=========================================================================
        public void SetHint(System.Action<RewardPopup> callback)
        {
            // A null callback hides the hint sprite and disables the button, so OnHintTap is wired
            // only while _onHint is set.
            if (callback != null)
            {
                _onHint = callback;
                hintSprite.opacity = 1;
                hintButton.IsEnabled = true;
                hintButton.Tap = OnHintTap;
            }
            else
            {
                _onHint = null;
                hintSprite.opacity = 0;
                hintButton.IsEnabled = false;
                hintButton.Tap = null;
            }
        }

        //=========================================================================
        public void SetImageText(string text)
        {
            // Empty text hides the label instead of showing an empty one.
            if (string.IsNullOrEmpty(text))
                imageTextOpacityController.opacity = 0;
            else
            {
                imageText.text = text;
                imageTextOpacityController.opacity = 1;
            }
        }

        //=========================================================================
        public void OffsetImageToCenter()
        {
            // Shifts the image vertically by the inspector value imageCenterOffset.
            image.offset = new Vector2(0, imageCenterOffset);
        }

        //=========================================================================
        protected override void OnConfigure()
        {
            // Releases a sound from an earlier configuration, so each popup holds one requested
            // sound at a time.
            if (_sound != null)
                GlobalSingleton<PPSoundManager>.current.ReleaseSound(_sound);
            _sound = GlobalSingleton<PPSoundManager>.current.RequestSound(sound);
        }

        protected override void OnOpen()
        {
            base.OnOpen();

            // Uses +=, so a handler already on the OK button keeps running before the close.
            okButton.Tap += CloseHandler;
            GlobalSingleton<PPSoundManager>.current.PlaySound(_sound);
        }

        //=========================================================================
        protected override void OnDestroy()
        {
            base.OnDestroy();

            // This release matches the request made in OnConfigure.
            GlobalSingleton<PPSoundManager>.current.ReleaseSound(_sound);
            _sound = null;
            _onHint = null;
        }

        //=============================================================================
        private void OnHintTap(PPButtonBase button)
        {
            _onHint(this);
        }
    }
}

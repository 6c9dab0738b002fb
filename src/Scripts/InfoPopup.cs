#pragma warning disable 649
using System;
using FTRuntime;
using RalteNex;
using UnityEngine;

public class InfoPopup : Popup {
    [SerializeField] protected PPButtonBase _okButton;
    [SerializeField] protected PPTextMesh _title;
    [SerializeField] protected PPTextMesh _comment;
    [SerializeField] protected PPTextMesh _description;
    [SerializeField] protected PPSprite _image;
    [SerializeField] protected SwfClip _clip;

	[SerializeField] protected PPSprite _iconMana;
    [SerializeField] protected PPTextMesh costManaLabel;

    [NonSerialized] public string title;
    [NonSerialized] public string comment;
    [NonSerialized][PPTextArea] public string description;


    [NonSerialized] public PPSpriteBundle iconSpriteBundle;
    [NonSerialized][PPSpriteProperty("@iconSpriteBundle")] public string iconSprite;
    [NonSerialized] public string creatureSwf;
    [NonSerialized] public string assetName;
    [NonSerialized] public bool iconPivotAsUnit;

    [NonSerialized]
    public string costMana;

    [NonSerialized]
    public string iconMana;


    public Action<InfoPopup> onClose;

    public PPSprite image {
        get { return _image; }
    }

    protected override void OnConfigure() {
        _title.text = title;
        // The comment is written only if its label exists and the text is non-empty.
        if (_comment && !string.IsNullOrEmpty(comment)) {
            _comment.text = comment;
        }

        if(!string.IsNullOrEmpty(costMana))
		{
			// The mana icon is made visible whenever a cost is given, but its sprite changes only
			// when iconMana is non-empty.
			_iconMana.opacity = 1;
            costManaLabel.text = costMana;
            if(!string.IsNullOrEmpty(iconMana))
			{
                _iconMana.TryPlay(iconMana);
            }
        }

        _description.text = description.WrapRich(25);
        // A sprite bundle takes precedence; otherwise the creature SWF clip named by creatureSwf
        // and assetName is used, or no clip if it is not found.
        if (iconSpriteBundle) {
            _image.ChangeBundle(iconSpriteBundle);
            _image.Play(iconSprite);
        }
        else if (!string.IsNullOrEmpty(creatureSwf)) {
            ClipAssetInfo info = CreatureSwf.FindClipAsset(creatureSwf, assetName);
            _clip.clip = info != null ? (SwfClipAsset) info.asset : null;
        }
        // Moves the image 48 units down, applied after either kind of picture.
        if (iconPivotAsUnit) {
            _image.offset = new Vector2(0f, -48f);
        }
        _okButton.Tap = CloseHandler;
    }

    protected override void OnClose() {
        // The field is cleared before the call, so the callback runs at most once even if closing
        // repeats.
        var onClose = this.onClose;
        this.onClose = null;
        if (onClose != null) {
            onClose(this);
        }
    }
}

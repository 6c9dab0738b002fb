/*
 * Language selection: LanguageButton shows the current locale's flag and name and opens
 * LanguagesPopup on tap. The popup lays out one LanguageSlot per locale from the localization
 * configuration resource in a centred grid.
 */
using UnityEngine;

using RalteNex;

public class LanguageButton : MonoBehaviour {
	public LanguagesPopup popupPrototype;
	public PPSprite currentFlag;
	public PPTextMesh text;

	void Awake() {
		if (currentFlag != null) {
			currentFlag.startSprite = Localization.GetLocaleCode(Localization.currentLocale);
		}
	}

	void Start () {
		if (text != null) {
			text.text = Localization.GetLocaleName(Localization.currentLocale);
		}
		var spriteButton = GetComponent<PPSpriteButton>();
		if (spriteButton) {
			spriteButton.Tap = delegate(PPButtonBase button) {
				Popup.Spawn(popupPrototype);
			};
		}
	}
}

public class LanguagesPopup : Popup {
	public LanguageSlot slotPrototype;
	public Transform slots;
	public PPSpriteButton closeButton;
	public float spacingWidth = 150f;
	public float spacingHeight = 100f;
	public int minHorizontal = 3, maxHorizontal = 4;

	protected override void OnConfigure () {
		closeButton.Tap = CloseHandler;
		Vector3 localPosition = Vector3.zero;
		var locales = Resources.Load("Configuration/PPLocalizationConfiguration", typeof(LocalizationConfiguration)) as LocalizationConfiguration;
		if (locales != null && locales.locales != null && locales.locales.Length > 0) {
			// The column count starts at maxHorizontal. With more locales than that, it picks the
			// count in minHorizontal..maxHorizontal that leaves the fewest empty cells in the last
			// row, and ties go to the wider count. With 6 locales and 3..4, four columns leave 2
			// empty and three leave 0, so the grid is 3 wide and 2 tall.
			int cells = locales.locales.Length, horizontal = maxHorizontal;
			if (cells > maxHorizontal) {
				int min = (horizontal - (cells % horizontal)) % horizontal;
				for (int i = minHorizontal; i <= maxHorizontal; ++i) {
					int mod = (i - (cells % i)) % i;
					if (mod <= min) {
						horizontal = i;
						min = mod;
					}
				}
			}
			int vertical = (cells - 1) / horizontal + 1;
			// Rows, and the items in each row, start half their total span back so the grid is
			// centred on the slots origin.
			localPosition.y = 0.5f * ((vertical - 1) * spacingHeight);
			for (int i = 0; i < vertical; ++i) {
				int maximum = Mathf.Min(cells - i * horizontal, horizontal);
				localPosition.x = -0.5f * ((maximum - 1) * spacingWidth);
				for (int j = 0; j < maximum; ++j) {
					var locale = locales.locales[i * horizontal + j];
					var slot = Instantiate(slotPrototype);
					slot.transform.AttachTo(slots, localPosition);
					slot.opacityController.opacityController = opacityController;
					slot.Configure(locale.code, locale.code, locale.title);
					localPosition.x += spacingWidth;
				}
				localPosition.y -= spacingHeight;
			}
		}
	}
}

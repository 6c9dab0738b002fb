/*
 * Fills one attribute row of the hero popup. It shows the attribute's icon and a localized "title:
 * value" line, and returns the attribute's localized description as hint text. Configure must run
 * before Refresh, which reads the stored popup and provider.
 */
using BravelandOnline.Core;

public class HeroPopupAttribute : HeroPopupAttributeBase {
    public PlayerAttribute attribute;

    private IPlayerProvider _player;
    private HeroPopup _popup;

    public override void Configure(HeroPopup popup, IPlayerProvider player) {
        _player = player;
        _popup = popup;
    }

    public override void Refresh() {
        icon.Play(Tables.Attributes[(int) attribute].Icon);
        // With no provider the value shows 0; for bots it is replaced by "???". The trailing delta
        // part is always empty.
        var value = _player != null ? _player.GetAttributeValue(attribute) : 0;
        var valueString = _popup.isBot ? "???" : value.ToString();
        var valueDelta = string.Empty;
        this.value.textMesh.text = string.Format("{0}: {1} {2}", Tables.Attributes[(int) attribute].GetLocalizedTitle(),
                                                 valueString, valueDelta);
    }

    public override string GetTooltip() {
        return Tables.Attributes[(int) attribute].GetLocalizedDescription();
    }
}

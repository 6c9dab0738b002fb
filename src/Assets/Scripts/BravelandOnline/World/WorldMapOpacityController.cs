using UnityEngine;

/// <summary>
/// Контроллер прозрачности спотов, дорог и ивентов миркарты: подчиненные плавно, за fadeTime, приходят к заданной
/// прозрачности; Start сразу показывает стартовую.
/// </summary>
public class WorldMapOpacityController : PPOpacityController
{
    public float fadeTime = 0.3f;

    private float _shown = -1;

    public override void Start()
    {
        if (_started)
            return;
        base.Start();
        _shown = effectiveOpacity;
    }

    protected override void OnOpacityChanged()
    {
        if (_shown < 0)
            base.OnOpacityChanged();
    }

    private void Update()
    {
        float target = effectiveOpacity;
        if (_shown < 0 || _shown == target)
            return;
        float step = Time.deltaTime / fadeTime;
        _shown = _shown < target ? Mathf.Min(target, _shown + step) : Mathf.Max(target, _shown - step);
        for (int i = _controllables.Count - 1; i >= 0; i--)
            _controllables[i].ControllerOpacityChanged(_shown);
    }
}

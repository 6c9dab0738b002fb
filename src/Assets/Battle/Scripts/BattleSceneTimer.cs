using UnityEngine;

// Counts the time a player takes to decide; when it runs out the creature defends.
public class BattleSceneTimer : MonoBehaviour
{
    public float turnTime = 30f;
    public float armageddonTurnTime = 15f;

    public bool armageddonMode;
    public int defenseCount;

    float _timeLeft;
    bool _ticking;

    public bool isOver
    {
        get { return _ticking && _timeLeft <= 0f; }
    }

    public void Tick()
    {
        if (_ticking)
            return;
        _ticking = true;
        _timeLeft = armageddonMode ? armageddonTurnTime : turnTime;
    }

    public void StopTick()
    {
        _ticking = false;
    }

    void Update()
    {
        if (_ticking)
            _timeLeft -= Time.unscaledDeltaTime;
    }
}

/*
 * Global singleton that, when it awakes, gives its object an EventSystem and a
 * StandaloneInputModule with forceModuleActive set.
 */
using UnityEngine;
using RalteNex;

public class UGuiEventSystem : GlobalSingletonBehaviour<UGuiEventSystem>
{
    protected override void DoAwake()
    {
        base.DoAwake();
        var gameObject = this.gameObject;
        gameObject.AddComponent<UnityEngine.EventSystems.EventSystem>();
        gameObject.AddComponent<UnityEngine.EventSystems.StandaloneInputModule>().forceModuleActive = true;
    }
}

/*
 * Lays out the battle effect hierarchy in three layers. The base type offers hooks that do nothing
 * by default. The generic cookie layer keeps one cookie per application, and derives isActive and
 * the shown indication from those cookies. AddCookie adds each new application, and OnNewTurn
 * counts down every cookie, drops those that are over, and marks the target's attributes dirty.
 * The third layer only stores the builder component whose settings the concrete effects read.
 */
using System.Collections;
using System.Collections.Generic;

// An effect on a creature stack: it changes the stack's attributes and hooks into its actions,
// damage and turns. The battle scene adds it (AddEffect) and removes it once it is no longer active.
public abstract class CreatureStackEffect
{
    /// <summary>
    /// This may be null; OnNewTurn in the cookie layer checks it before use.
    /// </summary>
    public CreatureStack target;
    public bool activateBeforeTurn;
    public bool activateOnWaiting;
    public CreatureStackEffectFlags flags;

    public abstract string id { get; }

    public virtual CreatureStackEffectType type
    {
        get { return CreatureStackEffectType.Mechanics; }
    }

    /// <summary>
    /// The cookie-counted subclass overrides this, so the effect goes inactive once its last cookie
    /// is removed.
    /// </summary>
    public virtual bool isActive
    {
        get { return true; }
    }

    public virtual bool hasDescription
    {
        get { return false; }
    }

    public virtual CreatureStackEffectDescription GetDescription()
    {
        return new CreatureStackEffectDescription();
    }

    public virtual CreatureStackEffectIndication GetIndication()
    {
        return CreatureStackEffectIndication.None;
    }

    public virtual CreatureStackEffectVisual GetVisualization()
    {
        return null;
    }

    public virtual void AddCookie(CreatureStackEffectCookie cookie)
    {
    }

    public virtual void Activate()
    {
    }

    public virtual void Deactivate()
    {
    }

    public virtual void Affect(CreatureAttributes attributes)
    {
    }

    public virtual ActionFilterTargetReason CheckIncomingEffect(CreatureStackEffectBuilder effect)
    {
        return ActionFilterTargetReason.None;
    }

    // Called before each turn of the target.
    public virtual IEnumerator OnBeforeNewTurn(AnimationSequence animationSequence)
    {
        // This returns null, not an empty enumerator, and each overriding hook in this file does
        // the same.
        return null;
    }

    // Called once a turn of the target: before it when activateBeforeTurn is set, else after it.
    public virtual IEnumerator OnNewTurn(AnimationSequence animationSequence)
    {
        return null;
    }

    public virtual IEnumerator OnBeginMove(FieldTile from, FieldTile to)
    {
        return null;
    }

    public virtual IEnumerator OnEndMove(FieldTile from, FieldTile to, FieldTile current)
    {
        return null;
    }

    public virtual bool ShouldReceiveRetaliation(CreatureStack source, AnimationSequence animationSequence)
    {
        return true;
    }

    public virtual void OnActionAnimationStart(ActionBase action, AnimationSequence animationSequence)
    {
    }

    public virtual void BeforeSendAction(ActionBase action, CreatureStack target, ref ActionState state)
    {
    }

    public virtual void BeforeReceiveAction(CreatureStack source, ActionBase action, ref ActionState state, AnimationSequence animationSequence)
    {
    }

    public virtual void AffectDealtDamage(ActionBase action, CreatureStack target, ref DamageInput damage)
    {
    }

    public virtual void AffectTakenDamage(CreatureStack source, ActionBase action, ref DamageInput damage)
    {
    }

    public virtual void AffectDealtDamageValue(ActionBase action, CreatureStack target, bool critical, ActionDamageType type, ref int value)
    {
    }

    public virtual void AffectTakenDamageValue(CreatureStack source, ActionBase action, bool critical, ActionDamageType type, ref int value)
    {
    }

    public virtual void OnDamageDealt(ActionBase action, CreatureStack target, int value, bool critical, AnimationSequence animationSequence)
    {
    }

    public virtual void OnDamageTaken(CreatureStack source, ActionBase action, int value, bool critical, AnimationSequence animationSequence)
    {
    }

    /// <summary>
    /// Both out values must be assigned. The defaults neither prevent the after-death step nor
    /// supply a handler.
    /// </summary>
    public virtual void OnDeath(CreatureStack killer, ActionBase action, AnimationSequence animationSequence, out bool preventAfterDeath, out AfterDeathHandler afterDeath)
    {
        preventAfterDeath = false;
        afterDeath = null;
    }

    public virtual void OnGlobalDeath(CreatureStack victim, CreatureStack killer, ActionBase action, AnimationSequence animationSequence)
    {
    }
}

// An effect whose applications are cookies: each counts its own turns and the effect lasts while one remains.
public abstract class CreatureStackEffect<TCookie> : CreatureStackEffect where TCookie : CreatureStackEffectCookie
{
    /// <summary>
    /// The list starts with room for one cookie. It is never replaced, only filled and emptied.
    /// </summary>
    protected readonly List<TCookie> cookies = new List<TCookie>(1);

    public override bool isActive
    {
        get { return cookies.Count > 0; }
    }

    public override CreatureStackEffectIndication GetIndication()
    {
        // The indications are folded into one value. An empty list gives None. The first non-None
        // indication becomes the result, and any later one that differs turns it into Both. For
        // example, Positive, None, Negative gives Both.
        var result = CreatureStackEffectIndication.None;
        for (int i = 0; i < cookies.Count; i++)
        {
            var indication = cookies[i].indication;
            if (result == CreatureStackEffectIndication.None)
                result = indication;
            else if (indication != CreatureStackEffectIndication.None && indication != result)
                result = CreatureStackEffectIndication.Both;
        }
        return result;
    }

    // A repeated application adds to cumulative cookies and replaces the others.
    public override void AddCookie(CreatureStackEffectCookie cookie)
    {
        // A cookie of another type is silently ignored and not stored.
        var typed = cookie as TCookie;
        if (typed == null)
            return;

        // Only the incoming cookie is tested. A non-cumulative one first clears every existing
        // cookie, cumulative ones included. A cumulative one keeps them all and is added beside
        // them.
        if (!(cookie is CumulativeCreatureStackEffectCookie))
        {
            // The loop runs backwards so each removal leaves the indices still to visit unchanged,
            // and every removed cookie gets OnRemoved.
            for (int i = cookies.Count - 1; i >= 0; i--)
                RemoveCookieAt(i);
        }
        // The back reference is set before OnAdded, so the cookie can reach its effect there.
        typed.effect = this;
        cookies.Add(typed);
        typed.OnAdded();
    }

    public override IEnumerator OnNewTurn(AnimationSequence animationSequence)
    {
        // The loop runs backwards because expired cookies are removed inside it. A
        // TurnsEffectCookie made with turns 1 falls to 0 on its first pass and is removed then.
        for (int i = cookies.Count - 1; i >= 0; i--)
        {
            cookies[i].OnNewTurn();
            if (cookies[i].IsOver())
                RemoveCookieAt(i);
        }
        // The attributes are marked dirty on every call, even when no cookie was removed.
        if (target != null)
            target.SetAttributesDirty();
        return null;
    }

    void RemoveCookieAt(int index)
    {
        var cookie = cookies[index];
        cookies.RemoveAt(index);
        // OnRemoved runs after the cookie has left the list.
        cookie.OnRemoved();
    }
}

// A cookie-counted effect made by a builder component, whose settings it reads.
public abstract class CreatureStackEffect<TBuilder, TCookie> : CreatureStackEffect<TCookie> where TCookie : CreatureStackEffectCookie
{
    protected readonly TBuilder builder;

    protected CreatureStackEffect(TBuilder builder)
    {
        this.builder = builder;
    }
}

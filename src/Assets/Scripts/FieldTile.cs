/*
 * Represents one cell of the battle field: it tracks the creature stack on it, the placeables
 * attached to it, stacked dead creatures and the tile's visual state. Setting accent or border
 * looks up sprite names and colours in static tables indexed by the enum value and plays them. A
 * non-empty indicator also turns on a scale pulse that Update animates. Attaching and detaching
 * placeables keeps the tile's list and each placeable's tile list in step, and hides the tile
 * sprite while any placeable asks for it. Flyouts are queued so that a new one starts only after
 * the previous one has travelled far enough, and Enumerator walks the neighbours that exist.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using PPTech;
using RalteNex;
using UnityEngine;
using RalteNex;

public class FieldTile : MonoBehaviour
{
    #region Fields
    public int tileY;
    public int tileX;
    public PPSprite borderSprite;
    public PPSprite indicatorSprite;
    public ParticleReference selected;
    public ParticleReference selected2;

    private FieldTileAccent _accent;
    private FieldTileBorder _border;
    /// <summary>
    /// Flyouts waiting for the previous one to travel far enough; Update releases them in insertion
    /// order.
    /// </summary>
    private List<FlyOut> _flyouts;
    private List<FieldTileIndicator> _indicators;
    /// <summary>
    /// Most recently started flyout; its travelled distance decides when the next one may start.
    /// </summary>
    private FlyOut _lastFlyout;
    private List<Placeable> _placeables;
    private ReadOnlyCollection<Placeable> _placeablesReadOnly;
    private PPSprite _sprite;
    private bool _pulsing;
    private float _pulsingPhase;
    /// <summary>
    /// Set in Awake to the indicator sprite's transform, which the pulse scales.
    /// </summary>
    private Transform _pulsingTransform;
    #endregion

    #region Properties
    public ReadOnlyCollection<Placeable> placeables
    {
        // Creates the list and the wrapper on first read. The wrapper is a live view and stays
        // valid because _placeables is never reassigned once created, so placeables added later by
        // AttachPlaceable appear through it.
        get { return _placeablesReadOnly ?? (_placeablesReadOnly = (_placeables ?? (_placeables = new List<Placeable>(1))).AsReadOnly()); }
    }

    #endregion

    #region Interface
    /// <summary>
    /// True as soon as any attached placeable reports that it stops the given stack; a tile with no
    /// placeables never stops movement.
    /// </summary>
    public bool shouldStop(CreatureStack stack)
    {
        if (_placeables == null || _placeables.Count == 0)
        {
            return false;
        }

        for (var i = _placeables.Count - 1; i >= 0; i--)
        {
            if (_placeables[i].stopMovement(stack))
            {
                return true;
            }
        }

        return false;
    }
    #endregion

    #region Public
    public CreatureStack creature { get; set; }
    public List<CreatureStack> deadCreatures { get; set; }
    public Field field { get; set; }
    public FieldTileAccent accent
    {
        get { return _accent; }
        set
        {
            // An unchanged value returns early, so particle effects are not restarted and sprites
            // are not replayed.
            if (_accent == value)
            {
                return;
            }

            // The old accent's particles are stopped and cleared before the new one's start;
            // selected2 is null-checked while selected is used directly.
            if (_accent == FieldTileAccent.Selected)
            {
                selected.Stop();
                selected.Clear();
            }
            else if (value == FieldTileAccent.Selected)
            {
                selected.Play();
            }

            if (_accent == FieldTileAccent.Selected2)
            {
                if (selected2)
                {
                    selected2.Stop();
                    selected2.Clear();
                }
            }
            else if (value == FieldTileAccent.Selected2)
            {
                if (selected2)
                {
                    selected2.Play();
                }
            }

            _accent = value;

            // All three tables are indexed by the accent's integer value, so it must lie within
            // their 13 entries; the tile sprite name is the start sprite name plus the table
            // suffix.
            _sprite.Play(_sprite.startSprite + accentMap[(int) _accent]);
            var indicatorSpriteName = indicatorMap[(int) _accent];
            var indicatorSpriteColor = indicatorColorMap[(int) _accent];
            indicatorSprite.Play(indicatorSpriteName);
            indicatorSprite.color = indicatorSpriteColor;
            // The pulse runs only while the chosen indicator name is non-null and non-empty, and
            // SetPulse resets the scale when it stops.
            SetPulse(!string.IsNullOrEmpty(indicatorSpriteName));
        }
    }

    public FieldTileBorder border
    {
        get { return _border; }
        set
        {
            if (_border == value)
            {
                return;
            }

            _border = value;
            // borderMap has two entries, so the border's integer value must be 0 or 1.
            borderSprite.Play(borderMap[(int) _border]);
        }
    }

    /// <summary>
    /// ConditionalAttribute removes every call to this method from builds where UNITY_EDITOR is not
    /// defined.
    /// </summary>
    [Conditional("UNITY_EDITOR")]
    public void Debug(Color color)
    {
    }

    public bool IsFreeFor(FieldObject obj)
    {
        return IsFreeForObject(obj);
    }

    public bool IsFreeForCreature(Creature creature)
    {
        return IsFreeForObject(null);
    }


    /// <summary>
    /// Stricter than IsFreeForObject: any creature blocks, and every placeable must be
    /// isPassableThrough; a tile with no placeables is passable.
    /// </summary>
    public bool isPassableThrough2
    {
        get
        {
            if (creature != null)
            {
                return false;
            }

            if (_placeables == null || _placeables.Count == 0)
            {
                return true;
            }

            for (var i = _placeables.Count - 1; i >= 0; i--)
            {
                if (!_placeables[i].isPassableThrough)
                {
                    return false;
                }
            }
            
            return true;
        }
    }

    public RalteNex.IntVector2 index
    {
        get { return new IntVector2(tileX, tileY); }
    }
    #endregion

    /// <summary>
    /// Returning the struct directly lets foreach over a tile visit its neighbours without
    /// allocating an enumerator on the heap.
    /// </summary>
    public Enumerator GetEnumerator()
    {
        return new Enumerator(this);
    }

    /// <summary>
    /// Returns the first placeable, in attach order, that is an Activatable, or null when there is
    /// none; reading placeables creates the empty list if needed.
    /// </summary>
    public Activatable GetActivatable()
    {
        Activatable result = null;

        for (var i = 0; i < placeables.Count; i++)
        {
            result = placeables[i] as Activatable;
            if (result != null)
            {
                break;
            }
        }

        return result;
    }

    public void AttachStack(CreatureStack stack)
    {
        // The stack's previous tile is cleared so the creature is not held by two tiles;
        // reattaching to the same tile changes nothing.
        if (stack.tile != null)
        {
            if (stack.tile == this)
            {
                return;
            }
            stack.tile.creature = null;
        }

        // The stack's tile list is reset to hold only this tile.
        stack.tiles.Clear();
        stack.tiles.Add(this);
        creature = stack;
    }

    public void AttachPlaceable(Placeable placeable)
    {
        // A placeable already attached here returns at once, which keeps both lists free of
        // duplicates and skips the replacement pass.
        if (placeable.tiles.Contains(this))
        {
            return;
        }
        
        placeable.tiles.Add(this);

        if (_placeables == null)
        {
            _placeables = new List<Placeable>(1);
        }
        else
        {
            // Before adding, every existing placeable marked canBeReplaced is removed and its
            // GameObject destroyed; the new placeable is added afterwards, so this pass never
            // removes it.
            for (var i = _placeables.Count - 1; i >= 0; i--)
            {
                if (_placeables[i].canBeReplaced)
                {
                    var obj = _placeables[i];
                    _placeables.RemoveAt(i);
                    Destroy(obj.gameObject);
                }
            }
        }
        
        _placeables.Add(placeable);

        // The tile sprite is hidden (opacity 0) while at least one placeable has hideTile and is
        // otherwise restored to its start opacity; isHidden mirrors this.
        var move = false;
        for (var i = _placeables.Count - 1; i >= 0; i--)
        {
            if (_placeables[i].hideTile)
            {
                move = true;
                break;
            }
        }

        _sprite.opacity = move ? 0f : _sprite.startOpacity;
        isHidden = move;
    }

    public void DetachPlaceable(Placeable placeable)
    {
        if (placeable == null)
        {
            return;
        }
        // Null is ignored; a placeable that is not attached leaves the list unchanged but still
        // reruns the hide check.
        placeable.tiles.Remove(this);

        if (_placeables != null)
        {
            _placeables.Remove(placeable);

            var move = false;

            for (var i = _placeables.Count - 1; i >= 0; i--)
            {
                if (_placeables[i].hideTile)
                {
                    move = true;
                    break;
                }
            }

            _sprite.opacity = move ? 0f : _sprite.startOpacity;
            isHidden = move;
        }
    }

    public bool isHidden { get; private set; }

    /// <summary>
    /// Indicators stack upward in slots, and slot index times field.indicatorYStep is added to
    /// offset. Trailing null or released entries are trimmed first, then the lowest freed slot is
    /// reused, else a new one is appended. Example: for [live A, released B, live C] nothing
    /// trails, so slot 1 is reused and the new indicator sits at offset plus one step.
    /// </summary>
    public void AddIndicator(FieldTileIndicator obj, float offset)
    {
        var tileTransform = transform;
        var position = tileTransform.position;
        position.z = 40.0f;

        if (_indicators == null)
        {
            _indicators = new List<FieldTileIndicator>(2);
        }

        for (var i = _indicators.Count - 1; i >= 0; i--)
        {
            if (_indicators[i] != null && !_indicators[i].isReleased)
            {
                break;
            }

            _indicators.RemoveAt(i);
        }

        var index = -1;
        for (var i = 0; i < _indicators.Count; i++)
        {
            if (_indicators[i] == null || _indicators[i].isReleased)
            {
                index = i;
                _indicators[i] = obj;
                break;
            }
        }

        if (index == -1)
        {
            index = _indicators.Count;
            _indicators.Add(obj);
        }

        offset += index * field.indicatorYStep;
        position.y += offset;

        var indicatorTransform = obj.transform;
        // The indicator is parented to the creature standing here, so it follows that creature, or
        // else to the tile; the world position is assigned after parenting.
        indicatorTransform.parent = creature ? creature.transform : tileTransform;
        indicatorTransform.position = position;
    }

    /// <summary>
    /// Places the flyout above the tile, slightly in front of the depth the field gives for that
    /// height. It starts at once if no flyout is running or the last one has travelled
    /// newFlyoutDistance; otherwise it is hidden, disabled and queued for Update.
    /// </summary>
    public void AddFlyOut(FlyOut flyout)
    {
        var tileTransform = transform;
        var position = tileTransform.position;
        position.z = field.GetZForY(position.y) - 5.0f;
        position.y += field.newFlyoutHeight;

        var flyTransform = flyout.transform;
        flyTransform.parent = tileTransform;
        flyTransform.position = position;

        if (_lastFlyout == null || _lastFlyout.travelled >= field.newFlyoutDistance)
        {
            _lastFlyout = flyout;
            return;
        }

        flyout.opacityController.opacity = 0.0f;
        flyout.enabled = false;

        if (_flyouts == null)
        {
            _flyouts = new List<FlyOut>();
        }

        _flyouts.Add(flyout);
    }

    /// <summary>
    /// Only the most recently added dead stack stays visible and all earlier ones are made
    /// invisible, so only the top corpse shows.
    /// </summary>
    public void AddDeadCreature(CreatureStack stack)
    {
        if (deadCreatures == null)
        {
            deadCreatures = new List<CreatureStack>(1);
        }

        deadCreatures.Add(stack);

        for (var i = 0; i < deadCreatures.Count; i++)
        {
            if (i == deadCreatures.Count - 1)
            {
                deadCreatures[i].creature.isVisible = true;
            }
            else
            {
                deadCreatures[i].creature.MakeInvisible(true);
            }
        }
    }

    /// <summary>
    /// After removal the new last entry becomes visible; an unknown stack leaves the list unchanged
    /// but still reapplies visibility.
    /// </summary>
    public void RemoveDeadCreature(CreatureStack stack)
    {
        if (deadCreatures == null)
        {
            return;
        }

        deadCreatures.Remove(stack);

        for (var i = 0; i < deadCreatures.Count; i++)
        {
            if (i == deadCreatures.Count - 1)
            {
                deadCreatures[i].creature.isVisible = true;
            }
            else
            {
                deadCreatures[i].creature.MakeInvisible(true);
            }
        }
    }

    /// <summary>
    /// Coroutine that shows the Enemy or Ally accent for totalTime seconds, summed from frame
    /// deltas, and then sets None whatever accent was set in the meantime. With totalTime 0 or less
    /// the accent is set and cleared in the first step.
    /// </summary>
    public IEnumerator SetPulse(bool isEnemy, float totalTime)
    {
        var time = 0f;
        accent = isEnemy ? FieldTileAccent.Enemy : FieldTileAccent.Ally;

        while (time < totalTime)
        {
            yield return null;
            time += Time.deltaTime;
        }

        accent = FieldTileAccent.None;
    }

    /// <summary>
    /// Returns the last-added dead stack only if it is still dead and visible, else null; earlier
    /// entries are never considered.
    /// </summary>
    public CreatureStack GetTopDeadCreature()
    {
        if (deadCreatures == null || deadCreatures.Count == 0)
        {
            return null;
        }

        var result = deadCreatures[deadCreatures.Count - 1];

        if (result && result.isDead && result.creature.isVisible)
        {
            return result;
        }

        return null;
    }

    /// <summary>
    /// These tables are indexed by (int)FieldTileAccent or (int)FieldTileBorder; the three accent
    /// tables each hold 13 entries and must stay aligned with each other.
    /// </summary>
    private static string[] accentMap =
        {
            string.Empty,
            "_move_end",
            "_move_middle",
            "_move_end",
            "_move_middle",
            "_move_middle",
            "_move_middle",
            "_move_middle",
            "_move_middle",
            "_move_middle",
            "_move_middle",
            "_move_end",
            string.Empty
        };

    private static string[] indicatorMap =
        {
            string.Empty,
            string.Empty,
            string.Empty,
            string.Empty,
            "target_white",
            "target_white_half",
            "target_white",
            "target_white",
            "target_white",
            string.Empty,
            "target_infernal",
            string.Empty,
            "target_white"
        };

    private static Color[] indicatorColorMap =
        {
            Color.white,
            Color.white,
            Color.white,
            Color.white,
            new Color32(204, 2, 2, 255),
            new Color32(204, 2, 2, 255),
            new Color32(211, 253, 50, 255),
            new Color32(252, 253, 50, 255),
            new Color32(211, 253, 50, 255),
            Color.white,
            Color.white,
            Color.white,
            new Color32(88, 88, 88, 255)
        };

    private static string[] borderMap =
        {
            string.Empty,
            "plah_hover"
        };

    /// <summary>
    /// Accent and placeable changes use _sprite, and the pulse uses _pulsingTransform, so they must
    /// not run before Awake.
    /// </summary>
    private void Awake()
    {
        _sprite = GetComponent<PPSprite>();
        _pulsingTransform = indicatorSprite.transform;
    }

    private void Update()
    {
        // At most one queued flyout is released per frame, oldest first, once the previous one has
        // travelled far enough or been destroyed.
        if (_flyouts != null && _flyouts.Count != 0)
        {
            if (_lastFlyout == null || _lastFlyout.travelled >= field.newFlyoutDistance)
            {
                _lastFlyout = _flyouts[0];
                _flyouts.RemoveAt(0);

                _lastFlyout.opacityController.opacity = 1.0f;
                _lastFlyout.enabled = true;
            }
        }

        if (_pulsing)
        {
            _pulsingPhase += Time.deltaTime;
            // The scale swings between 1.0 and 0.92 with a 1.4 second half period. For example,
            // phase 0.7 gives 1 - 0.08 * 0.5 = 0.96, and phase 2.1 gives PingPong 0.7 again.
            var value = 1.0f - 0.08f * Mathf.PingPong(_pulsingPhase, 1.4f) / 1.4f;
            _pulsingTransform.localScale = new Vector3(value, value, 1.0f);
        }
    }

    /// <summary>
    /// Checks in order: the object already on this tile counts as free; a creature blocks; a tile
    /// with no placeables is free; any impassable placeable blocks; if every placeable can be
    /// replaced the tile is free; otherwise only Placeable-type objects are refused. Example: a
    /// passable but non-replaceable placeable refuses a new Placeable but accepts null.
    /// </summary>
    private bool IsFreeForObject(FieldObject obj)
    {
        if (obj != null && obj.tile == this)
        {
            return true;
        }

        if (creature)
        {
            return false;
        }

        if (_placeables == null || _placeables.Count == 0)
        {
            return true;
        }

        for (var i = _placeables.Count - 1; i >= 0; i--)
        {
            if (!_placeables[i].isPassable)
            {
                return false;
            }
        }

        var canBeReplaced = true;

        for (var i = _placeables.Count - 1; i >= 0; i--)
        {
            canBeReplaced &= _placeables[i].canBeReplaced;
        }

        if (canBeReplaced)
        {
            return true;
        }

        if (obj && obj.type == FieldObjectType.Placeable)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Restarting resets the phase so each pulse begins at full scale; stopping restores the scale
    /// to one.
    /// </summary>
    private void SetPulse(bool value)
    {
        if (value == _pulsing)
        {
            return;
        }

        _pulsing = value;

        if (value)
        {
            _pulsingPhase = 0.0f;
        }
        else
        {
            _pulsingTransform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Walks up to six neighbours given by Utilities.Directions and skips offsets for which
    /// GetTileAtIndex returns null.
    /// </summary>
    public struct Enumerator : IEnumerator<FieldTile>
    {
        private FieldTile center;
        private int i;
        private FieldTile tile;

        public Enumerator(FieldTile center)
        {
            this.center = center;
            i = -1;
            tile = null;
        }

        public bool MoveNext()
        {
            while (true)
            {
                i++;

                // After all six directions the enumerator stays finished; later MoveNext calls
                // keep incrementing i and return false.
                if (i >= 6)
                {
                    return false;
                }

                tile = center.field.GetTileAtIndex(center.tileX + Utilities.Directions[i].x, center.tileY + Utilities.Directions[i].y);

                if (tile != null)
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Only the position is reset; Current keeps the last tile until the next MoveNext.
        /// </summary>
        public void Reset()
        {
            i = -1;
        }

        public FieldTile Current
        {
            get { return tile; }
        }

        /// <summary>
        /// Both references are dropped, and MoveNext reads center, so Dispose must come last.
        /// </summary>
        public void Dispose()
        {
            tile = null;
            center = null;
        }

        object IEnumerator.Current
        {
            get { return tile; }
        }
    }
}

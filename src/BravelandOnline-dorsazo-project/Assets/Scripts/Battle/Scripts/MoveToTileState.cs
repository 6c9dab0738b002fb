/*
 * Moves the current stack to the decided target tile as a coroutine. A breadth-first search first
 * builds a path, and the stack then glides along it frame by frame, spending action points per
 * tile and stopping early where a tile demands. Around the motion it clears accents, plays the
 * optional start and end animations, runs effect hooks and script notifications, and waits for
 * tile actions. The shared instance reuses its path list on every call.
 */
using System.Collections.Generic;
using RalteNex;
using UnityEngine;

public class MoveToTileState : BattleStateBase {
    public bool useActionPoints = true;    
    /// <summary>
    /// Holds the path backwards: index 0 is the target and the last entry is the start tile, so
    /// walking counts down toward 0.
    /// </summary>
    private List<FieldTile> points = new List<FieldTile>();
    
    public override System.Collections.IEnumerator Logic(bool newCreature) {
        CalculatePoints();
        var activeCreature = scene.currentStack;
        var creatureTile = activeCreature.tile;
        var targetTile = scene.decision.GetTarget(scene);
        // Trailing entries equal to the stack's own tile are skipped, so a move onto its own tile
        // does nothing. When no path is found the list holds only the target, and the stack heads
        // straight for it.
        var iPoint = points.Count - 1;
        while (iPoint >= 0 && points[iPoint] == creatureTile)
            iPoint--;
        
        if (iPoint >= 0) {
            HideAccents();
            if (activeCreature.hasEffects) {
                for (int i = 0, cnt = activeCreature.effects.Count; i < cnt; ++i) {
                    var iter = activeCreature.effects[i].OnBeginMove(creatureTile, targetTile);
                    if (iter == null)
                        continue;
                    while (iter.MoveNext())
                        yield return iter.Current;
                }
            }
            var creature = activeCreature.creature;
            IAnimation startAnim = null;
            if (!string.IsNullOrEmpty(creature.moveStartAnimation)) {
                startAnim = creature.SetMoveStart(true);
                startAnim.Retain();
                while (!startAnim.isFinished)
                    yield return null;
                startAnim.Release();
            }
            var movingAnim = creature.SetMoving();
            
            var transform = scene.currentStack.transform;
            var currentPosition = transform.position;
            var currentPoint = points[iPoint];

            var targetPosition = currentPoint.transform.position;
            // Waypoints are rounded to whole units, here and at every later step and in the final
            // snap.
            targetPosition.x = Mathf.Round(targetPosition.x);
            targetPosition.y = Mathf.Round(targetPosition.y);

            if (!string.IsNullOrEmpty(creature.moveStartEvent)) {
                movingAnim.Retain();
                // Walking waits until the moving animation reaches the start event, or finishes if
                // it never does.
                while (!movingAnim.isFinished && movingAnim.currentEvent != creature.moveStartEvent)
                    yield return null;
                movingAnim.Release();
            }

            bool stopped = false;
            while (!stopped) {
                yield return null;
                // This is the distance available this frame; whatever is left after reaching a
                // waypoint carries into the next one.
                var restMovement = creature.moveSpeed * Time.deltaTime;
                Vector3 moveDir = default(Vector3);
                while (true) {
                    // The result is used as the 2D distance to the waypoint, and moveDir as the
                    // direction from the waypoint back toward the stack.
                    var deltaMovement = (currentPosition - targetPosition).NormalizeV2(out moveDir);
                    // When the waypoint is not reached, the stack moves closer along the same
                    // line. For example, speed 300 and deltaTime 0.02 give 6 units, so at distance
                    // 10 the stack ends 4 short.
                    if (deltaMovement > restMovement) {
                        deltaMovement -= restMovement;
                        currentPosition.x = targetPosition.x + moveDir.x * deltaMovement;
                        currentPosition.y = targetPosition.y + moveDir.y * deltaMovement;
                        transform.position = currentPosition;
                        creature.SetZ(scene.field.GetZForY(currentPosition.y), true);
                        creature.Look(moveDir.x > 0f);
                        break;
                    }
                    // Each waypoint reached costs one action point.
                    if (useActionPoints)
                        scene.currentStack.actionPointsSpent += 1;
                    // A tile that stops the stack ends the move there and increments
                    // AILogicState.reset.
                    if (currentPoint.shouldStop(creature.stack)) {
                        AILogicState.reset += 1;
                        stopped = true;
                        break;
                    }
                    iPoint -= 1;
                    if (iPoint < 0) {
                        stopped = true;
                        break;
                    }
                    // With 6 units this frame and 4 to the waypoint, the remaining 2 go toward the
                    // next one.
                    restMovement -= deltaMovement;
                    currentPosition = targetPosition;
                    currentPoint = points[iPoint];

                    targetPosition = currentPoint.transform.position;
                    targetPosition.x = Mathf.Round(targetPosition.x);
                    targetPosition.y = Mathf.Round(targetPosition.y);
                }
            }

            targetPosition = currentPoint.transform.position;
            targetPosition.x = Mathf.Round(targetPosition.x);
            targetPosition.y = Mathf.Round(targetPosition.y);
            targetPosition.z = 45;
            transform.position = targetPosition;            
            creature.SetZ(scene.field.GetZForY(targetPosition.y), false);

            if (!string.IsNullOrEmpty(creature.moveEndAnimation)) {
                var endAnim = creature.SetMoveEnd(true);
                endAnim.Retain();
                while (!endAnim.isFinished)
                    yield return null;
                endAnim.Release();
            }
            // The stack attaches to the tile it actually stopped on, which may be short of the
            // target.
            currentPoint.AttachStack(scene.currentStack);
            creature.SetIdle();
            if (activeCreature.hasEffects) {
                for (int i = 0, cnt = activeCreature.effects.Count; i < cnt; ++i) {
                    var iter = activeCreature.effects[i].OnEndMove(creatureTile, targetTile, currentPoint);
                    if (iter == null)
                        continue;
                    while (iter.MoveNext())
                        yield return iter.Current;
                }           
            }
            // Each battle script's OnCreatureMoved runs in turn, and its yielded values are passed
            // on.
            var runner = new BattleScene.ScriptRunner2<CreatureStack>(scene.scripts,
                (s, stack) => s.OnCreatureMoved(stack), scene.currentStack);
            while (runner.MoveNext())
                yield return runner.Current;
            AnimationSequence animationSequence = AnimationSequence.Acquire();
            scene.AnimateTileActions(scene.currentStack, animationSequence);
            // The state ends only after the tile actions queued for the stack report finished.
            while (!animationSequence.CheckFinished())
                yield return null;
            animationSequence.Release();
        }
    }
    
    /// <summary>
    /// Clears the accent on every non-null tile of the grid.
    /// </summary>
    private void HideAccents() {
        FieldTile tile;
        var tiles = scene.field.tiles;
        int maxD0 = tiles.GetLength(0);
        int maxD1 = tiles.GetLength(1);       
        for (int i0 = 0; i0 < maxD0; i0++) {
            for (int i1 = 0; i1 < maxD1; i1++) {
                tile = tiles[i0, i1];
                if (tile == null)
                    continue;
                tile.accent = FieldTileAccent.None;
            }
        }
    }
    
    /// <summary>
    /// Runs a breadth-first search from the stack's tile, storing each reached tile's step count in
    /// the utility map. Only tiles the creature can pass through are expanded.
    /// </summary>
    void CalculatePoints() {
        points.Clear();
        var targetTile = scene.decision.GetTarget(scene);
        points.Add(targetTile);

        var targetPoint = targetTile.index;
        var map = scene.AcquireUtilityMap();
        var startPoint = scene.currentStack.tile.index;
        var field = scene.field;
        var utilMap = map.map;
        utilMap[startPoint.x, startPoint.y].marked = true;
        utilMap[startPoint.x, startPoint.y].value = 0;
        map.queue.Clear();
        map.queue.Enqueue(startPoint);
        bool found = false;
        while (map.queue.Count > 0) {    
            var point = map.queue.Dequeue();
            var value = utilMap[point.x, point.y].value + 1;
            foreach (var direction in Utilities.Directions) {
                var newPoint = point + direction;
                var tile = field.GetTileAtIndex(newPoint);
                if (tile == null)
                    continue;
                if (utilMap[newPoint.x, newPoint.y].marked 
                        || !scene.currentStack.creature.CanPassThroughTile(tile))
                    continue;
                utilMap[newPoint.x, newPoint.y].marked = true;
                utilMap[newPoint.x, newPoint.y].value = value;
                // The target is marked but not queued, and found ends both loops.
                if (newPoint == targetPoint) {
                    found = true;
                    break;
                }
                map.queue.Enqueue(newPoint);
            }
            if (found)
                break;
        }
        
        if (found) {
            // Walks back from the target, taking the first neighbour in Utilities.Directions order
            // whose value is one less. With the target at 3, tiles valued 2, 1 and 0 are appended,
            // and 0 is the start.
            var lastValue = utilMap[targetPoint.x, targetPoint.y].value;
            while (lastValue > 0) {
                lastValue--;
                foreach (var direction in Utilities.Directions) {
                    var newPoint = targetPoint + direction;
                    var tile = scene.field.GetTileAtIndex(newPoint);
                    if (tile == null)
                        continue;
                    if (!utilMap[newPoint.x, newPoint.y].marked 
                            || utilMap[newPoint.x, newPoint.y].value != lastValue)
                        continue;
                    points.Add(tile);
                    targetPoint = newPoint;
                    break;
                }
            }
        }
        
        scene.ReleaseUtilityMap(map);
    }
    
    public static MoveToTileState instance = new MoveToTileState();
}

/*
 * Runs the map scene. Start restores the hero and the node settings from
 * Player.current.worldMapData, then loops for as long as the map lives. On each pass it first
 * hands queued battle results to their node events; otherwise it walks the hero to the tapped
 * target. A walk takes a shortest path found by breadth-first search over enabled nodes, and it
 * stops where an event blocks the way or must fire. Events run as coroutines through Run, which
 * can pause until a node is tapped. While that work runs, _busy keeps the player's taps from
 * redirecting the hero.
 */
namespace BravelandOnline
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using BravelandOnline.Core;
    using LitJson;
    using UnityEngine;

    /// <summary>
    /// Миркарта: споты, дороги, герой и ивенты, которые срабатывают там, где он остановился.
    /// </summary>
    /// <remarks>
    /// Состояние карты хранится в Player.current.worldMapData: настройки спотов ("nodes"), спот героя ("hero"),
    /// спот, откуда он пришел ("heroFrom"), и итоги боев, ждущие своих ивентов ("notifications").
    /// </remarks>
    public class WorldMap : MonoBehaviour
    {
        /// <summary>
        /// Ивент, вернувший это из Fire, ждет, пока игрок тапнет спот (tappedNode).
        /// </summary>
        public static readonly object WaitForNodeTap = new object();

        public WorldMapScript script;
        public WorldMapView view;
        public WorldMapHero hero;
        public Chat chatPrototype;
        public BattleStartPopup battleStartPopupPrototype;
        public DungeonIcons dungeonIconsPrototype;
        public PPSpriteBundle objsBundle;
        public GameObject roadDotPrototype;
        public float roadDotSpacing = 30;
        public float roadDotPadding = 40;
        public PPButtonBase cityButton;

        /// <summary>
        /// Every Node under the map, inactive ones included, gathered in Awake.
        /// </summary>
        private Node[] _nodes;
        /// <summary>
        /// The node the hero left on his last step. StepBack walks back there, and SaveHero stores
        /// it as heroFrom.
        /// </summary>
        private Node _heroFrom;
        /// <summary>
        /// A destination waiting for the main loop; Go clears it when the walk starts.
        /// </summary>
        private Node _target;
        /// <summary>
        /// Set while notifications or a walk are being processed; the player's node taps and the
        /// city button do nothing then.
        /// </summary>
        private bool _busy;
        /// <summary>
        /// Set while an event waits on WaitForNodeTap; the next tap goes to tappedNode instead of
        /// moving the hero.
        /// </summary>
        private bool _waitingForTap;

        public static WorldMap current { get; private set; }
        public Node tappedNode { get; private set; }
        /// <summary>
        /// A node an event can set. When the walk ends it becomes the next target, so the hero
        /// moves on without a tap.
        /// </summary>
        public Node gotoNode { get; set; }

        public bool mapViewEnabled
        {
            // The view can be used when nothing is running, or when an event is waiting for a tap.
            get { return !_busy || _waitingForTap; }
        }

        /// <summary>
        /// Передает ивенту итог боя; ивент получит его, когда откроется карта.
        /// </summary>
        public static void NotifyEvent(string nodeName, string eventName, JObject notification)
        {
            // EnsureArray appends to a list that already exists, so several results queue up in
            // order until the main loop next takes them.
            Player.current.worldMapData.EnsureArray("notifications").Add(new JObject
            {
                { "node", nodeName },
                { "event", eventName },
                { "data", notification },
            });
        }

        public Node FindNode(string nodeName)
        {
            // The first node with that name wins. No match gives null, which the callers below
            // test for.
            return Array.Find(_nodes, n => n.name == nodeName);
        }

        public NodeEvent FindEvent(string nodeName, string eventName)
        {
            Node node = FindNode(nodeName);
            return node ? node.FindEvent(eventName) : null;
        }

        public NodeScript FindScript(string nodeName, string scriptName)
        {
            Node node = FindNode(nodeName);
            return node ? node.FindScript(scriptName) : null;
        }

        /// <summary>
        /// Тап по споту: ждущий ивент получает спот, иначе герой идет туда. Тап игрока, пока идет ивент, не считается.
        /// </summary>
        public void TapNode(Node node, bool byUser)
        {
            if (_waitingForTap)
            {
                // A waiting event takes any tap, even one from the player while busy, and the
                // hero's target stays as it was.
                tappedNode = node;
                _waitingForTap = false;
            }
            else if (!byUser || !_busy)
            {
                // A tap from code sets the target even while busy. The loop starts that walk only
                // after the current coroutine ends and the hero stands still.
                _target = node;
            }
        }

        /// <summary>
        /// Герой возвращается на спот, откуда пришел.
        /// </summary>
        public void StepBack()
        {
            Node back = _heroFrom;
            // Only a road leading straight from the hero's node counts. _heroFrom is cleared, so a
            // second StepBack does nothing until the hero walks again.
            if (back == null || !hero.node.roads.ContainsKey(back))
                return;
            _heroFrom = null;
            StartCoroutine(StepBackCoroutine(back));
        }

        public void Refresh()
        {
            // The view is limited to the largest x of any enabled node. For example, enabled nodes
            // at x 100 and 450 give 450; with none enabled, or only negative x, it stays 0.
            float maxX = 0;
            foreach (Node node in _nodes)
            {
                node.Refresh();
                if (node.isEnabled)
                    maxX = Mathf.Max(maxX, node.transform.position.x);
                // Each road is set from both of its ends, so the visit from whichever end comes
                // later, after both nodes are refreshed, decides its visibility.
                foreach (Road road in node.roads.Values)
                    road.isVisible = road.from.isEnabled && road.to.isEnabled;
            }
            view.SetLimit(maxX);
        }

        public void RefreshState()
        {
            Refresh();
            Player.current.Save(false);
        }

        /// <summary>
        /// Коэффициент сложности боя на споте: до стартового спота, от него к финишному по карте и после финишного.
        /// </summary>
        public float GetNodeDifficulty(Node node)
        {
            // Example: start at x 100 with factor 1, finish at x 500 with factor 2, and a node at
            // x 300 gives Lerp(1, 2, 0.5) = 1.5.
            PlayerWorldMapDifficulty difficulty = Player.current.MapDifficulty();
            Node start = FindNode(difficulty.startNode);
            Node finish = FindNode(difficulty.finishNode);
            // If either node is missing from this map, every node gets the before factor.
            if (!start || !finish)
                return difficulty.beforeFactor;
            float x = node.transform.position.x;
            float startX = start.transform.position.x;
            float finishX = finish.transform.position.x;
            if (x < startX)
                return difficulty.beforeFactor;
            // The finish node and anything to its right take finishFactor. Testing this before the
            // division means the division runs only when finishX > startX, so start and finish at
            // the same x never divide by zero.
            if (x >= finishX)
                return difficulty.finishFactor;
            return Mathf.Lerp(difficulty.startFactor, difficulty.finishFactor, (x - startX) / (finishX - startX));
        }

        public Coroutine ShowMessage(string text)
        {
            // The coroutine ends once the alert popup is destroyed, so an event can yield it to
            // wait until the message is closed.
            return StartCoroutine(ShowMessageCoroutine(text));
        }

        public Chat OpenChat()
        {
            Chat chat = Instantiate(chatPrototype);
            chat.gameObject.SetActive(true);
            return chat;
        }

        public void MakeItemInfo(Item item)
        {
            CommonUI.current.MakeItemInfoPopup(null, item, 0);
        }

        private void Awake()
        {
            // current is set in Awake so that it exists before any Start runs. Inactive nodes are
            // gathered too, so they also get their saved settings.
            current = this;
            script.map = this;
            _nodes = GetComponentsInChildren<Node>(true);
        }

        private IEnumerator Start()
        {
            // The loading screen is hidden only after the map is built.
            Loader loader = Loader.FinishLoading();
            JObject data = Player.current.worldMapData;
            JObject nodesData = data.Object("nodes");
            foreach (Node node in _nodes)
            {
                node.map = this;
                JObject config = nodesData.Object(node.name);
                // Nodes with no entry under "nodes" keep their scene settings.
                if (config != null)
                    node.Configure(config);
                // A separate variable per node, so that each button's lambda taps its own node.
                Node tapped = node;
                if (node.button)
                    node.button.Tap = b => TapNode(tapped, true);
            }
            if (cityButton)
                cityButton.Tap = b => { if (!_busy) Loader.LoadLevel(CityScreen.sceneName); };

            foreach (Road road in GetComponentsInChildren<Road>(true))
            {
                road.scene = this;
                // Roads link their nodes both ways, keyed by the node at the other end. FindPath
                // and StepBack read these dictionaries.
                road.from.roads[road.to] = road;
                road.to.roads[road.from] = road;
            }

            // A saved hero node that is missing or unknown falls back to the first start node.
            hero.Place(FindNode(data.String("hero")) ?? Array.Find(_nodes, n => n.isStartNode));
            _heroFrom = FindNode(data.String("heroFrom"));
            foreach (Node node in _nodes)
                node.Activate();
            view.Start();
            view.Focus(hero.transform.position);
            Refresh();
            loader.Hide();

            // A battle fought from the map reports its result here. needCheckNode is cleared
            // afterwards so a later load doesn't report it again.
            if (Player.current.needCheckNode && !string.IsNullOrEmpty(BattleScene.nodeName))
            {
                NotifyEvent(BattleScene.nodeName, BattleScene.eventName, new JObject
                {
                    { "win", Player.current.lastBattleWin },
                    { "finishedOn", DateTime.UtcNow },
                });
            }
            Player.current.needCheckNode = false;

            while (true)
            {
                // Notifications always come first. A walk starts only when the hero stands still,
                // and each branch waits for its coroutine to finish.
                if (Player.current.worldMapData.Array("notifications") != null)
                    yield return StartCoroutine(ProcessNotifications());
                else if (_target && !hero.isMoving)
                    yield return StartCoroutine(Go(_target));
                else
                    yield return null;
            }
        }

        /// <summary>
        /// Отдает ивентам итоги боев.
        /// </summary>
        private IEnumerator ProcessNotifications()
        {
            _busy = true;
            JObject data = Player.current.worldMapData;
            JArray notifications = data.Array("notifications");
            // The list is taken out of the data before its events run, so results added meanwhile
            // form a new list that the next pass handles.
            data.Remove("notifications");
            foreach (JValue n in notifications)
            {
                NodeEvent e = FindEvent(n.String("node"), n.String("event"));
                // A result for a node or event no longer on the map is dropped.
                if (e != null)
                    yield return Run(e.ProcessNotification(n.Object("data")));
            }
            Refresh();
            _busy = false;
        }

        /// <summary>
        /// Ведет героя кратчайшим путем по включенным спотам; спот с блокирующим ивентом дальше не пускает.
        /// Ивент срабатывает на конечном споте и там, где ивент не дает пройти мимо.
        /// </summary>
        private IEnumerator Go(Node target)
        {
            // Cleared up front, so any target set during the walk is a new one.
            _target = null;
            List<Node> path = FindPath(hero.node, target);
            // With no path, the hero stays put and the map never becomes busy.
            if (path == null)
                yield break;

            _busy = true;
            // Tapping the hero's own node gives an empty path and fires its event right there,
            // even when it isn't auto-activated.
            if (path.Count == 0 && target.currentEvent != null)
                yield return StartCoroutine(Fire(target.currentEvent));
            foreach (Node next in path)
            {
                _heroFrom = hero.node;
                yield return StartCoroutine(hero.Walk(next));
                SaveHero();
                NodeEvent e = next.currentEvent;
                // Example: on a path A→B→C, a passable event on B lets the hero walk on. A
                // non-passable event on B, or any event on C, ends the walk there, and it fires
                // only if it is auto-activated.
                if (e == null || e.isPassable && next != target)
                    continue;
                if (e.isAutoActivated)
                    yield return StartCoroutine(Fire(e));
                break;
            }

            if (gotoNode)
                _target = gotoNode;
            gotoNode = null;
            _busy = false;
        }

        private IEnumerator Fire(NodeEvent e)
        {
            // The event gets current and a cleared stop flag before it runs. Afterwards the map is
            // refreshed and the hero's place and the player are saved.
            NodeEvent.current = e;
            e.stopExecution = false;
            yield return Run(e.Fire());
            NodeEvent.current = null;
            Refresh();
            SaveHero();
            Player.current.Save(false);
        }

        /// <summary>
        /// Проходит корутину ивента, останавливаясь на WaitForNodeTap до тапа по споту.
        /// </summary>
        private IEnumerator Run(IEnumerator routine)
        {
            // A null routine ends at once. Every other yielded value, such as waits or nested
            // coroutines, is passed up to Unity.
            while (routine != null && routine.MoveNext())
            {
                if (routine.Current != WaitForNodeTap)
                {
                    yield return routine.Current;
                    continue;
                }
                // Cleared first, so the event reads only the tap that ends this wait.
                tappedNode = null;
                _waitingForTap = true;
                while (_waitingForTap)
                    yield return null;
            }
        }

        private List<Node> FindPath(Node from, Node to)
        {
            // A disabled target has no path at all.
            if (!to.isEnabled)
                return null;
            foreach (Node node in _nodes)
                node.distance = null;
            from.distance = 0;
            Queue<Node> queue = new Queue<Node>();
            queue.Enqueue(from);
            // Every road costs one step, so the first distance the target gets is the fewest
            // steps, and the search stops there.
            while (queue.Count > 0 && to.distance == null)
            {
                Node node = queue.Dequeue();
                // A node with a blocking event is reached but not passed through. The start node,
                // at distance 0, always passes, so the hero can leave a blocked node.
                if (!Passes(node))
                    continue;
                foreach (Node next in node.roads.Keys)
                {
                    if (next.distance != null || !next.isEnabled)
                        continue;
                    next.distance = node.distance + 1;
                    queue.Enqueue(next);
                }
            }
            if (to.distance == null)
                return null;

            List<Node> path = new List<Node>();
            // The path is rebuilt from the target backwards and excludes the start. Example:
            // distances A 0, B 1, C 2 give [B, C].
            for (Node node = to; node != from; node = FindPrevious(node))
                path.Insert(0, node);
            return path;
        }

        private static Node FindPrevious(Node node)
        {
            // Any passing neighbour one step closer gives a path of the same length, so the first
            // one found is taken.
            foreach (Node previous in node.roads.Keys)
                if (previous.distance == node.distance - 1 && Passes(previous))
                    return previous;
            return null;
        }

        private static bool Passes(Node node)
        {
            return node.distance == 0 || node.currentEvent == null || !node.currentEvent.isBlocking;
        }

        private IEnumerator StepBackCoroutine(Node back)
        {
            // A running walk is finished first, so the hero never gets two walks at once.
            while (hero.isMoving)
                yield return null;
            yield return StartCoroutine(hero.Walk(back));
            SaveHero();
        }

        private IEnumerator ShowMessageCoroutine(string text)
        {
            AlertPopup popup = AlertPopup.Create(text);
            while (popup)
                yield return null;
        }

        private void SaveHero()
        {
            // This changes the data only; Fire and RefreshState call Player.Save.
            JObject data = Player.current.worldMapData;
            data["hero"] = hero.node.name;
            if (_heroFrom)
                data["heroFrom"] = _heroFrom.name;
            else
                data.Remove("heroFrom");
        }

        private void OnDestroy()
        {
            // Only the current map clears current, so a newer map that set it in its own Awake
            // keeps it.
            if (current == this)
                current = null;
        }
    }
}

/*
 * Loads the current online arena from the server, then shows its stage rules, prestige progress
 * and next reward, lets the player page through army presets and starts a matched duel.
 * OnPreConfigure builds the localized lookup tables and lays out the tab buttons. OnConfigure
 * starts OnlineArenaPopupCoroutine, which waits for the request and then runs ReadJson,
 * ParseRules, PreparePopup and UpdateTimer in that order, each needing state the previous one
 * filled. _creatureSet and _units are shared by validation, leadership and drawing, indexed by
 * page and then slot. Collecting a reward advances Player.current.chestToCollect, saves, and
 * redraws the bottom panel.
 */
using System.Collections;
using System.Collections.Generic;
using RalteNex;
using UnityEngine;
using System;
using System.Linq;
using LitJson;
using BravelandOnline.Core;


namespace BravelandOnline
{
    /// <summary>
    /// Popup whose CheckLoading reports "still loading" until the arena data has arrived and the
    /// page is built, so the base class can hold it in a loading state until then.
    /// </summary>
    public class OnlineArenaPopup : Popup
    {
        /// <summary>
        /// Instantiated five times on every page rebuild, once per army slot, under a fresh slot
        /// GameObject.
        /// </summary>
        public ArmySelectUnit unitPrototype;
        public Transform unitContainer;
        public Shop2Popup shopPopupPrototype;
        public PPTextMesh presetPage;
        public PPButtonBase closeButton;
        public PPSpriteButton rightArrow;
        public PPSpriteButton leftArrow;
        public PPSpriteButton startButton;
        public PPSpriteButton rewardButton;
        public PPSpriteButton helpArenaButton;
        public PPTextMesh toReward;
        public PPTextMesh mainToReward;
        public PPTextMesh arenaEndTime;
        public PPTextMesh arenaRules;
        public PPTextMesh startButtonText;
        public PPTextMesh prestigeText;
        public Shop2ChestResultPopup resultPopupPrototype;
        public Duels2Popup duels2PopupPrototype;
        public DuelsTopPopup duelsTopPopupPrototype;
        public DuelsFriendsPopup duelsFriendsPopupPrototype;
        /// <summary>
        /// Spawned again when the arena end countdown reaches zero, so a fresh instance reloads the
        /// next arena from the server.
        /// </summary>
        public OnlineArenaPopup onlineArenaPopupPrototype;
        /// <summary>
        /// Hidden by RefreshButton; UpdateTimer only writes to it while _cooldownTimer is above
        /// zero.
        /// </summary>
        public TimerGroup cooldownTimer;
        public TimerGroup arenaEndTimeTimer;
        
        public PPSprite cooldownTimerIcon;
        public PPSpriteButton trimLeadership;
        public PPSprite crownSprite;
        public PPAutoHorizontalLayout horizontalLayout;
        public PPOpacityController toRewardOpacity;
        public PPOpacityController arenaEndTimerOpacity;
        public PPOpacityController rewardButtonOpacity;
        public PPOpacityController cooldownToArenaGroup;

        public Transform top3;
        public Transform top4;
        public PPSprite onlineArenaButtonSprite;
        public PPSpriteButton duelButton;
        public PPSpriteButton topButton;
        public PPSpriteButton friendsButton;
        public PPOpacityController cooldownGroup;
        public TimerGroup cooldownBattleTimer;
        public CostGroup cooldownBattleCost;

        [NonSerialized] public Action onStart;

        /// <summary>
        /// Leadership the preset is expected to reach; a lower TotalLeadership makes the start tap
        /// ask for confirmation instead of refusing.
        /// </summary>
        [NonSerialized] public int leadership;

        /// <summary>
        /// Jagged array indexed [page][slot], allocated as 10 pages of 5 slots in PreparePopup;
        /// only the current page is filled by PreparePresetPage.
        /// </summary>
        private ArmySelectUnit[][] _units;
        /// <summary>
        /// Creature metadata per page and slot, same shape as _units; a null entry marks an empty
        /// slot, which EmptyPreset, CheckFullArmy, ValidatePreset and TotalLeadership all skip.
        /// </summary>
        private CreatureMetadata[][] _creatureSet;
        /// <summary>
        /// Start and end pairs read from data.intervals, already converted to local time by
        /// ReadJson.
        /// </summary>
        private DateTime[][] _intervals;
        private DateTime _arenaEndTime;
        private int _currentPage = 0;
        private bool _isLoaded = false;
        /// <summary>
        /// Prestige the player has in this arena; it decides which stage's rules apply and whether
        /// the next reward can be collected.
        /// </summary>
        private int _currentPrestige;
        private int _prestigeFactor;
        /// <summary>
        /// Reward ids, one per stage and in stage order; index i pairs with _neededPrestige[i], and
        /// Player.current.chestToCollect is the index into both.
        /// </summary>
        private List<string> _rewards = new List<string>();
        private List<int> _neededPrestige = new List<int>();
        /// <summary>
        /// Rule groups of the stage chosen by ReadJson; a preset passes if it satisfies every rule
        /// of any one group.
        /// </summary>
        private JArray _rules;
        /// <summary>
        /// Both values come from data.prestige and are only shown in the help alert text.
        /// </summary>
        private int _recoveringTime;
        private int _loweringFactor;
        
        /// <summary>
        /// Seconds left until the arena ends, counted down with unscaled frame time in UpdateTimer.
        /// </summary>
        private float _arenaEndTimeTimer;
        /// <summary>
        /// Counted down toward zero by UpdateTimer; while above zero it blocks RefreshDuel and
        /// keeps RefreshButton from running.
        /// </summary>
        private float _cooldownTimer;

        /// <summary>
        /// Set when a battle search starts; while the matching popup object is alive, further start
        /// taps are ignored.
        /// </summary>
        private PvpMatchingPopup _matchingPopup;

        /// <summary>
        /// Maps rule kind to value to localized label. Its keys also serve as the list of rule
        /// kinds that ValidatePreset and ParseRules act on; any other key in a rule object is
        /// skipped.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> _rulesPreset;
        /// <summary>
        /// Reward id to display name, used in the progress text of RefreshBottom.
        /// </summary>
        private Dictionary<string, string> _chests;
        private ChestDuels _chest;
        /// <summary>
        /// Last duel availability seen; UpdateTimer compares it with the chest's live value so
        /// RefreshDuel runs when it changes.
        /// </summary>
        private bool _duelAvailable;

        /// <summary>
        /// Runs before loading; it clears the loaded flag so CheckLoading reports loading until the
        /// coroutine finishes.
        /// </summary>
        protected override void OnPreConfigure()
        {
            _isLoaded = false;
            var type = Player.current.cache.registerType;
            var provider = RegisterProvider.GetRegisterProvider(type);
            // Accounts that have friends get the four-tab bar: buttons moved to fixed x positions
            // and narrowed to 0.72 width scale so four fit. Otherwise the three-tab bar is shown
            // and the friends button is hidden.
            if (provider.hasFriends)
            {
                top3.gameObject.SetActive(false);
                top4.gameObject.SetActive(true);
                    
                duelButton.transform.localPosition = new Vector3(-247, duelButton.transform.localPosition.y, duelButton.transform.localPosition.z);
                topButton.transform.localPosition = new Vector3(-78, topButton.transform.localPosition.y, topButton.transform.localPosition.z);
                friendsButton.transform.localPosition = new Vector3(90, friendsButton.transform.localPosition.y, friendsButton.transform.localPosition.z);
                onlineArenaButtonSprite.transform.localPosition = new Vector3(259, onlineArenaButtonSprite.transform.localPosition.y, onlineArenaButtonSprite.transform.localPosition.z);

                onlineArenaButtonSprite.scale = new Vector2(0.72f, 1.1f);
                topButton.GetComponent<PPSprite>().scale = new Vector2(0.72f, 1.1f);
                friendsButton.GetComponent<PPSprite>().scale = new Vector2(0.72f, 1.1f);
                duelButton.GetComponent<PPSprite>().scale = new Vector2(0.72f, 1.1f);
            }
            else
            {
                top4.gameObject.SetActive(false);
                top3.gameObject.SetActive(true);
                friendsButton.transform.gameObject.SetActive(false);
                onlineArenaButtonSprite.transform.gameObject.SetActive(true);
            }
            
            // The "level" entry is empty because level rules are read from min and max fields, but
            // it still has to exist as a key or level rules would be skipped as unknown.
            // ParseRules looks each rule's count up under "count", so only counts "1" to "5" have
            // a label.
            _rulesPreset = new Dictionary<string, Dictionary<string, string>>(){
                {"faction", new Dictionary<string, string>{
                    {"academy", Localization.GetMessage("Factions.Academy.TitleNominative")},
                    {"knights", Localization.GetMessage("Factions.Knights.TitleNominative")},
                    {"pirates", Localization.GetMessage("Factions.Pirates.TitleNominative")},
                    {"rogues", Localization.GetMessage("Factions.Rogues.TitleNominative")},
                    {"undead", Localization.GetMessage("Passives.Undead.Title")},
                    {"orcs", Localization.GetMessage("Factions.Orcs.TitleNominative")},
                    {"northern", Localization.GetMessage("Factions.Northern.TitleNominative")}
                }},
                {"profession", new Dictionary<string, string>{
                    {"archer", Localization.GetMessage("Attributes.LeadershipArchers.Title")},
                    {"defender", Localization.GetMessage("Attributes.LeadershipDefenders.Title")},
                    {"mage", Localization.GetMessage("OnlineArenaPopup.Mage")},
                    {"warrior", Localization.GetMessage("OnlineArenaPopup.Warrior")}
                }},
                {"gender", new Dictionary<string, string>{
                    {"male", Localization.GetMessage("OnlineArenaPopup.Male")},
                    {"female", Localization.GetMessage("OnlineArenaPopup.Female")},
                    {"beast", Localization.GetMessage("OnlineArenaPopup.Beast")}
                }},
                {"level", new Dictionary<string, string>{}},
                {"count", new Dictionary<string, string>{
                    {"1", Localization.GetMessage("OnlineArenaPopup.SquadOne")},
                    {"2", Localization.GetMessage("OnlineArenaPopup.SquadTwo")},
                    {"3", Localization.GetMessage("OnlineArenaPopup.SquadThree")},
                    {"4", Localization.GetMessage("OnlineArenaPopup.SquadFour")},
                    {"5", Localization.GetMessage("OnlineArenaPopup.Squads")}
                }}
            };
            // Keys are the reward ids DoReward switches on; the (xN) suffix matches the slot count
            // that DoReward passes for that size.
            _chests = new Dictionary<string, string>
            {
                {"chestRandomTiny", Localization.GetMessage("OnlineArenaPopup.RandomChest") + " (x1)"},
                {"chestRandomSmall", Localization.GetMessage("OnlineArenaPopup.RandomChest") + " (x2)"},
                {"chestRandomAverage", Localization.GetMessage("OnlineArenaPopup.RandomChest") + " (x3)"},
                {"chestRandomLarge", Localization.GetMessage("OnlineArenaPopup.RandomChest") + " (x4)"},
                {"chestRandomHuge", Localization.GetMessage("OnlineArenaPopup.RandomChest") + " (x5)"},
                {"chestNormal", Localization.GetMessage("OnlineArenaPopup.NormalChest")},
                {"chestPremiumSmall", Localization.GetMessage("OnlineArenaPopup.EliteChest")},
                {"chestDuels", Localization.GetMessage("OnlineArenaPopup.DuelChest")},
                {"chestWithLegend", Localization.GetMessage("OnlineArenaPopup.LegendChest")},
                {"chestPremium", Localization.GetMessage("OnlineArenaPopup.LegendaryChest")},
                {"chestResourceTiny", Localization.GetMessage("OnlineArenaPopup.ResourceChest") + " (x1)"},
                {"chestResourceSmall", Localization.GetMessage("OnlineArenaPopup.ResourceChest") + " (x2)"},
                {"chestResourceAverage", Localization.GetMessage("OnlineArenaPopup.ResourceChest") + " (x3)"},
                {"chestCreatureTiny", Localization.GetMessage("OnlineArenaPopup.RandomCreatureChest") + " (x1)"},
                {"chestCreatureSmall", Localization.GetMessage("OnlineArenaPopup.RandomCreatureChest") + " (x2)"},
                {"chestCreatureAverage", Localization.GetMessage("OnlineArenaPopup.RandomCreatureChest") + " (x3)"},
                {"chestCreatureLarge", Localization.GetMessage("OnlineArenaPopup.RandomCreatureChest") + " (x4)"},
                {"chestCreatureHuge", Localization.GetMessage("OnlineArenaPopup.RandomCreatureChest") + " (x5)"},
                {"chestArenaTiny", Localization.GetMessage("OnlineArenaPopup.ArenaChest") + " (x1)"},
                {"chestArenaSmall", Localization.GetMessage("OnlineArenaPopup.ArenaChest") + " (x2)"},
                {"chestArenaAverage", Localization.GetMessage("OnlineArenaPopup.ArenaChest") + " (x3)"},
                {"chestArenaLarge", Localization.GetMessage("OnlineArenaPopup.ArenaChest") + " (x4)"},
                {"chestArenaHuge", Localization.GetMessage("OnlineArenaPopup.ArenaChest") + " (x5)"},
            };
        }

        /// <summary>
        /// True while the arena data is not yet loaded.
        /// </summary>
        protected override bool CheckLoading()
        {
            return !_isLoaded;
        }

        protected override void OnConfigure()
        {
            // The chest must be stored before the timers or RefreshDuel read its availability,
            // secondsToDuel and diamondsToDuel.
            _chest = Player.current.chestDuels;
            StartCoroutine(OnlineArenaPopupCoroutine());
            _duelAvailable = _chest.isDuelAvailable;
            // If the coroutine has not finished loading, RefreshDuel returns at once; after
            // loading, UpdateTimer keeps the duel panel current.
            RefreshDuel();
            friendsButton.Tap = b =>
            {
                // Rating is read before Close so the value is captured while this popup is still
                // active.
                var rating = Player.current.cache.rating;
                Close();
                var popup = Spawn(duelsFriendsPopupPrototype);
                popup.myRating = rating;
            };
            topButton.Tap = b =>
            {
                var rating = Player.current.cache.rating;
                Close();
                // Spawns the popup referenced by the tapped button rather than
                // duelsTopPopupPrototype, and casts it to DuelsTopPopup, so that reference must
                // hold one.
                var popup = (DuelsTopPopup) Spawn(b.ObjectReference.GetComponent<Popup>());
                popup.rating = rating;
            };
            duelButton.Tap = b =>
            {
                Close();
                Spawn(duels2PopupPrototype);
            };
        }

        /// <summary>
        /// Rebuilds the five slot views of _currentPage from the player's picked units and fills
        /// that page's _creatureSet row.
        /// </summary>
        void PreparePresetPage()
        {
           
            leftArrow.IsEnabled = _currentPage > 0;
            rightArrow.IsEnabled = _currentPage < 8;
            // GetPickedUnit below takes only a slot index, so the page is stored on the player
            // before the slots are read.
            Player.current.currentPreset = _currentPage;

            // Clears the previous page's slot objects before new ones are created under the same
            // container.
            foreach (Transform child in unitContainer.transform)
            {
                Destroy(child.gameObject);
            }
            var index = 0;

            // Builds the order in which slots fill positions from the middle outward. With length
            // 5 the middle is 2, and the loop yields 1, 3, 0, 4 after it, so availMap is [2, 1, 3,
            // 0, 4]: slot 0 sits in the centre, slot 1 to its left, slot 2 to its right, and so
            // on.
            var availMap = new int[5];
            {
                var middleIndex = availMap.Length / 2;
                var mult = -1;
                availMap[0] = middleIndex;

                for (var k = 1; k < availMap.Length; ++k)
                {
                    availMap[k] = middleIndex + mult;
                    mult *= -1;
                    if (k%2 == 0 && k > 1)
                        mult--;
                }
            }

            for (var i = 0; i < 5; ++i)
            {
                var unit = Instantiate(unitPrototype);
                var slot = new GameObject(i.ToString());
                unit.transform.parent = slot.transform;

                slot.transform.parent = unitContainer;
                // Position is -233 plus 99 per column, so slot 0 (column 2) lands at x -35 and
                // slot 3 (column 0) at -233.
                slot.transform.localPosition = new Vector3(-233 + availMap[index++]*99, -86f, -1f);
                var unitTransform = unit.transform;
                unitTransform.parent = slot.transform;
                unitTransform.localPosition = Vector3.zero;
                unitTransform.localScale = Vector3.one;
                _units[_currentPage][i] = unit;
                // Chains the unit's opacity to this popup's controller so slots fade together with
                // the popup.
                unit.opacityController.opacityController = opacityController;
                // Starts each slot blank; the second loop fills it once the player's unit is read.
                unit.Set(null);
                unit.selected = OnSelectUnit;
            }

            // Fills each slot from the player's picked unit and chooses how the count label is
            // coloured.
            for (var i = 0; i < 5; ++i)
            {
                var unitData = Player.current.GetPickedUnit(i);
                // Null when the slot has no unit or the unit name has no metadata, which marks the
                // slot as empty for every other check.
                _creatureSet[_currentPage][i] = unitData != null ? CreatureMetadata.Find(unitData.name) : null;
                _units[_currentPage][i].Set(_creatureSet[_currentPage][i]);
                _units[_currentPage][i].opacityController.opacity = 1f;
                _units[_currentPage][i].starSprite.opacity = 0;
                _units[_currentPage][i].starLabel.opacity = 0;
                CreatureMetadata metadata;
                // Empty slots hide the shade and open the shop on tap instead of the unit
                // selection handler.
                if (unitData == null || (metadata = CreatureMetadata.Find(unitData.name)) == null)
                {
                    _units[_currentPage][i].shadeSprite.opacity = 0;
                    _units[_currentPage][i].button.Tap = b => Spawn(shopPopupPrototype);
                    continue;
                }

                int penaltyIndex;
                // Reads the slot again to get the morale penalty index that both the maximum and
                // the shown amount depend on.
                var slot = Player.current.GetPickedUnit(i, out penaltyIndex);
                // Largest squad size after the morale penalty, used as the denominator in the
                // coloured label.
                var max = CreatureMetadata.ApplyMoralePenalty(metadata.GetMaxCreatures(), penaltyIndex);
                var colorB = RalteNex.Extensions.ToHex(CommonUI.current.negativeLightColor);
                _units[_currentPage][i].countLabel.transform.localPosition = new Vector3(
                    0, 0, -1);
                _units[_currentPage][i].count = unitData.GetAmount(penaltyIndex);

                // Takes the "amount/max" form only when the slot's unit matches this creature and
                // the penalty table entry is negative; the table is read with an offset of 4, so a
                // penaltyIndex of -4 reads entry 0.
                if (slot != null && slot.name == metadata.className && CreatureMetadata.MoraleAmountPenalty[penaltyIndex + 4] < 0)
                {
                    // Amount is orange while below max, otherwise the negative colour; the "/max"
                    // part is always in the negative colour. For amount 7 and max 10 the label
                    // reads 7 in orange followed by "/10".
                    _units[_currentPage][i].countLabel.text =
                        string.Format(
                            "<color=#{0}>{1}</color><color=#{3}>/{2}</color>",
                            unitData.GetAmount(penaltyIndex) < max ? "ff9955" : colorB,
                            unitData.GetAmount(penaltyIndex), max, colorB);
                }
                else
                    _units[_currentPage][i].countLabel.text = metadata.GetAmountLabel(unitData.GetAmount(penaltyIndex),
                        "#55d400", "#ff9955");
            }
        }

        /// <summary>
        /// Closing is refused with an alert while the current page has no unit, and does nothing
        /// until the base popup reports ready.
        /// </summary>
        private void OnCloseTap(PPButtonBase b)
        {
            if (EmptyPreset())
            {
                AlertPopup.Create(Localization.GetMessage("ArmySelectPopup.EmptyPreset"));
                return;
            }

            if (!isReady)
                return;

            Close();
        }

        /// <summary>
        /// Runs the checks in order and stops at the first that fails, each with its own message:
        /// duel preparation (diamonds), empty preset, full army when the player's vars demand it,
        /// stage rules, and finally leadership, which only asks for confirmation.
        /// </summary>
        private void OnStartBattleTap()
        {
            if (!_chest.PrepareDuel())
            {
                DiamondShopPopup.ShowNotEnough();
                return;
            }

            if (EmptyPreset())
            {
                AlertPopup.Create(Localization.GetMessage("ArmySelectPopup.EmptyPreset"));
                return;
            }

            if (Player.current.cache.vars.needFullArmy && !CheckFullArmy())
            {
                AlertPopup.Create(string.Format(Localization.GetMessage("OnlineArenaPopup.FullSquad"), Player.current.cache.vars.fullArmyAmount));
                return;
            }

            if (!ValidatePreset())
            {
                AlertPopup.Create(Localization.GetMessage("OnlineArenaPopup.SquadForArena"));
                return;
            }

            // Too little leadership is allowed: a Yes answer still starts the battle.
            if (TotalLeadership() < leadership)
            {
                PromptPopup.Create(Localization.GetMessage("OnlineArenaPopup.LowArmy")).onResult =
                    p =>
                    {
                        if (p.result == PromptPopupResult.Yes)
                            StartBattle();
                    };
                return;
            }

            StartBattle();
        }

        /// <summary>
        /// Closes this popup and opens the matching popup for the current arena id with the
        /// trim-leadership setting.
        /// </summary>
        private void StartBattle()
        {
            Close();
            RefreshDuel();
            _matchingPopup = PvpMatchingPopup.Create(new DuelsMatching(Player.current.duelSettings.pvpTrimLeadership, Player.current.onlineArenaId));
            // Called back by the matching popup to use up a duel; the player is saved only when
            // ConsumeDuel succeeds, and false is passed back otherwise.
            _matchingPopup.onConsumeDuel = cooldown =>
            {
               if (!Player.current.chestDuels.ConsumeDuel(cooldown))
                    return false;
                SaveManager.current.Save(Player.current);
                return true;
            };
            // Marks the coming battle as an online arena battle for code that runs once the match
            // is found.
            Player.current.onlineArenaBattle = true;
        }

        /// <summary>
        /// Start button handler. It ignores taps while a matching popup is alive, and when no duel
        /// is available it first asks the player to confirm speeding up the wait.
        /// </summary>
        void OnBattleNewTap(PPButtonBase obj)
        { 
            if (_matchingPopup)
                return;
            if (!_duelAvailable)
            {
                var prompt = PromptPopup.Create(Localization.GetMessage("Duels2Popup.SpeedWaiting"));
                prompt.onResult = p =>
                {
                    if (p.result == PromptPopupResult.Yes)
                        OnStartBattleTap();
                };
                return;
            }
            OnStartBattleTap();
        }
      
        /// <summary>
        /// Log payload naming this popup as the source and the stage index whose reward is granted.
        /// </summary>
        JObject MakeLogExtra(int index)
        {
            var extra = new JObject(2);
            extra.Add("source", "onlineArena");
            extra.Add("arenaStage", index);
            return extra;
        }

        void CollectReward(PPButtonBase b)
        {
            StartCoroutine(DoReward());
        }

        /// <summary>
        /// Grants the reward of stage Player.current.chestToCollect, waiting for chest coroutines
        /// where the chest type needs one, then advances the index, saves and redraws the bottom
        /// panel.
        /// </summary>
        IEnumerator DoReward()
        {
            var index = Player.current.chestToCollect;

            // Stops without granting or advancing when the index is outside either list or the
            // player's prestige has not reached that stage.
            if (index < 0 || index >= _rewards.Count)
                yield break;

            if (index >= _neededPrestige.Count)
                yield break;

            if (_currentPrestige < _neededPrestige[index])
                yield break;

            var reward = _rewards[index];
            // A reward id with no case here grants nothing, yet the index below still advances
            // past it.
            switch (reward)
            {
                // Resource chests are granted synchronously; countSlots and id set the size, from
                // 1 slot for Tiny to 3 for Average.
                case "chestResourceTiny":
                    var chestResourcesTypeTiny = new Tables.ChestResourcesType {countSlots = 1, id = "Tiny"};
                    CommonUI.current.MakeChestResultPopup(
                        Tables.ConsumeChestResources(Player.current, chestResourcesTypeTiny,  MakeLogExtra(index)),
                        ChestResultType.Resources);
                    break;
                case "chestResourceSmall":
                    var chestResourcesTypeSmall = new Tables.ChestResourcesType {countSlots = 2, id = "Small"};
                    CommonUI.current.MakeChestResultPopup(
                        Tables.ConsumeChestResources(Player.current, chestResourcesTypeSmall,  MakeLogExtra(index)),
                        ChestResultType.Resources);
                    break;
                case "chestResourceAverage":
                    var chestResourcesTypeAverage = new Tables.ChestResourcesType {countSlots = 3, id = "Average"};
                    CommonUI.current.MakeChestResultPopup(
                        Tables.ConsumeChestResources(Player.current, chestResourcesTypeAverage, MakeLogExtra(index)),
                        ChestResultType.Resources);
                    break;
                // Random chests of size 1 to 5 run as coroutines, and this one waits for each to
                // finish before the index advances.
                case "chestRandomTiny":
                    var tinyChest = new ChestRandom();
                    yield return StartCoroutine(tinyChest.ConsumeUnconditionally(1, MakeLogExtra(index)));
                    break;
                case "chestRandomSmall":
                    var smallChest = new ChestRandom();
                    yield return StartCoroutine(smallChest.ConsumeUnconditionally(2, MakeLogExtra(index)));
                    break;
                case "chestRandomAverage":
                    var averageChest = new ChestRandom();
                    yield return StartCoroutine(averageChest.ConsumeUnconditionally(3, MakeLogExtra(index)));
                    break;
                case "chestRandomLarge":
                    var largeChest = new ChestRandom();
                    yield return StartCoroutine(largeChest.ConsumeUnconditionally(4, MakeLogExtra(index)));
                    break;
                case "chestRandomHuge":
                    var hugeChest = new ChestRandom();
                    yield return StartCoroutine(hugeChest.ConsumeUnconditionally(5, MakeLogExtra(index)));
                    break;
                case "chestNormal":
                    var normal = new ChestNormal();
                    // The -1 argument is used for the plain normal chest, while the creature
                    // chests below pass 1 to 5; a result popup opens only if the chest produced
                    // results.
                    yield return StartCoroutine(normal.ConsumeUnconditionally(MakeLogExtra(index), -1));
                    if (normal.result != null)
                    {
                        var normalPopup = Spawn(resultPopupPrototype);
                        normalPopup.results = normal.result;
                    }
                    break;
                case "chestPremiumSmall":
                    var premiumSmall = new ChestPremiumSmall();
                    yield return StartCoroutine(premiumSmall.ConsumeUnconditionally(MakeLogExtra(index), null));
                    break;
                case "chestWithLegend":
                    var premiumWithLegend = new ChestPremium();
                    yield return StartCoroutine(premiumWithLegend.ConsumeWithLegendUnconditionally(MakeLogExtra(index)));
                    break;
                case "chestPremium":
                    var premium = new ChestPremium();
                    yield return StartCoroutine(premium.ConsumeUnconditionally(MakeLogExtra(index), null));
                    break;
                case "chestCreatureTiny":
                    var creatureTiny = new ChestNormal();
                    yield return StartCoroutine(creatureTiny.ConsumeUnconditionally(MakeLogExtra(index), 1));
                    if (creatureTiny.result != null)
                    {
                        var creatureTinyPopup = Spawn(resultPopupPrototype);
                        creatureTinyPopup.results = creatureTiny.result;
                    }
                    break;
                case "chestCreatureSmall":
                    var creatureSmall = new ChestNormal();
                    yield return StartCoroutine(creatureSmall.ConsumeUnconditionally(MakeLogExtra(index), 2));
                    if (creatureSmall.result != null)
                    {
                        var creatureSmallPopup = Spawn(resultPopupPrototype);
                        creatureSmallPopup.results = creatureSmall.result;
                    }
                    break;
                case "chestCreatureAverage":
                    var creatureAverage = new ChestNormal();
                    yield return StartCoroutine(creatureAverage.ConsumeUnconditionally(MakeLogExtra(index), 3));
                    if (creatureAverage.result != null)
                    {
                        var creatureAveragePopup = Spawn(resultPopupPrototype);
                        creatureAveragePopup.results = creatureAverage.result;
                    }
                    break;
                case "chestCreatureLarge":
                    var creatureLarge = new ChestNormal();
                    yield return StartCoroutine(creatureLarge.ConsumeUnconditionally(MakeLogExtra(index), 4));
                    if (creatureLarge.result != null)
                    {
                        var creatureLargePopup = Spawn(resultPopupPrototype);
                        creatureLargePopup.results = creatureLarge.result;
                    }
                    break;
                case "chestCreatureHuge":
                    var creatureHuge = new ChestNormal();
                    yield return StartCoroutine(creatureHuge.ConsumeUnconditionally(MakeLogExtra(index),5));
                    if (creatureHuge.result != null)
                    {
                        var creatureHugePopup = Spawn(resultPopupPrototype);
                        creatureHugePopup.results = creatureHuge.result;
                    }
                    break;
                // Arena chests are rolled synchronously by GenerateArenaChestResults, which also
                // applies and logs them, and the returned list goes straight to the result popup.
                case "chestArenaTiny":
                    var popupArenaTiny = Spawn(resultPopupPrototype);
                    popupArenaTiny.results = GenerateArenaChestResults(MakeLogExtra(index), 1);
                    break;
                case "chestArenaSmall":
                    var popupArenaSmall = Spawn(resultPopupPrototype);
                    popupArenaSmall.results = GenerateArenaChestResults(MakeLogExtra(index), 2);
                    break;
                case "chestArenaAverage":
                    var popupArenaAverage = Spawn(resultPopupPrototype);
                    popupArenaAverage.results = GenerateArenaChestResults(MakeLogExtra(index), 3);
                    break;
                case "chestArenaLarge":
                    var popupArenaLarge = Spawn(resultPopupPrototype);
                    popupArenaLarge.results = GenerateArenaChestResults(MakeLogExtra(index), 4);
                    break;
                case "chestArenaHuge":
                    var popupArenaHuge = Spawn(resultPopupPrototype);
                    popupArenaHuge.results = GenerateArenaChestResults(MakeLogExtra(index), 5);
                    break;
            }
            // Moves on to the next stage's reward and persists it, so the same stage cannot be
            // collected twice.
            Player.current.chestToCollect++;
            Player.current.Save();
            RefreshBottom();
        }

       
        /// <summary>
        /// Tapping a filled slot opens the shop; the tapped unit is not used.
        /// </summary>
        void OnSelectUnit(ArmySelectUnit unit)
        {
           Spawn(shopPopupPrototype);
        }

        /// <summary>
        /// True when every slot on the current page is empty; the test relies on CreatureMetadata's
        /// conversion to bool.
        /// </summary>
        bool EmptyPreset()
        {
            for (var i = 0; i < 5; ++i)
                if (_creatureSet[_currentPage][i])
                    return false;

            return true;
        }
        
        
        /// <summary>
        /// Counts filled slots on the current page against the player's fullArmyAmount; with 3
        /// filled and 4 required it returns false.
        /// </summary>
        private bool CheckFullArmy()
        {
            int armyCount = 0;
            for (int i = 0; i < 5; ++i)
            {
                if (_creatureSet[_currentPage][i])
                    armyCount++;
            }
            return armyCount >= Player.current.cache.vars.fullArmyAmount;
        }

        /// <summary>
        /// Toggles the player's trim-leadership duel setting, which StartBattle passes to matching,
        /// and shows its checkmark only when on.
        /// </summary>
        void OnTrimLeadershipTap(PPButtonBase obj)
        {
            var icon = obj.GetComponent<PPSprite>();
            Player.current.duelSettings.pvpTrimLeadership = !Player.current.duelSettings.pvpTrimLeadership;
            icon.opacity = Player.current.duelSettings.pvpTrimLeadership ? 1 : 0;
        }

        /// <summary>
        /// Groups are alternatives and the rules inside a group must all hold. Each group gets
        /// fresh counters, so a creature counts toward every group it fits.
        /// </summary>
        bool ValidatePreset()
        {

            for (var i = 0; i < _rules.Count; ++i)
            {
                var rules = _rules[i].Object();
                var levelRule = 0;
                var factionRule = new Dictionary<string, int>
                {
                    {"academy", 0},
                    {"knights", 0},
                    {"pirates", 0},
                    {"rogues", 0},
                    {"undead", 0},
                    {"orcs", 0},
                    {"northern", 0},
                };
                var genderRule = new Dictionary<string, int>
                {
                    {"male", 0},
                    {"female", 0},
                    {"beast", 0},
                };
                var professionRule = new Dictionary<string, int>
                {
                    {"archer", 0},
                    {"defender", 0},
                    {"mage", 0},
                    {"warrior", 0},
                };
                // First pass: for each known rule, counts the filled slots that match it, keyed by
                // the rule's value so each faction, gender or profession has its own tally.
                foreach (var rule in rules)
                {
                    for (var j = 0; j < 5; j++)
                    {
                        var metadata = _creatureSet[_currentPage][j];
                        if (!metadata)
                            continue;
                        if (!_rulesPreset.ContainsKey(rule.Key))
                            continue;
                        if (rule.Key == "level")
                        {
                            if (CreatureLevelValidate(metadata, rule.Value))
                                levelRule++;
                            continue;
                        }

                        if (rule.Key == "profession")
                        {
                            if (CreatureProfessionValidate(metadata, rule.Value))
                                professionRule[rule.Value.String("profession")]++;
                            continue;
                        }

                        if (rule.Key == "gender")
                        {
                            if (CreatureGenderValidate(metadata, rule.Value))
                                genderRule[rule.Value.String("gender")]++;
                            continue;
                        }

                        if (rule.Key != "faction")
                            continue;
                        if (CreatureFactionValidate(metadata, rule.Value))
                            factionRule[rule.Value.String("faction")]++;
                    }
                }

                // A group with no rules starts invalid, so an empty group never lets a preset
                // pass.
                var groupValid = rules.Count > 0;
                // Second pass: every known rule must reach its count. For a group with two knights
                // required and one creature of level 3 to 5 required, a preset with two knights,
                // one of them level 4, passes.
                foreach (var rule in rules)
                {
                    if (!_rulesPreset.ContainsKey(rule.Key)) continue;

                    if (rule.Key == "faction")
                    {
                        if (factionRule[rule.Value.String("faction")] < rule.Value.Int("count"))
                            groupValid = false;
                    }
                    if (rule.Key == "profession")
                    {
                        if (professionRule[rule.Value.String("profession")] < rule.Value.Int("count"))
                            groupValid = false;
                    }
                    if (rule.Key == "gender")
                    {
                        if (genderRule[rule.Value.String("gender")] < rule.Value.Int("count"))
                            groupValid = false;
                    }
                    if (rule.Key == "level")
                    {
                        if (levelRule < rule.Value.Int("count"))
                            groupValid = false;
                    }
                }
                if (groupValid)
                    return true;
            }
            // Reached when no group passed, including when the stage has no groups at all.
            return false;
        }

        protected override void OnDestroy()
        {
            // Removes the listener that PreparePopup added, so the player does not call back into
            // a destroyed popup.
            Player.current.onUnitsPickedChanged.RemoveListener(OnUnitsPickedChanged);
            base.OnDestroy();
        }

        /// <summary>
        /// Follows the player's current preset when picked units change, updating the page number
        /// and rebuilding the slots.
        /// </summary>
        protected virtual void OnUnitsPickedChanged(Player player)
        {
            presetPage.text = (Player.current.currentPreset + 1).ToString();
            _currentPage = Player.current.currentPreset;
            PreparePresetPage();
        }

        /// <summary>
        /// Parses the arena response: data holds intervals, prestige settings and stages; extra
        /// holds prestige, factor, end time and arena id as strings; utc is the server's clock used
        /// to shift times to local.
        /// </summary>
        void ReadJson(JObject obj)
        {
            var data = obj.Object("data");
            _intervals = new DateTime[data.Array("intervals").Count][];
            _recoveringTime = data.Object("prestige").Int("recoveringTime");
            _loweringFactor = data.Object("prestige").Int("loweringFactor");
            var count = 0;
            foreach (JArray item in data.Array("intervals"))
            {
                var dataElements = item.ToStringArray();
                _intervals[count] = new DateTime[2];
                // Each server time is converted to local time from the server's utc and the
                // device's current UTC.
                _intervals[count][0] = Utilities.GetLocalTime(DateTime.Parse(dataElements[0]), DateTime.Parse(obj.String("utc")), DateTime.Now.ToUniversalTime());
                _intervals[count][1] = Utilities.GetLocalTime(DateTime.Parse(dataElements[1]), DateTime.Parse(obj.String("utc")), DateTime.Now.ToUniversalTime());
                count++;
            }
            var stages = data.Array("stages");
            var extra = obj.Object("extra");
            _currentPrestige = Convert.ToInt32(extra.String("Prestige"));
            _prestigeFactor = Convert.ToInt32(extra.String("Factor"));
            _arenaEndTime = Utilities.GetLocalTime(extra.DateTime("ActiveTo"), DateTime.Parse(obj.String("utc")), DateTime.Now.ToUniversalTime());

            // A different arena id means a new arena, so reward collection starts again from the
            // first stage.
            if (Player.current.onlineArenaId != Convert.ToInt32(extra.String("Id")))
            {
                Player.current.chestToCollect = 0;
                Player.current.onlineArenaId = Convert.ToInt32(extra.String("Id"));
            }

            // Rewards and prestige thresholds are appended, one pair per stage, keeping the two
            // lists aligned by index.
            foreach (var jValue in stages)
            {
                _rewards.Add(jValue.String("reward"));
                _neededPrestige.Add(jValue.Int("neededPrestige"));
            }

            // Picks the rules of the first stage whose threshold is above current prestige, or of
            // the last stage if none is. With thresholds 0, 100 and 250 and prestige 120, the loop
            // stops at the third stage. With no stages, _rules stays null.
            for (var i = 0; i < stages.Count; i++)
            {
                _rules = stages[i].Array("rules");
                if (stages[i].Int("neededPrestige") > _currentPrestige)
                    break;
            }
        }

        /// <summary>
        /// Wires up everything that depends on loaded data: help text, preset paging, buttons, the
        /// unit listener, the end timer and both panels.
        /// </summary>
        void PreparePopup()
        {
            trimLeadership.GetComponent<PPSprite>().opacity = Player.current.duelSettings.pvpTrimLeadership ? 1 : 0;
            trimLeadership.Tap = OnTrimLeadershipTap;

            // Huge crutch
            base.transform.localPosition = new Vector3(
                base.transform.localPosition.x,
                -37f,
                base.transform.localPosition.z);

            helpArenaButton.Tap = b =>
            {
                var popups = AlertPopup.Create(
                    string.Format(Localization.GetMessage("OnlineArenaPopup.ArenaDescription"), _loweringFactor, _recoveringTime));
                popups.UpdateScale(new Vector2(1.3f, 1.6f));
                popups.UpdateOffsetOkButton(new Vector3(0f, -70f, 0f));
                popups.wrapLength = 45;
            };
            
            presetPage.opacity = 1f;
            _currentPage = Player.current.currentPreset;
            presetPage.text = (_currentPage + 1).ToString();
            // Allocates 10 pages of 5 slots each; the arrows move within pages 0 to 9.
            _units = new ArmySelectUnit[10][];
            _creatureSet = new CreatureMetadata[10][];
            for (var i = 0; i < _creatureSet.Length; ++i)
            {
                _creatureSet[i] = new CreatureMetadata[5];
                _units[i] = new ArmySelectUnit[5];
            }
            // On page 0 the label stays 1 and the page does not change; otherwise the page is
            // decremented before the label is built. The page is rebuilt in either case.
            leftArrow.Tap = b =>
            {
                presetPage.text = _currentPage == 0
                    ? 1.ToString()
                    : (--_currentPage + 1).ToString();
                PreparePresetPage();
            };
            // Mirror of the left arrow, capped at page 9, shown as 10.
            rightArrow.Tap = b =>
            {
                presetPage.text = _currentPage == 9
                    ? 10.ToString()
                    : (++_currentPage + 1).ToString();
                PreparePresetPage();
            };
            startButton.Tap = OnBattleNewTap;
           

            PreparePresetPage();

            closeButton.Tap = OnCloseTap;
            // Lets the popup follow preset changes made elsewhere; OnDestroy removes it.
            Player.current.onUnitsPickedChanged.AddListener(OnUnitsPickedChanged);

           
              // Seconds until the arena ends. If the end time has passed this is zero or negative,
              // and UpdateTimer skips its loop and closes the popup at once.
              _arenaEndTimeTimer = (float)(_arenaEndTime - DateTime.Now).TotalSeconds;
              
            RefreshButton();
            RefreshBottom();
        }

        /// <summary>
        /// Builds the rules text: each rule becomes a green phrase led by its count label, phrases
        /// in a group are joined with the localized "and", and groups are joined with the localized
        /// "or" and a line break.
        /// </summary>
        void ParseRules()
        {
            var listRules = new List<string>();
            for (var i = 0; i < _rules.Count; ++i)
            {
                var rules = _rules[i].Object();
                var listRule = new List<string>();
                foreach (var rule in rules)
                {
                    if (_rulesPreset.ContainsKey(rule.Key))
                    {
                        var counter = 1;
                        // Count is read as a string key into the "count" table, while
                        // ValidatePreset reads the same field as an int.
                        var countAndFaction = _rulesPreset["count"][rule.Value.String("count")] + " ";
                       

                        // Level rules print one level when min equals max, otherwise "min-max".
                        // The first phrase of the whole text has its first letter upper-cased.
                        if (rule.Key == "level")
                        { 
                            ((JObject) rule.Value).TryGetValue("min", out JValue min);
                            string minLevel = min.ToString();
                            ((JObject) rule.Value).TryGetValue("max", out JValue max);
                            string maxLevel = max.ToString();
                            if (listRules.Count == 0 && listRule.Count == 0)
                                countAndFaction = countAndFaction[0].ToString().ToUpperInvariant() + countAndFaction.Substring(1);
                            listRule.Add("<color=#009000>" + countAndFaction +(minLevel==maxLevel?
                                minLevel: minLevel + "-" + maxLevel)
                            + " " + Localization.GetMessage("Common.LevelGenitive") + "</color>");
                            continue;
                        }

                        // Walks every field of the rule object; only values found in this kind's
                        // table add a label, so fields such as count are skipped. A space follows
                        // each label unless the counter has reached the object's field count.
                        foreach (var value in (JObject) rule.Value)
                        {
                            if (!_rulesPreset[rule.Key].ContainsKey(value.Value.ToString()))
                                continue;
                            countAndFaction += _rulesPreset[rule.Key][value.Value.ToString()] +
                                               (counter++ == ((JObject) rule.Value).Count ? string.Empty : " ");
                        }
                        if (listRules.Count == 0 && listRule.Count == 0)
                            countAndFaction = countAndFaction[0].ToString().ToUpper() + countAndFaction.Substring(1);
                        listRule.Add("<color=#009000>" + countAndFaction + "</color>");
                    }
                }
                listRules.Add(string.Join(string.Format(" {0} ", Localization.GetMessage("Common.And")), listRule.ToArray()));
            }
            arenaRules.text = string.Join(" " + Localization.GetMessage("ComplexBundleOfferPopupSlot.OrText8") 
                                                       +  "\n", listRules.ToArray());
        }

        /// <summary>
        /// Inclusive range check, so a level equal to min or max passes.
        /// </summary>
        bool CreatureLevelValidate(CreatureMetadata creature, JValue fields)
        {
            return creature.level >= fields.Int("min") && creature.level <= fields.Int("max");
        }

        bool CreatureProfessionValidate(CreatureMetadata creature, JValue fields)
        {
            // Compares the lowercased enum name with the rule value, so the rule has to use
            // lowercase names such as "archer".
            return creature.profession.ToString().ToLower() == fields.String("profession");
        }

        bool CreatureGenderValidate(CreatureMetadata creature, JValue fields)
        {
            // "beast" is not a gender value: it is tested by membership in the "animals" creature
            // group, whatever the creature's gender is.
            if (fields.String("gender") == "beast")
                return Tables.CreatureGroups["animals"].Contains(creature.className);
            return fields.String("gender") == creature.gender.ToString().ToLower();
        }

        bool CreatureFactionValidate(CreatureMetadata creature, JValue fields)
        {
            return creature.faction.ToString().ToLower() == fields.String("faction");
        }

        /// <summary>
        /// Holds a loading popup while the arena request runs, waits until the loading popup object
        /// is gone, and closes this popup on any non-zero status.
        /// </summary>
        IEnumerator OnlineArenaPopupCoroutine()
        {
            _isLoaded = false;
            var loadingPopup = LoadingPopup.Create(Localization.GetMessage("Common.Loading"), 0.5f);
            using (var r = Remote.current.GetOnlineArena())
            {
                while (r.status == RemoteRequestStatus.Working)
                    yield return null;
                loadingPopup.Close();
                while (loadingPopup)
                    yield return null;
                if (r.status != 0)
                {
                    Close();
                    yield break;
                }
                // Order matters: ParseRules needs _rules from ReadJson, and PreparePopup needs the
                // end time and prestige data before it starts the timer and draws the panels.
                ReadJson(r.result);
                ParseRules();
                PreparePopup();
                StartCoroutine(UpdateTimer());
                // Setting this last keeps CheckLoading reporting loading until the popup is fully
                // wired.
                _isLoaded = true;
            }
        }

        /// <summary>
        /// Shows either the start text and prestige factor, or the cooldown group with seconds and
        /// diamond cost. It does nothing before loading or while _cooldownTimer runs.
        /// </summary>
        void RefreshDuel()
        {
            if (!_isLoaded || _cooldownTimer > 0)
                return;
            startButtonText.opacity = cooldownToArenaGroup.opacity = prestigeText.opacity = _duelAvailable ? 1 : 0;
            cooldownGroup.opacity = !_duelAvailable ? 1 : 0;
            if (!_duelAvailable)
            {
                cooldownBattleTimer.Set(_chest.secondsToDuel);
                cooldownBattleCost.Set(_chest.diamondsToDuel);
            }
        }
        
        /// <summary>
        /// Has three states: the next stage is not reached (progress text), it is reached (collect
        /// button), or every stage is collected (final message and prestige).
        /// </summary>
        void RefreshBottom()
        {
            if (Player.current.chestToCollect < _neededPrestige.Count)
            {
                var index = Mathf.Min(Player.current.chestToCollect, _neededPrestige.Count - 1);

                if (_currentPrestige < _neededPrestige[index])
                {
                    rewardButtonOpacity.opacity = 0f;
                    toRewardOpacity.opacity = 1f;
                    arenaEndTimerOpacity.opacity = 1f;
                    rewardButton.Tap = null;

                    // Stage numbers are shown from 1, so chestToCollect 1 reads as stage 2. With
                    // prestige 120 and a threshold of 150, the reward line shows 120, 150 and that
                    // stage's chest name.
                    toReward.text = string.Format(Localization.GetMessage("OnlineArenaPopup.Stage"), Player.current.chestToCollect + 1);
                    mainToReward.text = string.Format(Localization.GetMessage("OnlineArenaPopup.Reward"),
                        _currentPrestige, _neededPrestige[index], _chests[_rewards[index]]);
                    horizontalLayout.Layout();

                }
                else
                {
                    rewardButtonOpacity.opacity = 1f;
                    toRewardOpacity.opacity = 0f;
                    arenaEndTimerOpacity.opacity = 0f;
                    rewardButton.Tap = CollectReward;
                }
            }
            else
            {
                rewardButtonOpacity.opacity = 0f;
                toRewardOpacity.opacity = 1f;
                arenaEndTimerOpacity.opacity = 1f;

                rewardButton.Tap = null;

                toReward.text = Localization.GetMessage("OnlineArenaPopup.AllCollect");
                mainToReward.text = _currentPrestige.ToString();
                horizontalLayout.Layout();
            }
        }

        /// <summary>
        /// Puts the start button back in its ready state and hides the cooldown visuals;
        /// UpdateTimer calls it every frame while _cooldownTimer is zero.
        /// </summary>
        void RefreshButton()
        {
            cooldownTimer.gameObject.gameObject.SetActive(false);
            prestigeText.text = string.Format(Localization.GetMessage("OnlineArenaPopup.PrestigeFactor"), 
                _prestigeFactor);
            startButton.Tap = OnBattleNewTap;
            startButtonText.text = Localization.GetMessage("OnlineArenaPopup.ToArena");
            cooldownTimerIcon.opacity = 0;
        }

        /// <summary>
        /// Runs once per frame until the arena ends, using unscaled time so pausing or slowing game
        /// time does not stop the countdown.
        /// </summary>
        IEnumerator UpdateTimer()
        {
            while (_arenaEndTimeTimer > 0)
            {
                var isAvailable = _chest.isDuelAvailable;
                // Availability changes are applied only when no local cooldown is running, so
                // RefreshDuel sees the new value.
                if (isAvailable != _duelAvailable && _cooldownTimer <= 0)
                {
                    _duelAvailable = isAvailable;
                    RefreshDuel();
                }

                // Keeps the cooldown timer and diamond price current every frame while no duel is
                // available.
                if (!isAvailable)
                {
                    cooldownBattleTimer.Set(_chest.secondsToDuel);
                    cooldownBattleCost.Set(_chest.diamondsToDuel);
                }

                _arenaEndTimeTimer = Math.Max(0f, _arenaEndTimeTimer - Time.unscaledDeltaTime);
                _cooldownTimer = Math.Max(0f, _cooldownTimer - Time.unscaledDeltaTime);
                arenaEndTimeTimer.Set(Mathf.RoundToInt(_arenaEndTimeTimer));
                if (_cooldownTimer > 0)
                {
                    cooldownTimer.Set(Mathf.RoundToInt(_cooldownTimer));
                    
                }
                else
                {
                    RefreshButton();
                    RefreshDuel();
                }

                yield return null;
            }

            // When the arena ends, this popup is replaced by a fresh one that reloads the arena
            // from the server.
            Close();
            Popup.Spawn(onlineArenaPopupPrototype);
            yield break;
        }
        
        /// <summary>
        /// Rolls countSlots drops, applies all of them to the player, logs them as "arena_chest"
        /// merged with extraLog, and returns them for display.
        /// </summary>
        public List<ChestResult> GenerateArenaChestResults(JObject extraLog, int countSlots)
        {
            // Relative weights of the four rareness bands, 1244 in all; the roll below is split
            // across them in this order.
            const int noRare = 1000;
            const int rare = 200;
            const int epic = 40;
            const int legendary = 4;
            var results = new List<ChestResult>(countSlots);
            var player = Player.current;

            // Candidates are unlocked creatures the player's level and factions allow, up to
            // Legend, sorted by rareness ascending so each rareness forms one contiguous run for
            // the binary searches.
            var creatures = CreatureMetadata.FindFilterSortUnlocked(
                c => c.minLevel <= player.level && player.GetFaction(c.faction) != null && c.rareness <= CreatureRareness.Legend,
                (a, b) => (int) a.rareness - (int) b.rareness);
            
            for (var i = 0; i < countSlots; ++i)
            {
                // Each slot first rolls for an arena sphere, compared against the player's
                // configured drop probability; a hit fills the slot and skips the creature roll.
                var spawnedArenaSphere = player.GetRandomValue(GameRandomType.Drop);
                if (spawnedArenaSphere < player.cache.vars.arenaSphereDropProbability)
                {
                    results.Add(new ChestResultResources("arena_sphere", 1));
                    continue;
                }
                
                // Walks the bands by subtraction. A roll of 1210 is past 1000, leaves 210, is past
                // 200, leaves 10, which is under 40, so the slot gets an Elite creature.
                var slotRareness = player.GetRandomValue(GameRandomType.Drop, 0,
                    noRare + rare + epic + legendary);
                int rareness;
                if (slotRareness < noRare)
                    rareness = (int) CreatureRareness.Common;
                else
                {
                    slotRareness -= noRare;
                    if (slotRareness < rare)
                        rareness = (int) CreatureRareness.Rare;
                    else
                    {
                        slotRareness -= rare;
                        if (slotRareness < epic)
                            rareness = (int) CreatureRareness.Elite;
                        else
                            rareness = (int) CreatureRareness.Legend;
                    }
                }
                
                // If no candidate has the rolled rareness, it steps down one rareness at a time; a
                // slot with no candidate at any level down to Common adds nothing, so the list can
                // be shorter than countSlots.
                for (; rareness >= (int)CreatureRareness.Common; --rareness)
                {
                    // Finds the run of this rareness in the sorted list: start is its first entry,
                    // and end is the first entry of the next rareness. A negative end is the
                    // complement of the insertion point, which marks where the run stops.
                    var start = creatures.BinarySearchFirst(rareness, (c, v) => (int)c.rareness - v);
                    if (start < 0) continue;
                    var end = creatures.BinarySearchFirst(rareness + 1, (c, v) => (int) c.rareness - v);
                    if (end < 0)
                        end = ~end;
                    if (end <= start) continue;
                    var index = player.GetRandomValue(GameRandomType.Drop, start, end);
                    var unit = creatures[index];
                    results.Add(new ChestResultUnit(unit, 1));
                    break;
                }
            }

            // Results are applied to the player here, so callers must not apply them again.
            foreach (var result in results)
                result.Apply();
            var logExtraBase = new JObject(2);
            logExtraBase.Add("id", "arena_chest");
            var logExtra = logExtraBase.AppendExtra(extraLog);
            Core.Chest.FillLog(logExtra, results);
            Player.current.LogAction("chest", logExtra);
           
            return results;
        }
        
        /// <summary>
        /// Sums leadership times squad size over filled slots; two slots of leadership 3 with 10
        /// units and 5 with 4 units give 30 + 20 = 50.
        /// </summary>
        private int TotalLeadership()
        {
            var leadership = 0;
            for (var i = 0; i < 5; ++i)
            {
                var metadata = _creatureSet[_currentPage][i];
                var unit = _units[_currentPage][i];
                if (metadata != null && unit != null)
                    leadership += metadata.leadership*unit.count;
            }

            return leadership;
        }
    }
}

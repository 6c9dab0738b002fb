/*
 * Keeps the player's progress in local files and sends it to the server. Save takes a snapshot of
 * the player into a single pending SaveResult, which is reused while a save is queued so later
 * calls replace its contents. If no save coroutine is running, Save starts Process on the helper
 * component. Process takes each pending snapshot in turn and writes the cache and full save files,
 * stopping there when nothing important changed. Otherwise it sends a remote save, maps any error
 * to a status, and on success clears the player's dumped data and rewrites the full file. Load and
 * LoadCache read the files back through result objects that are polled until the storage read
 * completes, and DoAwake must create the storage before any of these run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using RalteNex;
using PPTech;
using UnityEngine;
using RalteNex;

namespace BravelandOnline.Core
{
    public class SaveManager : GlobalSingleton2<SaveManager, SaveManager.Helper>
    {
        /// <summary>
        /// One snapshot of the player used both for file writing and for the remote save; the
        /// *Cookie fields come from the player's dump calls and are passed back to the matching
        /// clear calls after a successful remote save.
        /// </summary>
        class SaveResult : ISaveManagerSaveResult, ISaveManagerResult
        {
            public string SessionToken;
            public JObject Save;
            public DateTime lastTimeSaveUtc;
            public string Log;
            public int LogCookie;
            public JValue ConsumedParcels;
            public int ConsumedParcelsCookie;
            public JValue OffersEnded;
            public int OffersEndedCookie;
            public JObject Extra;
            public JValue Cache;

            public bool IsImportant;

            /// <summary>
            /// Set from Save's isLocalSave; such snapshots are never sent to the server.
            /// </summary>
            public bool isLocalSave;

            #region ISaveManagerSaveResult

            public bool IsCompleted { get; set; }
            public bool IsSuccessful { get; set; }
            public SaveManagerSaveResultStatus Status { get; set; }
            #endregion

            /// <summary>
            /// Decides whether a snapshot must go to the server even when the last server save is
            /// less than five days old. That happens when the flag is set, the log is non-empty,
            /// there are consumed parcels or ended offers, the save holds exchange operations, or
            /// Extra has a positive stars value.
            /// </summary>
            public bool CheckImportant()
            {
                if (IsImportant || !string.IsNullOrEmpty(Log) || ConsumedParcels != null
                    || !Save.IsNull("exchangeOperations") || OffersEnded != null)
                    return true;
                if (Extra.Int("stars") > 0)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Result of reading the full save file; Process parses it once the storage read completes,
        /// and RecoverPlayer applies it to a player.
        /// </summary>
        class LoadResult : ISaveManagerLoadResult, IEnumerator, ISaveManagerResult
        {
            public JObject Save;
            public DateTime lastTimeSaveUtc;
            public string Log;
            public JValue ConsumedParcels;
            public JValue OffersEnded;
            public SaveStorageReadResult Reader;

            public bool IsCompleted { get; set; }

            public bool IsSuccessful { get; set; }

            public bool IsImportant { get; set; }

            public string SessionToken { get; set; }

            /// <summary>
            /// True only when a save was parsed and its level is above zero.
            /// </summary>
            public bool HasData { get { return Save != null && Save.Int("level") > 0; } }

            public bool CheckImportant()
            {
                return IsImportant || !PPText.IsNullOrWhiteSpace(Log) || ConsumedParcels != null
                    || !Save.IsNull("exchangeOperations") || OffersEnded != null;
            }

            /// <summary>
            /// Returns false while the read is pending and true once it is done. IsSuccessful stays
            /// false if the read failed or the JSON could not be parsed, and the reader is disposed
            /// whether or not parsing succeeds.
            /// </summary>
            public bool Process()
            {
                if (!Reader.IsCompleted)
                    return false;
                IsCompleted = true;
                if (!Reader.IsSuccess)
                    return true;
                try
                {
                    var root = (JObject)JValue.ReadJson(Reader.Data);
                    SessionToken = root.String("session");
                    Save = root.Object("save");
                    // A missing timestamp falls back to the current time.
                    lastTimeSaveUtc = root.DateTimeUtc("lastTimeSaveUtc", DateTime.UtcNow);
                    Log = root.String("log");
                    ConsumedParcels = root.Value("consumedParcels");
                    // If the file holds an exchangeOperations object that wraps an array of the
                    // same name, that array replaces the save's exchangeOperations.
                    var exOps = root.Value("exchangeOperations");
                    if (exOps != null && Save != null
                        && exOps.ValueType == JValueType.Object)
                    {
                        var subExOps = ((JObject)exOps).Value("exchangeOperations");
                        if (subExOps != null && subExOps.ValueType == JValueType.Array)
                            Save["exchangeOperations"] = subExOps;
                    }
                    OffersEnded = root.Value("offers");
                    IsImportant = root.Bool("isImportant");
                }
                catch
                {
                    return true;
                }
                finally
                {
                    Reader.Dispose();
                }
                IsSuccessful = true;
                return true;
            }

            /// <summary>
            /// Leaves the player untouched and returns the problem if Player.CheckJson rejects the
            /// save. Otherwise it loads the save and advances the simulation by the time since its
            /// start time: a start time 90 seconds ago gives Step(90f, true), while a MinValue or
            /// future start time skips the step. The saved log, parcels, offers and important flag
            /// are then restored onto the player.
            /// </summary>
            public PlayerReadResult RecoverPlayer(Player p, RemoteRequestUnsecure request)
            {
                DateTime timeStart;

                var readResult = Player.CheckJson(Save);
                if (readResult != PlayerReadResult.OK)
                    return readResult;

                p.ReadJson(Save, out timeStart);
                var seconds = (DateTime.UtcNow - timeStart).TotalSeconds;
                if (timeStart != DateTime.MinValue && seconds > 0)
                    p.Step((float)seconds, true);
                p.lastTimeSaveUtc = lastTimeSaveUtc;
                p.LogRecover(Log);
                p.ConsumedParcelsRecover(ConsumedParcels);
                p.offers.DumpRecover(OffersEnded);
                p.IsImportantDumpRecover(IsImportant);
                return PlayerReadResult.OK;
            }

            #region IEnumerator

            object IEnumerator.Current
            {
                get { return null; }
            }

            /// <summary>
            /// Lets the helper run this as a coroutine until Process reports completion.
            /// </summary>
            bool IEnumerator.MoveNext()
            {
                return !Process();
            }

            void IEnumerator.Reset()
            {
            }

            #endregion
        }

        /// <summary>
        /// Adapts a storage write or delete to ISaveManagerResult by forwarding its completion and
        /// success.
        /// </summary>
        class CompletableOperationResult : ISaveManagerResult
        {
            private ICompletable _completable;

            public CompletableOperationResult(ICompletable completable)
            {
                _completable = completable;
            }

            public bool IsCompleted { get { return _completable.IsCompleted; } }
            public bool IsSuccessful { get { return _completable.IsSuccess; } }
            
        }

        /// <summary>
        /// Result of reading the cache file into the player's cache.
        /// </summary>
        class LoadCacheResult : ISaveManagerResult, IEnumerator
        {
            public PlayerCache Cache;
            public SaveStorageReadResult Reader;

            public bool IsCompleted { get; set; }

            public bool IsSuccessful { get; set; }

            /// <summary>
            /// The cache is reset and filled only after a successful parse, so a failed read or bad
            /// JSON leaves the existing cache as it was.
            /// </summary>
            public bool Process()
            {
                if (!Reader.IsCompleted)
                    return false;
                IsCompleted = true;
                if (!Reader.IsSuccess)
                    return true;
                JObject root;
                try
                {
                    root = (JObject)JValue.ReadJson(Reader.Data);
                }
                catch
                {
                    return true;
                }
                finally
                {
                    Reader.Dispose();
                }
                IsSuccessful = true;
                Cache.Reset();
                Cache.FromJson(root);
                return true;
            }

            #region IEnumerator

            object IEnumerator.Current
            {
                get { return null; }
            }

            bool IEnumerator.MoveNext()
            {
                return !Process();
            }

            void IEnumerator.Reset()
            {
            }
            #endregion
        }

        /// <summary>
        /// Component that hosts the coroutines; AddHelper attaches a SaveManagerHelper.
        /// </summary>
        public class Helper : GlobalSingletonHelper2<SaveManager, SaveManager.Helper>
        {
        }

        static readonly Action<object, JsonWriter> s_jsonWriter = (obj, w) =>
        {
            JValue.WriteJson((JValue)obj, w);
        };

        /// <summary>
        /// Layout of the full save file, read back by LoadResult.Process. Session, save and
        /// lastTimeSaveUtc are always written, while log, consumedParcels, offers and isImportant
        /// are written only when set. Extra and Cache are not part of this file.
        /// </summary>
        static readonly Action<object, JsonWriter> s_saveWriter = (obj, w) =>
        {
            var r = (SaveResult)obj;
            w.WriteObjectStart();
            w.WritePropertyName("session");
            w.Write(r.SessionToken);
            w.WritePropertyName("save");
            JValue.WriteJson(r.Save, w);
            w.WritePropertyName("lastTimeSaveUtc");
            JValue.WriteJson(r.lastTimeSaveUtc, w);
            if (!string.IsNullOrEmpty(r.Log))
            {
                w.WritePropertyName("log");
                w.Write(r.Log);
            }
            if (r.ConsumedParcels != null)
            {
                w.WritePropertyName("consumedParcels");
                JValue.WriteJson(r.ConsumedParcels, w);
            }
            if (r.OffersEnded != null)
            {
                w.WritePropertyName("offers");
                JValue.WriteJson(r.OffersEnded, w);
            }
            if (r.IsImportant)
            {
                w.WritePropertyName("isImportant");
                w.Write(true);
            }
            w.WriteObjectEnd();
        };
        
        /// <summary>
        /// Called with the save request when it starts, when it fails, and after a successful save
        /// has been written to the file.
        /// </summary>
        public System.Action<RemoteRequestSecure> OnStatusChanged;
        private IEnumerator _process;
        /// <summary>
        /// Incremented by DetachProcess so that a detached Process takes no more pending saves and
        /// does not clear _process.
        /// </summary>
        private int _processCookie;
        private FileStorage _fileStorage;
        /// <summary>
        /// The latest snapshot not yet taken by Process; Save fills it, and Process sets it to null
        /// as it starts on it.
        /// </summary>
        private SaveResult _pending;

        public SaveManager()
        {
        }

        void NotifyStatusChange(RemoteRequestSecure request)
        {
            if (OnStatusChanged != null)
                OnStatusChanged(request);
        }

        public bool isSaving { get { return _process != null; } }
        public DateTime lastFailedSave { get; private set; }

        /// <summary>
        /// With "-Full" this names the full save file and with no suffix the cache file; both
        /// include the configured server's suffix, so each server has its own files.
        /// </summary>
        public static string GetDataFileName(string suffix = null)
        {
            var dataFileName = "Data" + GameServerConfig.GetServerSuffix(GameConfig.serverId, GameConfig.server) + suffix;
            return dataFileName;
        }

        /// <summary>
        /// Returns a completed NotSaved result and queues nothing unless the player is loaded,
        /// online and has content and a session token exists. Otherwise the snapshot is written
        /// into the pending result. If an earlier snapshot is still waiting, that same object is
        /// overwritten and returned again, so earlier callers see the newer outcome.
        /// </summary>
        public ISaveManagerSaveResult Save(Player p, bool isLocalSave = false)
        {
            if (!p.isLoaded || !p.isOnline || !p.hasContent || string.IsNullOrEmpty(GlobalSingleton<Remote>.current.remoteSessionToken))
            {
                Debug.LogWarning(string.Format("Player is not ready to be saved ({0}, {1}, {2}, {3})",
                    p.isLoaded, p.isOnline, p.hasContent, !string.IsNullOrEmpty(GlobalSingleton<Remote>.current.remoteSessionToken)));
                return new SaveResult()
                {
                    Status = SaveManagerSaveResultStatus.NotSaved,
                    IsCompleted = true,
                    IsSuccessful = false,
                };
            }
            SaveResult _r;
            if (_pending != null)
            {
                _r = _pending;
            }
            else
            {
                _pending = _r = new SaveResult();
            }
            _r.IsImportant = p.IsImportantDump();
            _r.isLocalSave = isLocalSave;
            _r.SessionToken = GlobalSingleton<Remote>.current.remoteSessionToken;
            _r.Save = p.WriteJson();
            _r.lastTimeSaveUtc = p.lastTimeSaveUtc;
            _r.Extra = p.WriteExtraJson();
            _r.Log = p.LogDump(out _r.LogCookie);
            _r.ConsumedParcels = p.ConsumedParcelsDump(out _r.ConsumedParcelsCookie);
            _r.OffersEnded = p.offers.DumpSave(out _r.OffersEndedCookie);
            _r.Cache = p.cache.ToJson();
            // Only one Process runs at a time; a running one picks up this pending result on its
            // next pass through the loop.
            if (_process == null)
                _helper.StartCoroutine(_process = Process(this._processCookie));
            return _r;
        }

        /// <summary>
        /// Stops the running save coroutine and returns it, or null if none is running. Because the
        /// cookie changes first, a caller that keeps iterating the returned enumerator finishes the
        /// snapshot in progress but takes no more pending saves, and the next Save starts a new
        /// Process.
        /// </summary>
        public IEnumerator DetachProcess()
        {
            var p = _process;
            if (p != null)
            {
                ++_processCookie;
                _helper.StopCoroutine(p);
                _process = null;
            }
            return p;
        }

        /// <summary>
        /// Processes the read once straight away so a read that has already finished completes
        /// synchronously; otherwise the helper polls it as a coroutine.
        /// </summary>
        public ISaveManagerLoadResult Load()
        {
            var r = new LoadResult {
                Reader = _fileStorage.Read(GetDataFileName("-Full")),
            };
            if (!r.Process())
                _helper.StartCoroutine(r);
            return r;
        }

        public ISaveManagerResult Delete(Player player)
        {
            return new CompletableOperationResult(_fileStorage.Delete(GetDataFileName("-Full")));
        }

        public ISaveManagerResult SaveCache(Player player)
        {
            return new CompletableOperationResult(_fileStorage.Write(GetDataFileName(null), s_jsonWriter, player.cache.ToJson()));
        }

        public ISaveManagerResult LoadCache(Player player)
        {
            var r = new LoadCacheResult()
            {
                Cache = player.cache,
                Reader = _fileStorage.Read(GetDataFileName(null)),
            };
            if (!r.Process())
                _helper.StartCoroutine(r);
            return r;
        }

        public ISaveManagerResult DeleteCache(Player player)
        {
            return new CompletableOperationResult(_fileStorage.Delete(GetDataFileName(null)));
        }

        /// <summary>
        /// Creates the file storage that Load, Save and the cache calls depend on.
        /// </summary>
        protected override void DoAwake()
        {
            _fileStorage = new FileStorage(PlatformUtilities.saveDataDirectory);
        }

        protected override SaveManager.Helper AddHelper(GameObject obj)
        {
            return obj.AddComponent<SaveManagerHelper>();
        }

        /// <summary>
        /// The loop runs while a snapshot is pending and this coroutine is still the current one. A
        /// snapshot taken within five days of the player's last server save is first written to
        /// both files. It then finishes as LocalOnly unless CheckImportant says otherwise; an
        /// important snapshot, or any snapshot after five days, goes on to the server step.
        /// </summary>
        IEnumerator Process(int processCookie)
        {
            while (_pending != null && processCookie == _processCookie)
            {
                var r = _pending;
                _pending = null;
                var timeCurrent = DateTime.UtcNow;

                // 5 * 24 * 3600 is 432000 seconds, or five days. For example, if the last server
                // save was three days ago the files are written, and if it was six days ago the
                // files are skipped and the snapshot goes straight to the remote step.
                if (GlobalSingleton<Player>.current.lastTimeSaveUtc + TimeSpan.FromSeconds(5 * 24 * 3600) >= timeCurrent)
                {
                    var cacheResult = _fileStorage.Write(GetDataFileName(), s_jsonWriter, r.Cache);
                    var saveResult = _fileStorage.Write(GetDataFileName("-Full"), s_saveWriter, r);
                    while (!cacheResult.IsCompleted || !saveResult.IsCompleted)
                        yield return null;
                    if (!r.CheckImportant())
                    {
                        r.Status = SaveManagerSaveResultStatus.LocalOnly;
                        r.IsCompleted = true;
                        r.IsSuccessful = true;
                        continue;
                    }
                }
                // The time stamp used for the server save and, on success, for the rewritten file
                // and the player's lastTimeSaveUtc.
                r.lastTimeSaveUtc = timeCurrent;

                // A local-only save that reaches this point finishes as LocalOnly with
                // IsSuccessful false, without contacting the server.
                if (r.isLocalSave)
                {
                    r.Status = SaveManagerSaveResultStatus.LocalOnly;
                    r.IsCompleted = true;
                    r.IsSuccessful = false;
                }
                else
                {
                    // Waits by yielding once per frame; each read of status also polls the
                    // request.
                    using (var rq = GlobalSingleton<Remote>.current.Save(r.Save, r.Log, r.ConsumedParcels, r.OffersEnded, r.Extra))
                    {
                        NotifyStatusChange(rq);
                        while (rq.status == RemoteRequestStatus.Working)
                            yield return null;
                        // RemoteError is the default; codes not matched below, such as
                        // http_timeout or server_error, keep it.
                        r.Status = SaveManagerSaveResultStatus.RemoteError;
                        if (rq.status == RemoteRequestStatus.Error)
                        {
                            NotifyStatusChange(rq);
                            lastFailedSave = DateTime.UtcNow;

                            if (rq.error.code == "http_error"
                                || rq.error.code == "invalid_response"
                                || rq.error.code == "maintenance")
                                r.Status = SaveManagerSaveResultStatus.Offline;
                            else if (rq.error.code == "not_authenticated")
                                r.Status = SaveManagerSaveResultStatus.NotAuthenticated;
                            else if (rq.error.code == "invalid_version")
                                r.Status = SaveManagerSaveResultStatus.InvalidVersion;
                            else if (rq.error.code == "exchange_failed")
                            {
                                // The server lists the exchange operations it rejected; these are
                                // rolled back on the player, and the player is asked to save
                                // again.
                                var extraData = rq.error.extra;
                                var failedExchangeOps = extraData.Array("failedOperations");
                                if (failedExchangeOps != null && failedExchangeOps.Count > 0)
                                {
                                    GlobalSingleton<Player>.current.RollbackExchangeOperations(failedExchangeOps);
                                    GlobalSingleton<Player>.current.Save(true);
                                }
                            }

                            // Overrides any earlier status once the player's last successful
                            // server save is more than five days old.
                            if (GlobalSingleton<Player>.current.lastTimeSaveUtc + TimeSpan.FromSeconds(5 * 24 * 3600) < timeCurrent)
                                r.Status = SaveManagerSaveResultStatus.ExceedTimeOffline;

                        }
                        if (rq.status == RemoteRequestStatus.Success)
                        {
                            // The dumped log, parcels, offers and important flag are cleared only
                            // after the server accepted the save, using the cookies taken when
                            // they were dumped. The snapshot's own copies are set to null so the
                            // rewritten file no longer carries them.
                            GlobalSingleton<Player>.current.LogDumpClear(r.LogCookie);
                            GlobalSingleton<Player>.current.ConsumedParcelsDumpClear(r.ConsumedParcelsCookie);
                            GlobalSingleton<Player>.current.offers.DumpClear(r.OffersEndedCookie);
                            GlobalSingleton<Player>.current.IsImportantDumpClear();
                            r.OffersEnded = null;
                            r.ConsumedParcels = null;
                            r.Log = null;
                            r.IsImportant = false;
                            r.Status = SaveManagerSaveResultStatus.OK;
                            r.IsSuccessful = true;
                            GlobalSingleton<Player>.current.lastTimeSaveUtc = timeCurrent;
                            r.lastTimeSaveUtc = timeCurrent;
                            // Rewrites the full file with the cleared snapshot and the new time
                            // stamp before listeners are notified.
                            var saveResult2 = _fileStorage.Write(GetDataFileName("-Full"), s_saveWriter, r);
                            while (!saveResult2.IsCompleted)
                                yield return null;
                            NotifyStatusChange(rq);

                            // Exchange operations that the server completed are applied to the
                            // player last.
                            var completedOperations = rq.result.Array("exchangeOperations");

                            if (completedOperations != null && completedOperations.Count > 0)
                            {
                                GlobalSingleton<Player>.current.ConsumeExchangeOperations(completedOperations);
                            }
                        }
                    }
                    // Marks completion for both error and success outcomes; IsSuccessful is set
                    // only on success.
                    r.IsCompleted = true;
                }
            }
            // A coroutine detached by DetachProcess leaves _process alone, since it may already
            // point to a newer run.
            if (this._processCookie == processCookie)
                _process = null;
        }
    }

    /// <summary>
    /// The concrete helper component added by AddHelper.
    /// </summary>
    public class SaveManagerHelper : SaveManager.Helper
    {

    }
}

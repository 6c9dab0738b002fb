/*
 * Sends a form POST for a game action to an ordered list of hosts and turns the reply into either
 * a result object or a RemoteError. It falls back to the next host when an attempt times out,
 * fails at the HTTP level, returns a non-JSON content type or returns JSON that cannot be parsed.
 * The request starts in the constructor and moves forward only when CheckDone is called. The
 * status, error and result getters and IEnumerator.MoveNext all call it while the request is
 * Working, so yielding the request from a coroutine polls it every frame. When it finishes,
 * DoComplete updates the shared online flag and fires the OnCompleted handlers once; subclasses
 * decide what ProcessStatus does with the reply's status object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using PPTech;
using UnityEngine;
using RalteNex;

namespace BravelandOnline.Core
{
    /// <summary>
    /// An error reported by a request, made of a code, an optional detail and optional extra data;
    /// the code is either produced locally (no_host, http_timeout, http_error, invalid_response) or
    /// read from the server's error object.
    /// </summary>
    public class RemoteError
    {
        /// <summary>
        /// Reads a server error object; its "subcode" field becomes detail.
        /// </summary>
        public RemoteError (JObject data)
        {
            this.code = data.String("code");
            this.detail = data.String("subcode");
            this.extra = data.Object("extra");
        }

        public RemoteError(string errorCode, string errorDetail, JObject extra)
        {
            this.code = errorCode;
            this.detail = errorDetail;
            this.extra = extra;
        }

        public string code { get; private set; }
        public string detail { get; private set; }
        public JObject extra { get; private set; }

        /// <summary>
        /// True for codes treated as lost contact with the server rather than a refused request;
        /// DoComplete uses this to set Remote.isOnline, so a code such as not_authenticated leaves
        /// the client online.
        /// </summary>
        public bool CheckOffline()
        {
            return code == "http_timeout" 
                || code == "http_error" 
                || code == "invalid_response"
                || code == "server_error"
                || code == "maintenance";
        }

        /// <summary>
        /// Checks the same five codes as the instance method, for callers that hold only the code
        /// string; keep the two lists in step.
        /// </summary>
        public static bool CheckOffline(string code)
        {
            return code == "http_timeout" 
                || code == "http_error" 
                || code == "invalid_response"
                || code == "server_error"
                || code == "maintenance";
        }
    }

    public class RemoteRequest : IEnumerator, IDisposable
    {
        static int _count;

        string _action;
        string[] _hosts;
        /// <summary>
        /// Index into _hosts of the host being tried; it only ever increases, so each host is tried
        /// at most once per request.
        /// </summary>
        int _currentHost;

        WWWForm _form;
        /// <summary>
        /// The transfer in flight, or null between attempts; CheckDone creates a new one for
        /// _hosts[_currentHost] whenever this is null.
        /// </summary>
        WWW _www;
        float _wwwStart;
        /// <summary>
        /// Time limit for each attempt in seconds, measured against realtimeSinceStartup so it is
        /// not affected by the game's time scale.
        /// </summary>
        float _wwwTimeout;
        RemoteRequestStatus _status;
        JObject _result;
        RemoteError _error;
        /// <summary>
        /// Created lazily by OnCompleted and cleared once fired or on Dispose.
        /// </summary>
        Event<RemoteRequest> _onCompleted;

        /// <summary>
        /// Adds the client identification fields to the form, creating a form if none is given, and
        /// starts sending at once, so the form must be complete before this runs. The loop calls
        /// CheckDone until it returns true, which moves past hosts that fail straight away.
        /// </summary>
        public RemoteRequest(string[] hosts, string action, WWWForm form)
        {
            // Escaped because it is appended directly to the host in the URL.
            _action = WWW.EscapeURL(action);
            _hosts = hosts;
            if (form == null)
                form = new WWWForm();
            form.AddField("i", GameConfig.installationId);
            form.AddField("v", 17);
            form.AddField("b", Application.version);
            form.AddField("l", GlobalSingleton<PlatformExtrasManager>.current.data.systemLanguage);
            form.AddField("c", GlobalSingleton<PlatformExtrasManager>.current.data.systemCountry);
            form.AddField("p", PlatformUtilities.GetPlatformCode());
            _form = form;
            _status = RemoteRequestStatus.Working;
            while (!CheckDone());
            // After the loop, _www is non-null only while a transfer is live; if that transfer
            // already completed during construction, it is processed now instead of on the first
            // poll.
            if (_www != null && _www.isDone)
            {
                CheckDone();
            }
        }

        /// <summary>
        /// Polls the transfer while the request is still Working, so reading status drives progress
        /// and no separate update call is needed.
        /// </summary>
        public RemoteRequestStatus status
        {
            get
            {
                if (_status == RemoteRequestStatus.Working)
                    CheckDone();
                return _status;
            }
        }

        public RemoteError error
        {
            get
            {
                if (_status == RemoteRequestStatus.Working)
                    CheckDone();
                return _error;
            }
        }

        public JObject result
        {
            get
            {
                if (_status == RemoteRequestStatus.Working)
                    CheckDone();
                return _result;
            }
        }

        /// <summary>
        /// If the request has already left Working (finished or disposed), the handler runs
        /// immediately and is not stored; otherwise it runs once, from DoComplete.
        /// </summary>
        public void OnCompleted(Action<RemoteRequest> handler)
        {
            if (_status != RemoteRequestStatus.Working)
            {
                handler(this);
                return;
            }
            if (_onCompleted == null)
                _onCompleted = new Event<RemoteRequest>();
            _onCompleted.AddListener(handler);
        }

        /// <summary>
        /// Aborts the transfer and marks the request Disposed, so later polls return at once;
        /// stored handlers are dropped without being called.
        /// </summary>
        public void Dispose()
        {
            if (_www != null)
            {
                _www.Dispose();
                _www = null;
            }
            _status = RemoteRequestStatus.Disposed;
            if (_onCompleted != null)
            {
                _onCompleted.RemoveAllListeners();
                _onCompleted = null;
            }
        }

        /// <summary>
        /// Advances the request one step. It returns true when the caller should stop polling for
        /// now (still waiting, or finished) and false when it has moved to the next host and should
        /// be called again at once. Each failure check tries the next host while one remains and
        /// reports an error only on the last host. Example with two hosts: a timeout on host 0 sets
        /// _currentHost to 1 and returns false, and the next call creates the request for host 1
        /// with failedRequestTimeout.
        /// </summary>
        protected bool CheckDone()
        {
            if (_status != RemoteRequestStatus.Working)
                return true;

            var www = _www;
            if (www == null)
            {
                // Reached only when the host list is empty, because each failover checks
                // _currentHost + 1 before moving on.
                if (_currentHost >= _hosts.Length)
                {
                    _status = RemoteRequestStatus.Error;
                    _error = new RemoteError("no_host", null, null);
                    return true;
                }
                var playerId = GlobalSingleton<Player>.current.userId;
                var platformCode = PlatformUtilities.GetPlatformCode();
                var clientVersion = Application.version;
                // Substring(0, 8) throws if the id, or a non-empty session token, is shorter than
                // eight characters; only these eight-character prefixes go into the query string.
                var installationId = GameConfig.installationId.Substring(0, 8);
                var sessionToken = GlobalSingleton<Remote>.current.remoteSessionToken;
                var session = string.IsNullOrEmpty(sessionToken) ? new string('0', 8) : sessionToken.Substring(0, 8);
                var parameter = string.Format("?u={0}&p={1}&v={2}&i={3}&s={4}", playerId, platformCode, clientVersion, installationId, session);
                var url = _hosts[_currentHost] + _action + parameter;
                www = _www = new WWW(url, _form);
                _wwwStart = Time.realtimeSinceStartup;
                // The first host gets the normal timeout; fallback hosts use failedRequestTimeout.
                _wwwTimeout = _currentHost == 0 ? GameConfig.requestTimeout : GameConfig.failedRequestTimeout;
            }

            bool timeout = false;
            // A transfer still pending within its time limit returns before the try block, so it
            // is not disposed; only once the limit is passed does it fall through and get handled
            // as a failure.
            if (!www.isDone)
            {
                if (Time.realtimeSinceStartup - _wwwStart > _wwwTimeout)
                    timeout = true;
                else
                    return true;
            }
            // Every exit from here, including the returns that move to the next host, disposes the
            // transfer and clears _www so the next call starts a fresh one; completion fires once
            // the status has left Working.
            try
            {
                if (timeout)
                {
                    if (_currentHost + 1 < _hosts.Length)
                    {
                        _currentHost += 1;
                        return false;
                    }
                    _error = new RemoteError("http_timeout", string.Empty, null);
                    _status = RemoteRequestStatus.Error;
                    return true;
                }
                if (!string.IsNullOrEmpty(www.error))
                {
                    if (_currentHost + 1 < _hosts.Length)
                    {
                        _currentHost += 1;
                        return false;
                    }
                    _error = new RemoteError("http_error", www.error, null);
                    _status = RemoteRequestStatus.Error;
                    return true;
                }
                string contentType;
                // Any reply without a "CONTENT-TYPE" header starting with application/json counts
                // as invalid, for example an HTML error page.
                if (!www.responseHeaders.TryGetValue("CONTENT-TYPE", out contentType)
                    || string.IsNullOrEmpty(contentType)
                    || !contentType.StartsWith("application/json"))
                {
                    if (_currentHost + 1 < _hosts.Length)
                    {
                        _currentHost += 1;
                        return false;
                    }
                    _error = new RemoteError("invalid_response", "content_type", null);
                    _status = RemoteRequestStatus.Error;
                    return true;
                }
                JObject data;
                try
                {
                    // The cast also throws when the JSON is valid but is not an object, and the
                    // catch treats that the same as a parse failure.
                    data = (JObject)JValue.FromJson(www.text);
                }
                catch
                {
                    if (_currentHost + 1 < _hosts.Length)
                    {
                        _currentHost += 1;
                        return false;
                    }
                    _error = new RemoteError("invalid_response", "json_parse", null);
                    _status = RemoteRequestStatus.Error;
                    return true;
                }
                // The status block is applied before the error check, so player status from the
                // server is processed even when the reply also carries an error.
                var status = data.Object("status");
                if (status != null)
                    ProcessStatus(status);
                var error = data.Object("error");
                if (error != null)
                {
                    _error = new RemoteError(error);
                    _status = RemoteRequestStatus.Error;
                    return true;
                }
                _status = RemoteRequestStatus.Success;
                // Success depends only on the absence of an error object; result can be null when
                // the reply has no result object.
                _result = data.Object("result");
                return true;
            }
            finally
            {
                www.Dispose();
                _www = null;
                if (_status != RemoteRequestStatus.Working)
                    DoComplete();
            }
        }

        /// <summary>
        /// Runs once, from CheckDone's finally, when the request leaves Working. Any success, and
        /// any error whose code is not an offline code, marks the client online. The listener set
        /// is detached after firing, so handlers are not kept for another call.
        /// </summary>
        protected virtual void DoComplete()
        {
            GlobalSingleton<Remote>.current.isOnline = status != RemoteRequestStatus.Error || !error.CheckOffline();

            if (_onCompleted != null)
            {
                var tmp = _onCompleted;
                tmp.Fire(this);
                tmp.RemoveAllListeners();
                _onCompleted = null;
            }
        }

        /// <summary>
        /// The base behaviour applies the server status to the current player, passing true as the
        /// second argument.
        /// </summary>
        protected virtual void ProcessStatus(JObject status)
        {
            GlobalSingleton<Player>.current.UpdateRemoteStatus(status, true);
        }

        #region IEnumerator

        object IEnumerator.Current
        {
            get { return null; }
        }

        /// <summary>
        /// Keeps a coroutine waiting while the request is Working; each read of status polls the
        /// transfer.
        /// </summary>
        bool IEnumerator.MoveNext()
        {
            return status == RemoteRequestStatus.Working;
        }

        void IEnumerator.Reset()
        {
        }

        #endregion
    }

    /// <summary>
    /// A request that sends the session token in the form and chooses how the server status is
    /// applied.
    /// </summary>
    public class RemoteRequestSecure : RemoteRequest
    {
        /// <summary>
        /// EnsureForm runs as part of the base constructor call, because the base sends the form
        /// immediately; the properties are assigned only after that.
        /// </summary>
        public RemoteRequestSecure(string sessionToken, string[] hosts, string action, WWWForm form, bool fullStatus)
            : base(hosts, action, EnsureForm(form, sessionToken))
        {
            reloadFullStatus = fullStatus;
            this.sessionToken = sessionToken;
        }

        public string sessionToken { get; private set; }

        public bool reloadFullStatus { get; private set; }

        protected override void ProcessStatus(JObject status)
        {
            // Passes the inverse of reloadFullStatus, so fullStatus false gives the same call as
            // the base class and true passes false.
            GlobalSingleton<Player>.current.UpdateRemoteStatus(status, !reloadFullStatus);
        }

        private static WWWForm EnsureForm(WWWForm form, string sessionToken)
        {
            if (form == null)
                form = new WWWForm();
            // A null token is sent as an empty session field.
            form.AddField("session", sessionToken ?? string.Empty);
            return form;
        }
    }

    /// <summary>
    /// Exposes the raw status object that RemoteRequestUnsecure keeps instead of applying it.
    /// </summary>
    public class RemoteRequestAuth : RemoteRequestUnsecure
    {
        public RemoteRequestAuth(string[] hosts, string action, WWWForm form)
            : base(hosts, action, form)
        {
        }

        /// <summary>
        /// Возвращает корневой объект статуса игрока без обработки с сервера.
        /// </summary>
        public JObject playerStatus
        {
            get { return _playerStatus; }
        }
    }

    /// <summary>
    /// Defers the server status: ProcessStatus only stores it, and UpdateStatus applies it to a
    /// chosen player later.
    /// </summary>
    public class RemoteRequestUnsecure : RemoteRequest
    {
        protected JObject _playerStatus;

        public RemoteRequestUnsecure(string[] hosts, string action, WWWForm form)
            : base(hosts, action, form)
        {
        }

        /// <summary>
        /// Does nothing when there is no stored status; full true is passed on as false, the same
        /// mapping RemoteRequestSecure uses.
        /// </summary>
        public void UpdateStatus(Player player, bool full)
        {
            if (_playerStatus != null)
            {
                player.UpdateRemoteStatus(_playerStatus, !full);
            }
        }

        protected override void ProcessStatus(JObject status)
        {
            _playerStatus = status;
        }
    }
}

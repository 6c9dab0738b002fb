/*
 * Sends one signed form POST to a list of URLs in turn and exposes the outcome as a JSON object,
 * stepped through IEnumerator so a coroutine can yield on it. The constructor builds the form once
 * through Sign, which adds device, locale and referrer fields to the caller's parameters, sorts
 * them by key and appends an MD5 sig. Each MoveNext polls the current WWW; on error, timeout or an
 * unparseable reply it moves to the next URL with the same form. IsCompleted and Result hold the
 * final state.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Text;

using RalteNex;
using System.Security.Cryptography;

namespace BravelandOnline
{
    public class WapSmsKeyRequest : IEnumerator, System.IDisposable
    {
        #region constructor

        /// <summary>
        /// urls must hold at least one entry, because the first MoveNext indexes _urls[0]; nothing
        /// is sent before that call.
        /// </summary>
        public  WapSmsKeyRequest (string projectId, string[] urls, string secret, string action, System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> parameters)
        {
            _urls = urls;
            _form = Sign (action, projectId, parameters, secret);
        }

        #endregion

        #region enumerator
        /// <summary>
        /// Index of the URL being tried; it advances only after a failed attempt.
        /// </summary>
        private int _remote;
        private WWW _www;
        private float _wwwStart;
        /// <summary>
        /// Seconds allowed for the current attempt, measured with realtimeSinceStartup so
        /// Time.timeScale does not stretch it.
        /// </summary>
        private float _wwwTimeout;

        private WWWForm _form;
        private string[] _urls;

        public object Current 
        {
            get  { return _www; }
        }

        /// <summary>
        /// Returns true while the caller should keep waiting. Example with two URLs that both fail:
        /// the first call opens urls[0]; calls return true until it finishes or times out; the
        /// failure moves _remote to 1 and opens urls[1] with the retry timeout; when that fails
        /// _remote reaches 2, IsCompleted becomes true and Result stays null.
        /// </summary>
        public bool MoveNext ()
        {
            if (IsCompleted)
                return false;

            if (_www != null)
            {
                var isTimeout = false;
                // A request still loading within its time limit keeps the enumerator running with
                // no other work.
                if (!_www.isDone)
                {
                    if (Time.realtimeSinceStartup - _wwwStart > _wwwTimeout)
                        isTimeout = true;
                    else
                        return true;
                }

                var www = _www;
                // Cleared before the outcome is handled so no later call polls a finished,
                // disposed request.
                _www = null;

                var isError = false;
                if (isTimeout)
                    isError = true;
                else if (!string.IsNullOrEmpty (www.error))
                    isError = true;

                if (!isError)
                {
                    try
                    {
                        // The parse and the cast both sit inside the try, so a reply that is not a
                        // JSON object counts as a failure and falls through to the next URL.
                        Result = (LitJson.JObject)LitJson.JValue.FromJson (www.text);
                        IsCompleted = true;
                        www.Dispose ();
                        return false;
                    }
                    catch
                    {
                    }
                }

                www.Dispose ();

                _remote++;
                if (_remote >= _urls.Length)
                {
                    IsCompleted = true;
                    return false;
                }
            }

            _www = new WWW (_urls[_remote], _form);
            _wwwStart = Time.realtimeSinceStartup;
            // The first URL gets the normal timeout; every retry gets the failed-request timeout.
            _wwwTimeout = _remote == 0 ? GameConfig.requestTimeout : GameConfig.failedRequestTimeout;
            return true;
        }

        /// <summary>
        /// Aborts any request in flight and returns to the first URL; the signed form is kept, so a
        /// rerun resends the same payload.
        /// </summary>
        void IEnumerator.Reset ()
        {
            if (_www != null)
            {
                _www.Dispose ();
                _www = null;
            }
            _remote = 0;
            IsCompleted = false;
            Result = null;
        }

        /// <summary>
        /// Disposing is the same as Reset, so the request can be run again afterwards.
        /// </summary>
        void System.IDisposable.Dispose ()
        {
            ((IEnumerator)this).Reset ();
        }
        #endregion

        public bool IsCompleted { get; private set; }
        public LitJson.JObject Result { get; private set; }

        #region static private
        /// <summary>
        /// Example of the signed text: projectId p, sorted fields a=1 and b=2 and secret s give
        /// pa=1b=2s, whose MD5 goes into the sig field as 32 lowercase hex characters.
        /// </summary>
        private static WWWForm Sign (string action, string projectId, System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> data, string secret)
        {
            System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> final;
            {
                
                var addparam = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> (12 + data.Count);
                
                addparam.Add (new System.Collections.Generic.KeyValuePair<string, string> ("action", action));
                addparam.Add (new System.Collections.Generic.KeyValuePair<string, string> ("platform", "android"));
                addparam.Add (new System.Collections.Generic.KeyValuePair<string, string> ("version", PlatformUtilities.GetVersion ()));
                // Falls back to - when the current locale has no code.
                addparam.Add (new System.Collections.Generic.KeyValuePair<string, string> ("lang", (Localization.GetLocaleCode (Localization.currentLocale) ?? "-").ToUpperInvariant ()));
                addparam.Add (new System.Collections.Generic.KeyValuePair<string, string> ("region", Application.systemLanguage.ToString ()));
                addparam.Add (new System.Collections.Generic.KeyValuePair<string, string> ("slang", GlobalSingleton<PlatformExtrasManager>.current.data.systemLanguage.ToUpperInvariant ()));
                addparam.Add (new System.Collections.Generic.KeyValuePair<string, string> ("country", GlobalSingleton<PlatformExtrasManager>.current.data.systemCountry.ToUpperInvariant ()));
                addparam.Add (new System.Collections.Generic.KeyValuePair<string, string> ("app", GameConfig.appId));
                addparam.Add (new System.Collections.Generic.KeyValuePair<string, string> ("guid", GameConfig.installationId));

                
                final = addparam;
            }

            // Referrer values reported by the platform; a null result is handled inside
            // AddReferrer.
            var referrer = GlobalSingleton<PlatformExtrasManager>.current.GetReferrerParameters ();

            var cache = GlobalSingleton<Core.Player>.current.cache;
            AddReferrer (final, referrer, "channel", cache.trackingChannel);
            AddReferrer (final, referrer, "extra", cache.trackingExtra);
            AddReferrer (final, referrer, "url", cache.trackingUrl);
            AddReferrer (final, referrer, "source", cache.trackingSource);
            AddReferrer (final, referrer, "friend", cache.trackingFriend);

            // Caller parameters are merged before sorting, so they take their place in key order
            // alongside the standard fields.
            final.AddRange (data);

            // sort by key
            final.Sort ((a, b) => { return string.CompareOrdinal (a.Key, b.Key); });

            // calculate signature
            {
                // Sizing the builder from projectId, each key, the = sign, each value and the
                // secret lets the concatenation run without regrowing.
                var raw_capacity = 0;
                raw_capacity += projectId.Length;
                for (int k = 0; k < final.Count; ++k)
                {
                    var item = final[k];
                    raw_capacity += item.Key.Length + 1 + (item.Value ?? string.Empty).Length;
                }
                raw_capacity += secret.Length;

                var raw = new StringBuilder (raw_capacity);
                raw.Append (projectId);
                for (int k = 0; k < final.Count; ++k)
                {
                    var item = final[k];
                    raw.Append (item.Key);
                    raw.Append ("=");
                    // A null value appends nothing, matching the empty string the form gets below,
                    // so the signed text and the sent fields agree.
                    raw.Append (item.Value);
                }
                raw.Append (secret);

                byte[] sig_bytes;
                using (var md5 = new MD5CryptoServiceProvider ())
                {
                    sig_bytes = md5.ComputeHash (Utilities.UTF8Encoding.GetBytes (raw.ToString ()));
                }
                // The builder is reused for the hex digest; 16 MD5 bytes become 32 characters.
                raw.Length = 0;
                if (raw.Capacity < sig_bytes.Length * 2)
                {
                    raw.Capacity = sig_bytes.Length * 2;
                }

                for (int i = 0; i < sig_bytes.Length; ++i)
                {
                    raw.AppendFormat ("{0:x2}", sig_bytes[i]);
                }

                var form = new WWWForm ();
                for (int k = 0; k < final.Count; ++k)
                {
                    var item = final[k];
                    // Fields go into the form in the same sorted order used to build the
                    // signature.
                    form.AddField (item.Key, item.Value ?? string.Empty);
                }
                form.AddField ("sig", raw.ToString ());

                // Capacity 0 releases the builder's buffer once the digest has been read out.
                raw.Length = 0;
                raw.Capacity = 0;

                return form;
            }
        }

        /// <summary>
        /// Emits referrer_&lt;name&gt;. The platform referrer value gets priority 1, and the cached
        /// tracking value replaces it when its priority is equal or higher, so a tie goes to the
        /// cache. A null dictionary or a missing key still produces a field with whatever the
        /// chosen TrackingValue converts to.
        /// </summary>
        private static void AddReferrer (System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> parameters, System.Collections.Generic.Dictionary<string, string> referrer, string name, TrackingValue trackingValue)
        {
            string referrerExtra;
            var final = new TrackingValue (referrer != null && referrer.TryGetValue (name, out referrerExtra) ? referrerExtra : null, 1);
            if (trackingValue.GetPriority () >= final.GetPriority ())
            {
                final = trackingValue;
            }

            parameters.Add (new System.Collections.Generic.KeyValuePair<string, string> ("referrer_" + name, (string)final));
        }
        #endregion
    }
}

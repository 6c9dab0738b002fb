using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using BravelandOnline;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

public class EngineTests : IDisposable
{
    readonly string _data = Path.Combine(Path.GetTempPath(), "engine-tests-" + Guid.NewGuid().ToString("N"));

    public EngineTests()
    {
        EngineHost.dataPath = _data;
        EngineHost.Reset();
    }

    public void Dispose()
    {
        EngineHost.Reset();
        if (Directory.Exists(_data)) Directory.Delete(_data, true);
    }

    [Fact]
    public void ResolutionScreenStartCoroutineRunsOverFramesAndReturnsToThePreviousSceneKeepingItsPrefs()
    {
        GameObject menu = null;
        EngineHost.RegisterScene("menu", () => menu = new GameObject("Menu"));
        EngineHost.RegisterScene("change_resolution", typeof(ChangeResolutionScreen));
        SceneManager.LoadScene("menu");
        EngineHost.Frame();
        Assert.Equal("menu", SceneManager.GetActiveScene().name);

        ChangeResolutionScreen.ChangeResolution(1024, 768, true, 0);
        EngineHost.Frame();
        Assert.Equal("change_resolution", SceneManager.GetActiveScene().name);
        Assert.True(menu == null);
        menu = null;
        var screen = Object.FindObjectOfType<ChangeResolutionScreen>();
        Assert.NotNull(screen);

        EngineHost.Frame(); // Start runs to its first yield
        Assert.Equal(1280, Screen.width);
        EngineHost.Frame();
        Assert.Equal(1024, Screen.width);
        Assert.Equal(768, Screen.currentResolution.height);
        Assert.True(ChangeResolutionScreen.shouldConfirm);
        Assert.Equal("change_resolution", SceneManager.GetActiveScene().name);
        EngineHost.Frame();
        Assert.Equal("menu", SceneManager.GetActiveScene().name);
        Assert.True(menu);
        Assert.True(screen == null);
        Assert.Empty(EngineHost.errors);

        EngineHost.Reset(); // a restart: the prefs come back from the data folder
        Assert.True(ChangeResolutionScreen.shouldConfirm);
        Assert.Equal(1280, PlayerPrefs.GetInt("VideoOptions.PrevScreenWidth"));
        ChangeResolutionScreen.Confirm();
        EngineHost.Reset();
        Assert.False(ChangeResolutionScreen.shouldConfirm);
    }

    [Serializable]
    public class Slot
    {
        public Transform icon;
        public string label;
    }

    public class Holder : MonoBehaviour
    {
        public Transform inside;
        public GameObject outside;
        public Slot slot;
        public List<Component> parts;
        public int awakes;
        [NonSerialized] public int runtime = 7;

        void Awake() { awakes++; }
    }

    [Fact]
    public void InstantiateCopiesTheHierarchyAndPointsInnerReferencesAtTheCopies()
    {
        var outside = new GameObject("Outside");
        var root = new GameObject("Root");
        root.SetActive(false);
        var holder = root.AddComponent<Holder>();
        Assert.Equal("", holder.slot.label);
        Assert.Empty(holder.parts);
        var child = new GameObject("Child");
        child.transform.SetParent(root.transform);
        child.transform.localPosition = new Vector3(1, 2, 3);
        holder.inside = child.transform;
        holder.outside = outside;
        holder.slot.icon = child.transform;
        holder.parts.Add(child.transform);
        holder.runtime = 9;

        var copy = Object.Instantiate(holder, new Vector3(10, 0, 0), Quaternion.identity);
        Assert.Equal("Root(Clone)", copy.name);
        Assert.Equal(0, copy.awakes);
        copy.gameObject.SetActive(true);
        Assert.Equal(1, copy.awakes);
        Assert.Equal(0, holder.awakes);

        var copyChild = copy.transform.Find("Child");
        Assert.NotSame(child.transform, copyChild);
        Assert.Same(copyChild, copy.inside);
        Assert.Same(copyChild, copy.slot.icon);
        Assert.Same(copyChild, copy.parts[0]);
        Assert.NotSame(holder.slot, copy.slot);
        Assert.Same(outside, copy.outside);
        Assert.Equal(7, copy.runtime);
        Assert.Equal(new Vector3(11, 2, 3), copyChild.position);
    }

    public class Panel : MonoBehaviour
    {
        public string title;
        public TextMesh label;
        public Transform[] icons;
        public Panel popupPrototype;
        public int awakes;

        void Awake() { awakes++; }
    }

    public class BlankPanel : Panel { }

    [Fact]
    public void ResourcesBuildPrefabsFromDataFilesElseBlankTemplatesWithTheirReferenceFieldsFilled()
    {
        var resources = Path.Combine(_data, "Resources");
        Directory.CreateDirectory(Path.Combine(resources, "Prefabs"));
        File.WriteAllText(Path.Combine(resources, "Prefabs", "Built.prefab.json"), @"{ ""active"": false,
            ""components"": [ { ""type"": ""EngineTests+Panel"", ""fields"": { ""title"": ""Hi"", ""label"": { ""ref"": ""Label"" }, ""icons"": [ { ""ref"": ""Label"" } ] } } ],
            ""children"": [ { ""name"": ""Label"", ""components"": [ { ""type"": ""TextMesh"" } ] } ] }");
        EngineHost.resourcesPath = resources;
        try
        {
            var built = Resources.Load<Panel>("Prefabs/Built");
            Assert.Equal("Hi", built.title);
            Assert.Same(built.transform.Find("Label").GetComponent<TextMesh>(), built.label);
            Assert.Same(built.label.transform, built.icons[0]);
            Assert.Null(built.popupPrototype);

            var blank = Resources.Load<GameObject>("Prefabs/BlankPanel").GetComponent<Panel>();
            Assert.IsType<BlankPanel>(blank);
            Assert.Same(blank, Resources.Load<Panel>("Prefabs/BlankPanel"));
            Assert.False(blank.gameObject.activeSelf);
            Assert.Same(blank.transform, blank.label.transform.parent);
            Assert.Null(blank.popupPrototype.transform.parent);
            Assert.Equal(0, blank.awakes);

            var popup = Object.Instantiate(blank);
            popup.gameObject.SetActive(true);
            Assert.Equal(1, popup.awakes);
            Assert.Same(popup.transform.Find("label"), popup.label.transform);
            Assert.Null(Resources.Load<TextAsset>("Data/Missing"));
        }
        finally
        {
            EngineHost.resourcesPath = null;
        }
    }

    public class Lifecycle : MonoBehaviour
    {
        public List<string> log = new List<string>();
        public int ticks;

        void OnEnable() { log.Add("enable"); }
        void Start() { log.Add("start"); StartCoroutine(Tick()); }
        void OnDisable() { log.Add("disable"); }
        void OnDestroy() { log.Add("destroy"); }

        IEnumerator Tick()
        {
            while (true)
            {
                ticks++;
                yield return Wait();
            }
        }

        IEnumerator Wait() { yield return new WaitForSeconds(0.04f); }
    }

    [Fact]
    public void DestroyTakesEffectAtTheEndOfTheFrameAndStopsTheObjectsCoroutines()
    {
        var go = new GameObject("Dying");
        var child = new GameObject("Child");
        child.transform.SetParent(go.transform);
        var life = go.AddComponent<Lifecycle>();
        EngineHost.Frames(4);
        Assert.Equal(new[] { "enable", "start" }, life.log);
        Assert.Equal(2, life.ticks); // 0.04 s at 60 frames a second: a tick every 3 frames

        Object.Destroy(go);
        Assert.True(go != null);
        Assert.True(life);
        EngineHost.Frame();
        Assert.True(go == null);
        Assert.False(child);
        Assert.Equal(new[] { "enable", "start", "disable", "destroy" }, life.log);
        int ticks = life.ticks;
        EngineHost.Frames(10);
        Assert.Equal(ticks, life.ticks);
        Assert.Null(Object.FindObjectOfType<Lifecycle>());
    }

    public class Download : MonoBehaviour
    {
        public string url;
        public string text;

        IEnumerator Start()
        {
            var form = new WWWForm();
            form.AddField("name", "a b&c");
            var www = new WWW(url, form);
            yield return www;
            text = www.error ?? www.text + "|" + www.responseHeaders["CONTENT-TYPE"];
        }
    }

    [Fact]
    public void WwwPostsItsFormToALoopbackServerAndYieldsUntilTheBodyIsIn()
    {
        var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        using (var listener = new HttpListener())
        {
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            string posted = null;
            listener.GetContextAsync().ContinueWith(t =>
            {
                using (var r = new StreamReader(t.Result.Request.InputStream)) posted = r.ReadToEnd();
                var body = Encoding.UTF8.GetBytes("{\"ok\":1}");
                t.Result.Response.ContentType = "application/json";
                t.Result.Response.OutputStream.Write(body, 0, body.Length);
                t.Result.Response.Close();
            });

            var download = new GameObject("Download").AddComponent<Download>();
            download.url = "http://127.0.0.1:" + port + "/config";
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (download.text == "" && DateTime.UtcNow < deadline) EngineHost.Frame(); // "": Unity's default for a string field

            Assert.Equal("{\"ok\":1}|application/json", download.text);
            Assert.Equal("name=a+b%26c", posted);
        }
    }
}

/*
 * These tests work the touch, opacity, layout and sprite animation components directly on
 * EngineHost, without a game session. The constructor resets the host and adds a main camera
 * looking along z from -10 with an orthographic size of 360; Dispose resets the host again. Tap
 * turns a world point into screen space and feeds a touch down and up, each followed by a frame.
 * Make creates a named object at a world position, optionally under a parent, and adds the
 * component asked for.
 */
using System;
using BravelandOnline;
using PPTech;
using RalteNex;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class PPTechTests : IDisposable
{
    /// <summary>
    /// Tap uses this camera to map world points to the screen.
    /// </summary>
    readonly Camera _camera;

    public PPTechTests()
    {
        EngineHost.Reset();
        var go = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
        // At z -10, the camera is in front of everything the tests place at z 0 to -6. A lower z
        // counts as nearer.
        go.transform.position = new Vector3(0, 0, -10);
        _camera = go.GetComponent<Camera>();
        _camera.orthographicSize = 360;
    }

    public void Dispose()
    {
        EngineHost.Reset();
    }

    // A touch down and up at a world point, fed to the engine's Input as the player program does.
    void Tap(Vector3 world)
    {
        var screen = _camera.WorldToScreenPoint(world);
        EngineHost.Touch(1, TouchPhase.Began, screen);
        EngineHost.Frame();
        // The up comes at the same point in a later frame; a touch released elsewhere makes no
        // tap, as the disabled-button test shows.
        EngineHost.Touch(1, TouchPhase.Ended, screen);
        EngineHost.Frame();
    }

    static T Make<T>(string name, Vector3 position, Transform parent = null) where T : Component
    {
        var go = new GameObject(name);
        // The parent is set before the position, so the position stays in world space; a null
        // parent leaves the object at the root.
        go.transform.SetParent(parent);
        go.transform.position = position;
        return go.AddComponent<T>();
    }

    [Fact]
    public void TapOnAChatAnswerButtonSelectsItUnlessAPopupLayerIsAboveIt()
    {
        var prototype = new GameObject("Answer");
        // The prototype stays inactive so it takes no taps itself.
        prototype.SetActive(false);
        prototype.AddComponent<PPSpriteButton>();
        prototype.AddComponent<PPOpacityController>();
        Make<PPTextMesh>("Text", Vector3.zero, prototype.transform);
        var question = Make<ChatMessageQuestion>("Question", Vector3.zero);
        question.text = question.gameObject.AddComponent<TextMesh>();
        question.opacityController = question.gameObject.AddComponent<PPOpacityController>();
        question.buttonPrototype = prototype.GetComponent<PPButtonBase>();
        question.buttonsContainer = question.transform;
        question.buttonsSpacing = 200;
        // There are three answers, 200 apart and centered: -200, 0 and 200. The tap at x 200 lands
        // on the third one, index 2.
        question.Configure("Which way?", false, "left", "middle", "right");
        EngineHost.Frame();

        // A popup's layer: what PopupBase.Awake makes, in front of the chat (lower z), with a button of its own.
        var popup = new GameObject("Popup");
        popup.transform.position = new Vector3(0, 0, -5);
        var area = popup.AddComponent<TouchLayerArea>();
        area.FullScreen = true;
        area.IgnoreOpacityConroller = true;
        var shown = popup.AddComponent<PPOpacityController>();
        // The layer's area ignores opacity, so even hidden it blocks the answers below, while its
        // Close button follows opacity. At 0, the first tap reaches neither Close nor the answer.
        shown.opacity = 0;
        var close = Make<PPButton>("Close", new Vector3(200, 0, -6), popup.transform);
        // The touch area is 80 by 40 around the button at x 200.
        close.TouchArea = new Rect(-40, -20, 80, 40);
        int closed = 0;
        close.Tap = b => closed++;

        Tap(new Vector3(200, 0));
        Assert.Equal(0, closed);
        shown.opacity = 1;
        Tap(new Vector3(200, 0));
        Assert.Equal(1, closed);
        Assert.Equal(-1, question.selectedIndex);
        // Far from Close, the tap still lands on the full-screen layer, so the answer at -200
        // stays unselected.
        Tap(new Vector3(-200, 0));
        Assert.Equal(-1, question.selectedIndex);

        Object.Destroy(popup);
        EngineHost.Frame();
        // Once the layer is destroyed and a frame has run, the same point selects the answer, and
        // Close is not called again.
        Tap(new Vector3(200, 0));
        Assert.Equal(2, question.selectedIndex);
        Assert.Equal(1, closed);
    }

    [Fact]
    public void DisabledOrHiddenButtonLetsTheTouchThroughAndShowsItsDisabledSprite()
    {
        // A blank placeholder, as the engine stand-in makes a prefab it has no data for: tappable where it stands.
        var back = Object.Instantiate(Resources.Load<PPSpriteButton>("Prefabs/BackButton"), new Vector3(0, 0, 0), Quaternion.identity);
        back.gameObject.SetActive(true);
        var front = Make<PPSpriteButton>("Front", new Vector3(0, 0, -1));
        front.DisabledState = "button_disabled";
        int backTaps = 0, frontTaps = 0;
        back.Tap = b => backTaps++;
        front.Tap = b => frontTaps++;

        front.IsEnabled = false;
        // Disabling shows the sprite named by DisabledState.
        Assert.Equal("button_disabled", front.visual.currentSprite);
        Tap(Vector3.zero);
        // A disabled front button lets the touch through to the back one.
        Assert.Equal((1, 0), (backTaps, frontTaps));

        front.IsEnabled = true;
        Tap(Vector3.zero);
        Assert.Equal((1, 1), (backTaps, frontTaps));

        // A hidden button lets the touch through as well.
        front.OpacityController.opacity = 0;
        Tap(Vector3.zero);
        Assert.Equal((2, 1), (backTaps, frontTaps));

        EngineHost.Touch(1, TouchPhase.Began, _camera.WorldToScreenPoint(Vector3.zero));
        EngineHost.Frame();
        // The touch ends 300 away from where it began, so no tap is counted.
        EngineHost.Touch(1, TouchPhase.Ended, _camera.WorldToScreenPoint(new Vector3(300, 0)));
        EngineHost.Frame();
        Assert.Equal(2, backTaps);
    }

    [Fact]
    public void AutoOpacityControllerPassesItsOpacityDownToNestedSpritesAndLabels()
    {
        var root = Make<AutoOpacityController>("Panel", Vector3.zero);
        var sprite = Make<PPSprite>("Icon", Vector3.zero, root.transform);
        var nested = Make<PPOpacityController>("Group", Vector3.zero, root.transform);
        var label = Make<PPTextMesh>("Label", Vector3.zero, nested.transform);
        label.color = new Color(1, 0, 0, 0.8f);
        label.opacityController = nested;
        EngineHost.Frame();

        // Opacities multiply along the chain of controllers. The sprite sits under the root only:
        // 0.5 × 0.5 = 0.25. The label also sits under the nested group: 0.8 × 0.5 × 0.5 = 0.2.
        root.opacity = 0.5f;
        nested.opacity = 0.5f;
        sprite.opacity = 0.5f;
        Assert.Equal(0.25f, sprite.effectiveOpacity, 3);
        Assert.Equal(0.2f, label.textMesh.color.a, 3);

        // A root at 0 clears the label; at 1, 0.8 × 0.5 leaves 0.4.
        root.opacity = 0;
        Assert.Equal(0f, label.textMesh.color.a);
        root.opacity = 1;
        Assert.Equal(0.4f, label.textMesh.color.a, 3);
    }

    [Fact]
    public void AutoLayoutCentresItsChildrenKeepingTheGapsTheyHad()
    {
        var bundle = ScriptableObject.CreateInstance<PPSpriteBundle>();
        bundle.animations = new[] { new PPSpriteAnimation { name = "coin", area = new Rect(-20, -20, 40, 40) } };
        var go = new GameObject("Cost");
        // The object stays inactive until its children and layout are in place. The recorded gap
        // is 10: the icon's right edge at -50 + 20 = -30, and the label's left edge at -20.
        go.SetActive(false);
        var icon = Make<PPSprite>("Icon", new Vector3(-50, 0), go.transform);
        icon.spriteBundle = bundle;
        icon.startSprite = "coin";
        var label = Make<PPTextMesh>("Label", new Vector3(-20, 0), go.transform);
        label.textMesh.anchor = TextAnchor.MiddleLeft;
        label.textMesh.characterSize = 10;
        label.text = "12";
        var layout = go.AddComponent<PPAutoHorizontalLayout>();
        go.SetActive(true);

        label.text = "1234";
        layout.Layout();

        Assert.Equal(new[] { 10f }, layout.snapshot);
        // The gap of 10 is kept, from the icon's edge at -18 + 20 = 2 to the label at 12.
        // Centering the span from -38 then gives the four-digit label a width of 26.
        Assert.Equal(-18f, icon.transform.localPosition.x, 3);
        Assert.Equal(12f, label.transform.localPosition.x, 3);
        icon.scale = new Vector2(-2, 1);
        // A negative scale still widens the area by its size: 40 × 2 = 80, with the height
        // unchanged.
        Assert.Equal(new Rect(-40, -20, 80, 40), icon.GetSpriteArea());
    }

    [Fact]
    public void SpriteAnimationRaisesItsFrameEventsOnceAndFinishesAfterItsLastFrame()
    {
        var bundle = ScriptableObject.CreateInstance<PPSpriteBundle>();
        bundle.animations = new[]
        {
            new PPSpriteAnimation { name = "attack", frameCount = 4, fps = 10, events = new[] { new PPSpriteAnimationEvent { frame = 2, name = "act" } } },
            new PPSpriteAnimation { name = "idle", frameCount = 2, fps = 10, loop = true },
        };
        var sprite = Make<PPSprite>("Unit", Vector3.zero);
        sprite.spriteBundle = bundle;
        // When any animation finishes, this handler switches the sprite to the looping idle.
        sprite.Event("@finished", (name, s) => s.Play("idle"));

        Assert.True(sprite.Play("attack"));
        // The cookie is retained while it is polled across frames and released after.
        var cookie = sprite.GetCookie().Retain();
        int acts = 0, frames = 0;
        // The loop is capped at 100 frames so a cookie that never finishes can't hang the test.
        while (!cookie.isFinished && frames++ < 100)
        {
            EngineHost.Frame();
            acts += cookie.currentEvents.Count;
        }
        cookie.Release();
        Assert.Equal(1, acts);
        // Four frames at 10 fps last 0.4 s, and the frame event is counted once.
        Assert.InRange(frames * EngineHost.frameTime, 0.4f, 0.45f);
        Assert.Equal("idle", sprite.currentSprite);
        EngineHost.Frames(100);
        // Idle loops, so after 100 more frames it is still running.
        Assert.False(sprite.GetCookie().isFinished);

        Assert.False(sprite.Play("missing"));
        // An unknown name fails to play, and its cookie counts as finished at once.
        Assert.True(sprite.GetCookie().isFinished);
    }
}

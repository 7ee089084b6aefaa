/*
 * Exercises menu screens in a scene built by Host: the scrolling credits modal and the back key,
 * message box defaults, a scroll panel that centres a clicked item, animation sets, and the state
 * machine's refresh of an entered state. CreditsModal builds prefabs for rows and section titles,
 * a grid with 40-unit cells and a Credits component reading Credits.xml, and sets the menu state
 * to CREDITS. Tests show the modal with ScreenModal.Show and run frames so it lays out and
 * scrolls.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

public class ScreensTests
{
    /// <summary>
    /// Counts Refresh messages so the state machine test can tell which copy of the logic received
    /// one.
    /// </summary>
    class RefreshCounter : MonoBehaviour
    {
        public int m_count;
        void Refresh() { m_count++; }
    }

    static string Asset(string name, [CallerFilePath] string here = "")
    {
        // Resolves asset paths against this source file's folder.
        return Path.Combine(Path.GetDirectoryName(here), "..", "MicroF1", "Assets", name);
    }

    static UILabel Label(GameObject parent)
    {
        GameObject go = Host.Create("Label", parent.transform);
        UILabel label = Host.Add<UILabel>(go);
        Host.Activate(go);
        return label;
    }

    // The credits modal as the scene holds it: rows scroll 10 a frame, cells 40 apart, wrap once the lowest is past y 45.
    static GameObject CreditsModal(out Transform rows)
    {
        Host.NewScene();
        BackKeyEnums.m_menuState = menuState.CREDITS;
        // The menu state and the back-key flag are static and shared between tests, so each modal
        // starts from CREDITS with the flag off.
        BackKeyEnums.m_activeBackKey = false;
        GameObject keys = Host.Create("Keys");
        Host.Add<BackKeyListener>(keys);
        Host.Activate(keys);

        GameObject rowPrefab = Host.Prefab("Row");
        CreditsRow row = Host.Add<CreditsRow>(rowPrefab);
        Host.Set(row, "m_personName", Label(rowPrefab));
        Host.Set(row, "m_jobTitle", Label(rowPrefab));
        GameObject titlePrefab = Host.Prefab("Title");
        CreditsSection title = Host.Add<CreditsSection>(titlePrefab);
        Host.Set(title, "m_title", Label(titlePrefab));

        GameObject modal = Host.Create("Credits");
        rows = Host.Create("Rows", modal.transform).transform;
        GameObject gridObject = Host.Create("Grid", rows);
        UIGrid grid = Host.Add<UIGrid>(gridObject);
        grid.cellHeight = 40f;
        Host.Activate(rows.gameObject);
        Host.Activate(gridObject);
        Credits credits = Host.Add<Credits>(modal);
        // A speed of 300 at 10 units a frame means Host frames here last 1/30 s.
        Host.Set(credits, "m_scrollSpeed", 300f);
        Host.Set(credits, "m_creditsText", new TextAsset(File.ReadAllBytes(Asset("Credits.xml"))));
        Host.Set(credits, "m_creditsWrapBounds", 45f);
        Host.Set(credits, "m_creditsRowPrefab", row);
        Host.Set(credits, "m_titlePrefab", title);
        Host.Set(credits, "m_rowParent", rows);
        Host.Set(credits, "m_creditsGrid", grid);
        return modal;
    }

    [Fact]
    public void CreditsScrollWrapAndBackKey()
    {
        GameObject modal = CreditsModal(out Transform rows);
        bool dismissed = false;
        ScreenModal.Show(modal, null, result => dismissed = true);
        Host.Frame();

        CreditsRow[] shown = rows.GetComponentsInChildren<CreditsRow>();
        // Credits.xml yields five rows.
        Assert.Equal(5, shown.Length);
        UILabel[] labels = shown[1].GetComponentsInChildren<UILabel>();
        Assert.Equal(new[] { "Alex Example", "Game Designer" }, new[] { labels[0].text, labels[1].text });
        // Consecutive rows sit one 40-unit cell apart, top to bottom.
        Assert.Equal(40f, shown[0].transform.localPosition.y - shown[1].transform.localPosition.y, 3);
        // The first frame has already scrolled the rows up by 10.
        Assert.Equal(10f, rows.localPosition.y, 3);
        modal.SendMessage("OnTOSClicked");
        // The terms button opens the privacy page, seen as the last log line.
        Assert.Equal("OpenURL: http://terms.example/#privacy", Host.Log[^1]);

        List<float> heights = new List<float>();
        for (int i = 0; i < 40; i++)
        {
            Host.Frame();
            heights.Add(rows.localPosition.y);
        }
        // The lowest row sits at -280, so it passes 45 at 330 and the rows start again from 0.
        Assert.Equal(320f, heights[30], 2);
        Assert.Equal(0f, heights[31], 2);
        // After wrapping, scrolling continues from 0 on the next frame.
        Assert.Equal(10f, heights[32], 2);

        Host.PressKey(KeyCode.Escape);
        Host.Frames(2);
        Assert.True(dismissed);
        Assert.False(modal.activeSelf);
        // Escape closes the modal, runs its callback and sets the menu state back to OPTIONS.
        Assert.Equal(menuState.OPTIONS, BackKeyEnums.m_menuState);
    }

    [Fact]
    public void BackKeyWaitsForTheModal()
    {
        GameObject modal = CreditsModal(out Transform rows);
        Host.Activate(modal);
        Host.PressKey(KeyCode.Escape);
        Host.Frames(3);
        Assert.True(modal.activeSelf);
        // Activated without ScreenModal.Show, the modal ignores Escape and the menu state stays
        // CREDITS.
        Assert.Equal(menuState.CREDITS, BackKeyEnums.m_menuState);

        bool dismissed = false;
        ScreenModal.Show(modal, null, result => dismissed = true);
        Host.Frame();
        // Once the modal is shown, the earlier back press dismisses it within one frame.
        Assert.True(dismissed);
        Assert.Equal(menuState.OPTIONS, BackKeyEnums.m_menuState);
    }

    [Fact]
    public void MessageBoxShowsDefaultsAndDismisses()
    {
        Host.NewScene();
        GameObject language = Host.Create("Localization");
        // Only the English texts are loaded, so ids resolve to English.
        Host.Add<Localization>(language).languages = new[] { new TextAsset(File.ReadAllText(Asset("Localization/English.txt"))) };
        Host.Activate(language);

        GameObject box = Host.Create("MessageBox");
        MessageBox messageBox = Host.Add<MessageBox>(box);
        UILabelLocalised[] labels = new UILabelLocalised[3];
        string[] fields = { "m_title", "m_body", "m_dismiss" };
        for (int i = 0; i < 3; i++)
        {
            GameObject go = Host.Create(fields[i], box.transform);
            labels[i] = Host.Add<UILabelLocalised>(go);
            Host.Activate(go);
            Host.Set(messageBox, fields[i], labels[i]);
        }
        object result = "none";
        // A title id, a null body and an empty dismiss text test each fallback.
        ScreenModal.Show(box, new MessageBox.MessageBoxData { Title = "id_error_title", Body = null, Dismiss = "" }, r => result = r);

        Assert.Equal("Error", labels[0].text);
        // A null body falls back to the generic error text.
        Assert.Equal("Something went wrong. Please try again.", labels[1].text);
        // An empty dismiss text hides the dismiss label.
        Assert.False(labels[2].gameObject.activeSelf);

        box.SendMessage("OnDismissClicked");
        // Dismissing passes null to the callback, replacing the initial none.
        Assert.Null(result);
        Assert.False(box.activeSelf);
    }

    [Fact]
    public void ClickedItemIsCentred()
    {
        Host.NewScene();
        GameObject root = Host.Create("Scroll");
        GameObject drag = Host.Create("Drag", root.transform);
        Host.Set(Host.Add<CenteredScrollPanel>(root), "m_draggablePanel", Host.Add<UIDraggablePanel>(drag));
        Host.Activate(drag);
        GameObject[] items = new GameObject[3];
        for (int i = 0; i < 3; i++)
        {
            items[i] = Host.Create("Item" + i, drag.transform);
            // Items are 100 apart on x, so item 2 sits at 200.
            items[i].transform.localPosition = new Vector3(100f * i, 0f, 0f);
            Host.Add<CenteredScrollItem>(items[i]);
            Host.Activate(items[i]);
        }
        Host.Activate(root);
        Host.Frames(2);
        // At start the panel stays at 0, with item 0 in the centre.
        Assert.Equal(0f, drag.transform.localPosition.x, 3);

        items[2].SendMessage("OnClick");
        Host.Frames(60);
        // Centring item 2 moves the panel to -200, bringing that item to world x 0 within 60
        // frames.
        Assert.Equal(-200f, drag.transform.localPosition.x, 2);
        Assert.Equal(0f, items[2].transform.position.x, 2);
    }

    static (AnimationTrigger, MonoBehaviour, Animation) TriggerScene()
    {
        Host.NewScene();
        GameObject go = Host.Create("Trigger");
        AnimationTrigger trigger = Host.Add<AnimationTrigger>(go);
        MonoBehaviour component = Host.Add<UILabel>(go);
        Animation animation = Host.Add<Animation>(go);
        // Sets is filled by reflection with one set named Intro, grouping the label and the
        // animation.
        Host.Set(trigger, "Sets", new List<AnimationTrigger.Set> { new AnimationTrigger.Set
        {
            Name = "Intro",
            Components = new List<MonoBehaviour> { component },
            Animations = new List<Animation> { animation },
        } });
        Host.Activate(go);
        return (trigger, component, animation);
    }

    [Fact]
    public void AnimationSetsSwitchTogether()
    {
        (AnimationTrigger trigger, MonoBehaviour component, Animation animation) = TriggerScene();
        trigger.DisableSet("Intro");
        Assert.False(component.enabled);
        // Disabling a set turns off each of its components and animations.
        Assert.False(animation.enabled);

        trigger.EnableSet("Intro");
        Assert.True(component.enabled);
        Assert.True(animation.enabled);
        // Enabling the set turns them back on and starts the animation playing.
        Assert.True(animation.isPlaying);
    }

    [Fact]
    public void UnknownSetChangesNothing()
    {
        (AnimationTrigger trigger, MonoBehaviour component, Animation animation) = TriggerScene();
        trigger.DisableSet("Outro");
        // A name with no matching set changes nothing.
        Assert.True(component.enabled);
        Assert.True(animation.enabled);
        trigger.DisableSet("Intro");
        trigger.EnableSet("Outro");
        Assert.False(component.enabled);
        // Enabling an unknown name does not turn Intro back on.
        Assert.False(animation.isPlaying);
    }

    [Fact]
    public void EnteredStateIsRefreshed()
    {
        Host.NewScene();
        // The logic root is a prefab, and entering the state works on an instantiated copy of it.
        GameObject logic = Host.Prefab("Logic");
        GameObject child = Host.Create("Child", logic.transform);
        Host.Add<RefreshCounter>(child);
        Host.Activate(child);
        GameObject go = Host.Create("Listener");
        HSMStateMachine machine = new HSMStateMachine();
        machine.Listeners.Add(Host.Add<HSMNGUIStateMachineListener>(go));
        Host.Activate(go);

        HSMState state = new HSMState { LogicRoot = logic };
        machine.EnterState(state);
        Assert.Equal(1, state.InstantiatedLogicRoot.GetComponentsInChildren<RefreshCounter>()[0].m_count);
        // Only the instantiated copy receives Refresh; the prefab's own child stays at 0.
        Assert.Equal(0, child.GetComponent<RefreshCounter>().m_count);
    }
}

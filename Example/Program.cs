// The start: does Unity's part for MicroF1's scripts. It builds each screen's scene from the game's
// data in MicroF1/Assets, runs frames, sends the clicks, keys and application messages a
// player's device would, and prints what the player would see.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Elvevik.iAP;
using Elvevik.Social;
using MicroF1.GameData;
using P31;
using Prime31;
using StringExtensions;
using UnityEngine;

static class Program
{
    static void Main()
    {
        // Every LoadAsset path and the ghost recording folder below are resolved against this
        // folder.
        Application.dataPath = AssetsFolder();
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "MicroF1-example");
        AppScene();
        CreditsScreen();
        MessageBoxScreen();
        GhostViewer();
        FrameworkCalls();
    }

    /// <summary>
    /// CallerFilePath fills here with this source file's path when it is compiled, so the assets
    /// are found in the MicroF1/Assets folder beside the Example folder, whatever the working
    /// directory.
    /// </summary>
    static string AssetsFolder([CallerFilePath] string here = "")
    {
        return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "..", "MicroF1", "Assets"));
    }

    static void Section(string title)
    {
        Console.WriteLine();
        Console.WriteLine("== " + title);
    }

    /// <summary>
    /// Returns the label as UILabel, so callers can keep plain and localised labels in one array.
    /// </summary>
    static UILabel Label<T>(GameObject parent) where T : UILabel
    {
        GameObject go = Host.Create("Label", parent.transform);
        T label = Host.Add<T>(go);
        Host.Activate(go);
        return label;
    }

    static void AppScene()
    {
        Section("App scene: FlurryLogger, ApplicationEventsListener, SocialManager, Facebook, Store");
        Host.NewScene();
        // This account is set before the scene's Facebook component exists, and the login below
        // prints the user name and ID it ends up with.
        FacebookAndroid.Account = new FacebookAccount { Id = "1001", Name = "Sam Driver" };
        // The store's console lists one of the game's two products.
        GoogleIAB.AddCatalogueItem(new GoogleSkuInfo { productId = "microf1.coins.small", title = "Coin pack", description = "500 coins", price = "0.99", priceCurrencyCode = "EUR" });

        GameObject app = Host.Create("App");
        // Host.Set fills a field by its name; here that is the serialized field that would
        // otherwise be set in the Inspector.
        Host.Set(Host.Add<FlurryLogger>(app), "m_apiKey", "FLURRY_API_KEY");
        Host.Add<ApplicationEventsListener>(app);
        // Localization is added before SocialManager and the Facebook component on the same
        // object, so text IDs can be looked up when the share dialog opens.
        Host.Set(Host.Add<Localization>(app), "languages", new[] { Host.LoadAsset("Localization/English.txt") });
        Host.Add<SocialManager>(app);
        Host.Add<IxneFen.Facebook.Facebook>(app);
        Host.Add<Store>(app);
        Host.Activate(app);
        Host.Frame();

        // The shop screen hands in its product list.
        Store store = Store.Instance;
        store.Initialise(new ProductImporter<Store.Product>().Import("/Products.xml"));
        Host.Frame();
        foreach (Store.Product product in store.Products)
        {
            Console.WriteLine("Shop shows: " + product.Title + " (" + product.ProductIdentifier + ") " + product.FormattedPrice + " " + product.CurrencyCode);
        }
        Console.WriteLine("Store initialised: " + store.IsInitalised + "; " + store.LastError);
        store.TransactionFinished += transaction => Console.WriteLine("Purchase finished: " + transaction.Result);
        // The purchase runs on the first product the store lists, with a quantity of 1, and the
        // frame that follows lets TransactionFinished print.
        Console.WriteLine("Purchase started: " + store.PurchaseProduct(store.Products[0], 1));
        Host.Frame();

        IxneFen.Facebook.Facebook facebook = IxneFen.Facebook.Facebook.Instance;
        facebook.Login(loggedIn => Console.WriteLine("Facebook login: " + loggedIn));
        // Several frames run before the user is read, because the login callback does not have to
        // fire inside the call.
        Host.Frames(3);
        Console.WriteLine("Facebook user: " + facebook.UserName + " (" + facebook.UserID + "), state " + facebook.State);
        SocialManager social = UnityEngine.Object.FindObjectOfType<SocialManager>();
        social.OnShareResult += (result, method, data, userData) => Console.WriteLine("Shared " + data.ID + " on " + method + ": " + result);
        // The race results screen hands in the share and its analytics event.
        social.Share(SocialMethod.Facebook, new ShareData { ID = "lap_record", TitleID = "id_share_title", BodyID = "id_share_body", Link = "http://microf1.example/lap" }, new SocialShareEvent());
        Host.Frames(2);
        Console.WriteLine("Facebook post: " + FacebookAndroid.Account.Posts.Last()["description"]);

        Host.SendApplicationMessage("OnApplicationPause", true);
        Host.SendApplicationMessage("OnApplicationPause", false);
        // The time scale is set to 0 before the quit message, so the printed value shows what
        // quitting does to it.
        Time.timeScale = 0f; // a race paused when the player quits
        Host.SendApplicationMessage("OnApplicationQuit");
        Console.WriteLine("Time scale after quit: " + Time.timeScale);
    }

    static void CreditsScreen()
    {
        Section("Credits modal");
        Host.NewScene();
        GameObject keys = Host.Create("BackKey");
        // BackKeyListener turns the Escape press below into BackKeyEnums.m_activeBackKey.
        Host.Add<BackKeyListener>(keys);
        Host.Activate(keys);

        // The row and title are built as prefabs with their labels as children, and Credits gets
        // them as templates for the rows it shows.
        GameObject rowPrefab = Host.Prefab("CreditsRow");
        CreditsRow row = Host.Add<CreditsRow>(rowPrefab);
        Host.Set(row, "m_personName", Label<UILabel>(rowPrefab));
        Host.Set(row, "m_jobTitle", Label<UILabel>(rowPrefab));
        GameObject titlePrefab = Host.Prefab("CreditsTitle");
        CreditsSection title = Host.Add<CreditsSection>(titlePrefab);
        Host.Set(title, "m_title", Label<UILabel>(titlePrefab));

        GameObject modal = Host.Create("Credits");
        Transform rows = Host.Create("Rows", modal.transform).transform;
        GameObject gridObject = Host.Create("Grid", rows);
        UIGrid grid = Host.Add<UIGrid>(gridObject);
        // Each grid cell is 40 high, so rows placed by the grid are spaced 40 apart in y.
        grid.cellHeight = 40f;
        Host.Activate(rows.gameObject);
        Host.Activate(gridObject);
        Credits credits = Host.Add<Credits>(modal);
        Host.Set(credits, "m_scrollSpeed", 300f);
        Host.Set(credits, "m_creditsText", Host.LoadAsset("Credits.xml"));
        Host.Set(credits, "m_creditsWrapBounds", 60f);
        Host.Set(credits, "m_creditsRowPrefab", row);
        Host.Set(credits, "m_titlePrefab", title);
        Host.Set(credits, "m_rowParent", rows);
        Host.Set(credits, "m_creditsGrid", grid);

        // The options screen opens the credits.
        BackKeyEnums.m_menuState = menuState.CREDITS;
        // No show data is passed. The callback prints once the modal is dismissed.
        ScreenModal.Show(modal, null, result => Console.WriteLine("Credits closed"));
        Host.Frame();
        foreach (CreditsRow shown in rows.GetComponentsInChildren<CreditsRow>())
        {
            UILabel[] labels = shown.GetComponentsInChildren<UILabel>();
            // labels[0] is the person name and labels[1] the job title, since that is the order
            // they were created under the row prefab.
            Console.WriteLine("  " + labels[0].text + " - " + labels[1].text + " at y " + shown.transform.position.y.ToString("F1"));
        }
        // Five passes of ten frames each, printing the rows' y after each pass, trace the scroll
        // that m_scrollSpeed drives.
        for (int pass = 0; pass < 5; pass++)
        {
            Host.Frames(10);
            Console.WriteLine("After " + Time.frameCount + " frames the rows are at y " + rows.localPosition.y.ToString("F1"));
        }
        // SendMessage calls OnTOSClicked on every component of the modal and, with its default
        // options, logs an error if none has it.
        modal.SendMessage("OnTOSClicked");
        // The key press needs a frame for BackKeyListener.Update to see it before the modal and
        // menu state are printed.
        Host.PressKey(KeyCode.Escape);
        Host.Frame();
        Console.WriteLine("Back key: modal showing " + modal.activeSelf + ", menu state " + BackKeyEnums.m_menuState);
    }

    static void MessageBoxScreen()
    {
        Section("Message box");
        Host.NewScene();
        GameObject language = Host.Create("Language");
        Host.Set(Host.Add<Localization>(language), "languages", new[] { Host.LoadAsset("Localization/English.txt") });
        Host.Activate(language);
        GameObject box = Host.Create("MessageBox");
        MessageBox messageBox = Host.Add<MessageBox>(box);
        UILabel[] labels = { Label<UILabelLocalised>(box), Label<UILabelLocalised>(box), Label<UILabelLocalised>(box) };
        Host.Set(messageBox, "m_title", labels[0]);
        Host.Set(messageBox, "m_body", labels[1]);
        Host.Set(messageBox, "m_dismiss", labels[2]);
        // Body is null and Dismiss is empty, and the prints show how MessageBox handles those
        // texts. The null callback is allowed because ScreenModal.Dismiss checks it.
        ScreenModal.Show(box, new MessageBox.MessageBoxData { Title = "id_error_title", Body = null, Dismiss = "" }, null);
        Console.WriteLine("Title: " + labels[0].text);
        Console.WriteLine("Body: " + labels[1].text);
        Console.WriteLine("Dismiss button showing: " + labels[2].gameObject.activeSelf);
    }

    static void GhostViewer()
    {
        Section("Ghost viewer");
        Host.NewScene();
        GameObject point = Host.Prefab("Point");
        Host.Add<MeshRenderer>(point);
        GameObject car = Host.Prefab("Car");
        // The car needs CarLap because GhostViewerNetworkHandler.Start gets it from each copy and
        // the camera's data provider follows it.
        Host.Add<CarLap>(car);
        GameObject viewer = Host.Create("GhostViewer");
        GhostViewerDataHandler data = Host.Add<GhostViewerDataHandler>(viewer);
        Host.Set(data, "m_pointPrefab", point);
        GhostViewerNetworkHandler network = Host.Add<GhostViewerNetworkHandler>(viewer);
        Host.Set(network, "m_dataHandler", data);
        string[] files = Directory.GetFiles(Path.Combine(Application.dataPath, "Game/Race/GhostRacers/BlobData"));
        // Directory.GetFiles does not promise an order, so the paths are sorted to load the ghosts
        // in a fixed order, and the last one gets the camera. Each path is made relative to
        // dataPath for LoadAsset.
        Host.Set(network, "m_ghostRecordings", files.OrderBy(f => f).Select(f => Host.LoadAsset(Path.GetRelativePath(Application.dataPath, f))).ToArray());
        Host.Set(network, "m_trackName", "Harbour Loop");
        Host.Set(network, "m_carPrefab", car);
        GameObject camera = Host.Create("CarCamera");
        Host.Add<CarCamera>(camera);
        // The camera is activated before the viewer, because the viewer's Start looks up the
        // CarCamera to give it a data provider.
        Host.Activate(camera);
        Host.Activate(viewer);
        // This first frame runs the viewer's Start, which loads every recording, makes a car for
        // each ghost and points the camera at the last car.
        Host.Frame();

        Host.Click("Play");
        for (int pass = 0; pass < 3; pass++)
        {
            Host.Frames(10);
            // Prints each ghost's gamer tag with the position of its car.
            Console.WriteLine(string.Join("  ", data.Ghosts.Select(g => g.GhostMetaData.GamerTag + " at " + g.User.CarPointer.transform.position)));
            Console.WriteLine("  " + Panel("Clock Time") + ", " + Panel("Frame"));
        }
        Host.Click("Fast-Forward");
        Host.Frame();
        Console.WriteLine("  " + Panel("Replay Speed"));
        Host.Click("Next Ghost");
        Host.Click("Draw Positions Line");
        Host.Frames(3);
        // The focused ghost is the one whose focus indicator is enabled. First throws if there is
        // none.
        GhostViewerDataHandler.Ghost focussed = data.Ghosts.First(g => g.FocusIndicator != null && g.FocusIndicator.enabled);
        Console.WriteLine("Focus on " + focussed.GhostMetaData.GamerTag + ", camera at " + UnityEngine.Object.FindObjectOfType<CarCamera>().transform.position + ", " + focussed.PositionPointRenderers.Count(r => r.enabled) + " position markers shown around " + Panel("Frame"));

        // A developer opens the trimming controls and saves 200 ms to 1200 ms to a temporary folder.
        data.ShowTrimmingGUI = true;
        string folder = Directory.CreateTempSubdirectory("ghost-trim").FullName + "/";
        Host.Click("Pause");
        // The time field starts out empty, so the first jump types over an empty field, and the
        // second one over the 200 left from the first.
        GoTo("", "200");
        Host.Click("Set Trim Start");
        GoTo("200", "1200");
        Host.Click("Set Trim End");
        Host.Type(Application.dataPath + "/Game/Race/GhostRacers/BlobData/", folder);
        Host.Frame();
        Host.Click("Trim & Save");
        Host.Frame();
        // Two frames run after saving, and the first text starting with "Saved: " or containing
        // "!" is printed, so a failure message is shown as well.
        Host.Frame();
        Console.WriteLine("Trim: " + Host.Texts.First(t => t.StartsWith("Saved: ") || t.Contains("!")));
    }

    /// <summary>
    /// Finds the info text that begins with "Replay Speed", splits it into lines and returns the
    /// first line starting with the given name. It throws if either is missing.
    /// </summary>
    static string Panel(string line)
    {
        return Host.Texts.First(t => t.StartsWith("Replay Speed")).Split('\n').First(l => l.StartsWith(line));
    }

    /// <summary>
    /// Types the time into the field now showing shown and runs a frame so the GUI takes the text
    /// before Go is clicked.
    /// </summary>
    static void GoTo(string shown, string time)
    {
        Host.Type(shown, time);
        Host.Frame();
        Host.Click("Go");
        Host.Frames(2);
    }

    /// <summary>
    /// Prints when its Refresh is called, which shows whether the state machine listener reaches
    /// panels under the entered state's logic root.
    /// </summary>
    class RefreshedPanel : MonoBehaviour
    {
        void Refresh()
        {
            Console.WriteLine("State refresh: " + name + " refreshed");
        }
    }

    static void FrameworkCalls()
    {
        Section("Framework");
        Host.NewScene();
        GameObject panelObject = Host.Create("ScrollPanel");
        Host.Add<UIDraggablePanel>(panelObject);
        CenteredScrollPanel panel = Host.Add<CenteredScrollPanel>(panelObject);
        Host.Set(panel, "m_draggablePanel", panelObject.GetComponent<UIDraggablePanel>());
        List<CenteredScrollItem> items = new List<CenteredScrollItem>();
        for (int i = 0; i < 3; i++)
        {
            GameObject item = Host.Create("Item" + i, panelObject.transform);
            // The items sit at x 0, 100 and 200. Clicking the third should centre the panel on x
            // 200.
            item.transform.localPosition = new Vector3(100f * i, 0f, 0f);
            items.Add(Host.Add<CenteredScrollItem>(item));
            Host.Activate(item);
        }
        Host.Activate(panelObject);
        Host.Frames(30);
        items[2].SendMessage("OnClick");
        Host.Frames(30);
        Console.WriteLine("Centred scroll panel: third item clicked, panel at " + panelObject.transform.localPosition + ", item at " + items[2].transform.position);

        GameObject animated = Host.Create("Animated");
        AnimationTrigger trigger = Host.Add<AnimationTrigger>(animated);
        Animation animation = Host.Add<Animation>(animated);
        animation.enabled = false;
        // The Intro set ties the scroll panel component and the animation together, so disabling
        // or enabling the set acts on both.
        Host.Set(trigger, "Sets", new List<AnimationTrigger.Set> { new AnimationTrigger.Set { Name = "Intro", Components = new List<MonoBehaviour> { panel }, Animations = new List<Animation> { animation } } });
        Host.Activate(animated);
        trigger.DisableSet("Intro");
        Console.WriteLine("Animation set Intro disabled: panel enabled " + panel.enabled + ", animation enabled " + animation.enabled);
        trigger.EnableSet("Intro");
        Console.WriteLine("Animation set Intro enabled: panel enabled " + panel.enabled + ", animation playing " + animation.isPlaying);

        GameObject logicRoot = Host.Prefab("GarageLogic");
        // The panel is a child of the prefab, so EnterState's copy of the logic root carries a
        // copy of it.
        Host.Add<RefreshedPanel>(Host.Create("GaragePanel", logicRoot.transform));
        GameObject machineObject = Host.Create("StateMachine");
        HSMStateMachine machine = new HSMStateMachine();
        machine.Listeners.Add(Host.Add<HSMNGUIStateMachineListener>(machineObject));
        Host.Activate(machineObject);
        // EnterState instantiates the logic root, stores the copy in the state and then calls
        // OnStateEnter on the NGUI listener.
        machine.EnterState(new HSMState { LogicRoot = logicRoot });

        Console.WriteLine("Format: " + GarbageFreeStringBuilder.Format("Lap {0} of {1}", 2, 5));
        // The length of (3, 4) is 5, so the normalised vector should print as (0.6, 0.8).
        MicroF1.Shared.Utilities.Vector2 direction = new MicroF1.Shared.Utilities.Vector2(3f, 4f).Normalize();
        Console.WriteLine("Vector (3, 4) normalised: (" + direction.X + ", " + direction.Y + ")");

        DBTeamLiveryData livery = new DBTeamLiveryData { TeamLiveryDataID = 7, ColourSwatchID = 3, CarNumberStyle = 2, Decals = new Dictionary<byte, Decal> { { 1, new Decal { DecalItemID = 11, ColourSwatchID = 4, Position = 1 } }, { 2, new Decal { DecalItemID = 12, ColourSwatchID = 5, Position = 2 } } } };
        Dictionary<byte, object> entries = livery.ToDictionary();
        DBTeamLiveryData back = new DBTeamLiveryData();
        back.FromDictionary(entries);
        // The livery is written to a byte-keyed dictionary and read into a fresh object. The
        // printed ID and decal IDs 11 and 12 show whether it comes back whole.
        Console.WriteLine("Livery round trip: " + entries.Count + " entries, back with livery " + back.TeamLiveryDataID + " and decals " + string.Join(", ", back.Decals.Select(d => d.Key + ":" + d.Value.DecalItemID)));
    }
}

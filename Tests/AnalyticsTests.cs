/*
 * Checks that analytics events reach the Flurry plugin's event list as JSON, keyed by event name.
 * Each test calls Fresh first to clear the static loggers, events and session flag, and to point
 * saved data at a new folder. Scene then builds the analytics object and runs one frame so its
 * start-up events fire. Last reads the newest event of a name back into a string dictionary so
 * single fields can be asserted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using UnityEngine;
using Xunit;

public class AnalyticsTests
{
    // A new scene, an empty prefs folder and a Flurry with no session or events yet.
    static string Fresh()
    {
        Host.NewScene();
        Host.Log.Clear();
        AnalyticsManager.EventLoggers.Clear();
        FlurryPlugin.Events.Clear();
        FlurryPlugin.SessionStarted = false;
        // A GUID in the folder name gives each test its own folder, so no two runs share saved
        // data.
        string dir = Path.Combine(Path.GetTempPath(), "h1-" + Guid.NewGuid());
        Directory.CreateDirectory(dir);
        Application.persistentDataPath = dir;
        return dir;
    }

    // The game's analytics object: Flurry, the listener, a SocialManager and the Store.
    static GameObject Scene()
    {
        GameObject go = Host.Create("Analytics");
        // The API key field is set by reflection before activation; FlurryLoggerForwardsEveryEvent
        // shows nothing is forwarded until the object is active.
        Host.Set(Host.Add<FlurryLogger>(go), "m_apiKey", "KEY");
        Host.Add<ApplicationEventsListener>(go);
        Host.Add<Elvevik.Social.SocialManager>(go);
        Host.Add<Elvevik.iAP.Store>(go);
        Host.Activate(go);
        // The start-up events are logged during this first frame.
        Host.Frame();
        return go;
    }

    static Dictionary<string, string> Last(string name)
    {
        // Last with a predicate throws when no event of that name was logged, which fails the
        // test.
        return JsonSerializer.Deserialize<Dictionary<string, string>>(FlurryPlugin.Events.Last(e => e.Key == name).Value);
    }

    [Fact]
    public void SessionEventsReachFlurry()
    {
        Fresh();
        Scene();
        // Start-up logs exactly these four events, in this order.
        Assert.Equal(new[] { "AppStartEvent", "AppStartEvent2", "HOST_Config", "GAME_Options" }, FlurryPlugin.Events.Select(e => e.Key));
        // Sound reads as on for a new player, because IsSoundOn defaults to true when unset.
        Assert.Equal("On", Last("GAME_Options")["Sound"]);
        // Every payload carries the current session ID.
        Assert.All(FlurryPlugin.Events, e => Assert.Contains(ApplicationEventsListener.CurrentSessionID, e.Value));

        Host.SendApplicationMessage("OnApplicationPause", true);
        UserProfile.IsSoundOn = false;
        Host.SendApplicationMessage("OnApplicationPause", false);
        // Splitting the JSON on quote marks puts the first field's value at index 3, so this reads
        // the first value of each AppPauseEvent: True for the pause, then False for the resume.
        Assert.Equal(new[] { "True", "False" }, FlurryPlugin.Events.Where(e => e.Key == "AppPauseEvent").Select(e => e.Value.Split('"')[3]));
        // Resuming applies the sound setting that was turned off during the pause, so the listener
        // is muted.
        Assert.Equal(0f, AudioListener.volume);

        Host.SendApplicationMessage("OnApplicationQuit");
        // Quitting logs its event last.
        Assert.Equal("AppQuitEvent", FlurryPlugin.Events.Last().Key);
    }

    [Fact]
    public void OptionsGameCenterAndReviewEvents()
    {
        Fresh();
        GameObject go = Scene();
        UserProfile.IsLeftHanded = true;
        UserProfile.IsGyroOn = true;
        UserProfile.IsSoundOn = false;
        UserProfile.DirectControls = true;
        // Logging on demand reads the four options just stored.
        ApplicationEventsListener.LogOptionsEvent();
        Dictionary<string, string> options = Last("GAME_Options");
        // Each bool is logged as a word: left hand, tilt on, sound off, direct steering.
        Assert.Equal(new[] { "Left", "On", "Off", "Direct" }, new[] { options["Hand"], options["Tilt"], options["Sound"], options["SteeringMethod"] });

        ChallengeContext.CurrentListOfChallenges.Clear();
        ChallengeContext.CurrentListOfChallenges.Add(new ChallengeContext.Challenge { Stars = 3, BonusStars = 1 });
        ChallengeContext.CurrentListOfChallenges.Add(new ChallengeContext.Challenge { Stars = 2 });
        ApplicationEventsListener.LogGameCenterAccessed();
        // Stars add across challenges, 3 + 2 = 5; the bonus star is not part of this total.
        Assert.Equal("5", Last("GameCenterAccessed")["TotalStarsEarned"]);

        go.SendMessage("OnAlertButtonClicked", "Rate now");
        // The review event holds the clicked button text and the star total, in that order.
        Assert.Equal(new[] { "Rate now", "5" }, Last("App_AskedForReview").Values);
    }

    [Fact]
    public void FlurryLoggerForwardsEveryEvent()
    {
        Fresh();
        GameObject go = Host.Create("Flurry");
        Host.Set(Host.Add<FlurryLogger>(go), "m_apiKey", "KEY");
        AnalyticsManager.LogEvent(new AppQuitEvent { SubID = "before" });
        // Before activation the logger is not registered, so this event is dropped rather than
        // held back.
        Assert.Empty(FlurryPlugin.Events);

        Host.Activate(go);
        AnalyticsManager.LogEvent(new AppQuitEvent { CurrentApplicationState = "Race", TimeSinceSessionStart = "00:01:00", SubID = "S1" });
        string json = "{\"CurrentApplicationState\":\"Race\",\"TimeSinceSessionStart\":\"00:01:00\",\"SubID\":\"S1\"}";
        // The only event forwarded is keyed by its type name, with its fields serialised as the
        // value.
        Assert.Equal(new KeyValuePair<string, string>("AppQuitEvent", json), Assert.Single(FlurryPlugin.Events));
    }

    [Fact]
    public void FirstSessionIsSavedOnceAndReadBackLater()
    {
        Fresh();
        Scene();
        string birth = UserProfile.GetString("Birth", null);
        // The first run saves a Birth value, so its time since the first session is zero.
        Assert.Equal("00:00:00", Last("AppStartEvent2")["SinceFirstSession"]);

        // A later run on the same saved data.
        Thread.Sleep(1100);
        Host.NewScene();
        // Only the scene and loggers are reset, not the data folder, so the saved Birth survives
        // into this run.
        AnalyticsManager.EventLoggers.Clear();
        Scene();
        Assert.Equal(birth, UserProfile.GetString("Birth", null));
        // The sleep of over a second makes this at least one second, which shows the time is
        // counted from the saved Birth rather than restarted.
        Assert.True(TimeSpan.Parse(Last("AppStartEvent2")["SinceFirstSession"]) >= TimeSpan.FromSeconds(1));
    }

    [Fact]
    public void QuitPutsTimeScaleBack()
    {
        Fresh();
        Scene();
        Time.timeScale = 0.25f;
        Host.SendApplicationMessage("OnApplicationQuit");
        Assert.Equal(1f, Time.timeScale);
        // Quitting puts a slowed time scale back to 1 and logs that it did.
        Assert.Contains("Application QUIT!, reseting time scale back to 1", Host.Log);
    }
}

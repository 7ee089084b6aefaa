/*
 * Drives the Facebook wrapper through login, posting, friends, sharing and logout against the
 * account in FacebookAndroid.Account, and checks the posts and permissions recorded on that
 * account. Scene clears the wrapper's static instance by reflection, gives it a fresh data folder
 * unless one is passed, marks the network reachable and loads two texts whose [PLAYER_NAME] the
 * tests see filled with the logged-in name. LogIn starts a login, runs three frames and returns
 * the callback's result, or null if none arrived.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Elvevik.Social;
using IxneFen.Facebook;
using Prime31;
using UnityEngine;
using Xunit;

public class FacebookTests
{
	/// <summary>
	/// PlayerPrefs key that reads 1 once publish permission has been requested and 0 after logout.
	/// </summary>
	const string c_publishKey = "Config/FB/RequestedPublishPermisions";

	static FacebookAccount Ada()
	{
		// Friend 7 has the game and a picture; friend 8 has neither, which GetFriends must report
		// as false and null.
		return new FacebookAccount { Id = "42", Name = "Ada", Friends = {
			new FacebookAccount.Friend { Id = "7", Name = "Bo", Installed = true, PictureUrl = "http://pic/bo" },
			new FacebookAccount.Friend { Id = "8", Name = "Cy" } } };
	}

	// A fresh scene with the wrapper, the texts and whatever else is given, logged in as account.
	static IxneFen.Facebook.Facebook Scene(FacebookAccount account, string dataPath = null, params System.Type[] more)
	{
		Host.NewScene();
		// Clears the static m_instance field so no wrapper from an earlier scene carries over.
		typeof(IxneFen.Facebook.Facebook).GetField("m_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		// Passing the same data path again lets one test span two sessions on the same saved data.
		Application.persistentDataPath = dataPath ?? Directory.CreateTempSubdirectory().FullName;
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		FacebookAndroid.Account = account;
		GameObject go = Host.Create("Social");
		Host.Set(Host.Add<Localization>(go), "languages", new[] { new TextAsset("TITLE = [PLAYER_NAME] set a record\nBODY = Beat [PLAYER_NAME]") });
		IxneFen.Facebook.Facebook facebook = Host.Add<IxneFen.Facebook.Facebook>(go);
		foreach (System.Type type in more) go.AddComponent(type);
		Host.Activate(go);
		return facebook;
	}

	static bool? LogIn(IxneFen.Facebook.Facebook facebook)
	{
		bool? result = null;
		facebook.Login(r => result = r);
		// Three frames give the login and the user-info fetch time to complete.
		Host.Frames(3);
		return result;
	}

	[Fact]
	public void LoginFetchesTheUserAndLogoutEndsTheSession()
	{
		FacebookAccount ada = Ada();
		IxneFen.Facebook.Facebook facebook = Scene(ada);
		int infos = 0;
		facebook.OnHasUserInfo += () => infos++;
		bool? result = null;
		facebook.Login(r => result = r);
		// Login is asynchronous: the state moves to LoggingIn at once and the callback has not run
		// yet.
		Assert.Equal(FacebookState.LoggingIn, facebook.State);
		Assert.Null(result);
		Host.Frames(3);
		Assert.True(result);
		Assert.True(facebook.IsLoggedIn && facebook.IsSessionValid && facebook.HasUserInfo);
		// OnHasUserInfo fires exactly once for the login.
		Assert.Equal(("42", "Ada", 1), (facebook.UserID, facebook.UserName, infos));
		// A first login requests the read permissions and then publish_stream.
		Assert.Equal(new[] { "basic_info", "email", "user_likes", "publish_stream" }, ada.Permissions);

		facebook.Logout();
		// Logout goes straight to Invalid and drops both the session and the user info.
		Assert.Equal(FacebookState.Invalid, facebook.State);
		Assert.False(facebook.IsSessionValid || facebook.HasUserInfo);
	}

	[Fact]
	public void DialogsAndPostsReachTheAccount()
	{
		FacebookAccount ada = Ada();
		IxneFen.Facebook.Facebook facebook = Scene(ada);
		LogIn(facebook);
		var results = new List<bool>();
		// Each callback adds to results, so the order of results matches the order of calls.
		facebook.OpenFacebookDialog("TITLE", "BODY", "http://game", "http://pic", results.Add);
		Host.Frame();
		facebook.PostToFriend("7", "TITLE", "BODY", "http://game", "", results.Add);
		Host.Frame();
		facebook.InviteFriends("TITLE", "BODY", results.Add);
		Host.Frame();
		facebook.PostImageToWall("BODY", new byte[] { 1 }, results.Add);
		// PostMessageToWall takes no callback, so it adds a post but no result: four results
		// against five posts.
		facebook.PostMessageToWall("TITLE", "BODY", "http://game", "http://pic");
		Host.Frame();
		Assert.Equal(new[] { true, true, true, true }, results);
		Assert.Equal(5, ada.Posts.Count);
		// Dialog posts carry the localised title and body with the player's name filled in.
		Assert.Equal(("Ada set a record", "Beat Ada", "http://game"), (ada.Posts[0]["name"], ada.Posts[0]["description"], ada.Posts[0]["link"]));
		Assert.Equal(("7", "http://game"), (ada.Posts[1]["to"], ada.Posts[1]["link"]));
		Assert.Equal(("Ada set a record", "Beat Ada"), (ada.Posts[2]["title"], ada.Posts[2]["message"]));
		Assert.Equal("Beat Ada", ada.Posts[3]["message"]);
		Assert.Equal("http://game", ada.Posts[4]["link"]);

		facebook.Logout();
		facebook.OpenFacebookDialog("TITLE", "BODY", null, null, results.Add);
		Host.Frame();
		// After logout the dialog fails through its callback, giving the fifth result false.
		Assert.False(results[4]);
	}

	[Fact]
	public void ErrorPayloadsFailThePostAndLogOutOnResume()
	{
		FacebookAccount ada = Ada();
		IxneFen.Facebook.Facebook facebook = Scene(ada);
		LogIn(facebook);
		ada.Permissions.Remove("publish_stream");
		var results = new List<bool>();
		facebook.PostImageToWall("BODY", new byte[] { 1 }, results.Add);
		Host.Frame();
		// Without publish permission the image post reports failure.
		Assert.Equal(new[] { false }, results);

		ada.Permissions.Clear();
		Host.SendApplicationMessage("OnApplicationPause", false);
		Host.Frame();
		// With every permission gone, resuming the app ends the session and the state becomes
		// Invalid.
		Assert.Equal(FacebookState.Invalid, facebook.State);
	}

	[Fact]
	public void DeclinedPublishAndAShareWithNoDialogKeepTheSession()
	{
		IxneFen.Facebook.Facebook facebook = Scene(Ada());
		LogIn(facebook);
		// A declined reauthorisation, a successful share and a share event with null data must all
		// leave the user logged in.
		FacebookManager.reauthorizationFailedEvent(new P31Error("declined"));
		FacebookManager.shareDialogSucceededEvent(new Dictionary<string, object> { { "postId", "1" } });
		FacebookManager.shareDialogSucceededEvent(null);
		Assert.True(facebook.IsLoggedIn);
	}

	[Fact]
	public void GetFriendsListsTheAccountsFriends()
	{
		IxneFen.Facebook.Facebook facebook = Scene(Ada());
		LogIn(facebook);
		// Friends is replaced with an empty list first, so the count below reflects only this
		// fetch.
		facebook.Friends = new List<FacebookFriend>();
		facebook.GetFriends();
		Host.Frame();
		Assert.Equal(2, facebook.Friends.Count);
		FacebookFriend bo = facebook.Friends[0], cy = facebook.Friends[1];
		// Installed on the account shows up as HasGame.
		Assert.Equal(("7", "Bo", true, "http://pic/bo"), (bo.Id, bo.Name, bo.HasGame, bo.PictureUrl));
		Assert.Equal(("8", "Cy", false, null), (cy.Id, cy.Name, cy.HasGame, cy.PictureUrl));
	}

	[Fact]
	public void ShareLogsInPostsAndReachesFlurry()
	{
		FacebookAccount ada = Ada();
		AnalyticsManager.EventLoggers.Clear();
		FlurryPlugin.Events.Clear();
		ChallengeContext.CurrentListOfChallenges.Clear();
		// The static loggers, events and challenges are reset because other tests fill them; one
		// challenge with 2 bonus stars gives the expected TotalBonusStars.
		ChallengeContext.CurrentListOfChallenges.Add(new ChallengeContext.Challenge { BonusStars = 2 });
		// The social manager, Flurry logger, store and events listener go on the same object as
		// the wrapper.
		IxneFen.Facebook.Facebook facebook = Scene(ada, null, typeof(SocialManager), typeof(FlurryLogger), typeof(Elvevik.iAP.Store), typeof(ApplicationEventsListener));
		Host.Frame();
		SocialManager social = Object.FindObjectOfType<SocialManager>();
		var results = new List<bool>();
		social.OnShareResult += (result, method, data, userData) => results.Add(result);
		ShareData share = new ShareData { ID = "lap", TitleID = "TITLE", BodyID = "BODY", Link = "http://game" };
		SocialShareEvent shared = new SocialShareEvent();
		social.Share(SocialMethod.Facebook, share, shared);
		// No login was done first, so the share must log in before it posts; four frames cover
		// both.
		Host.Frames(4);
		Assert.Equal(new[] { true }, results);
		Assert.True(facebook.IsLoggedIn);
		Assert.Equal(("Ada set a record", "Beat Ada"), (ada.Posts[0]["name"], ada.Posts[0]["description"]));
		// No handler is left attached to OnHasUserInfo after the share.
		Assert.Null(facebook.OnHasUserInfo);
		// The share fills the event passed in with its method, result, share ID and bonus star
		// total.
		Assert.Equal(("Facebook", "True", "lap", "2"), (shared.Method, shared.Result, shared.ShareID, shared.TotalBonusStars));
		// The same event is also logged to Flurry under its type name.
		KeyValuePair<string, string> logged = FlurryPlugin.Events.FindLast(e => e.Key == "SocialShareEvent");
		Assert.Contains("\"Method\":\"Facebook\"", logged.Value);
		Assert.Contains("\"Result\":\"True\"", logged.Value);
	}

	[Fact]
	public void PublishPermissionsAreAskedOnceAcrossSessions()
	{
		// Both sessions use this one folder, so what the first session saves is there for the
		// second.
		string data = Directory.CreateTempSubdirectory().FullName;
		FacebookAccount first = Ada(), second = Ada();
		LogIn(Scene(first, data));
		Assert.Contains("publish_stream", first.Permissions);
		IxneFen.Facebook.Facebook facebook = Scene(second, data);
		Assert.True(LogIn(facebook));
		Assert.True(facebook.IsLoggedIn);
		// The second login succeeds without asking for publish_stream, because the first already
		// saved that it was requested.
		Assert.DoesNotContain("publish_stream", second.Permissions);
	}

	[Fact]
	public void SecondLoginWhileLoggingInKeepsTheFirstCallback()
	{
		IxneFen.Facebook.Facebook facebook = Scene(Ada());
		bool? first = null, second = null;
		facebook.Login(r => first = r);
		facebook.Login(r => second = r);
		Host.Frames(3);
		Assert.True(first);
		// A Login made while one is running gets no result; only the first callback is answered.
		Assert.Null(second);
	}

	[Fact]
	public void LogoutForgetsThePublishRequest()
	{
		IxneFen.Facebook.Facebook facebook = Scene(Ada());
		LogIn(facebook);
		// A completed login stores 1 under the publish key.
		Assert.Equal(1, PlayerPrefs.GetInt(c_publishKey, 0));
		facebook.Logout();
		Assert.Equal(0, PlayerPrefs.GetInt(c_publishKey, 1));
		FacebookAccount other = FacebookAndroid.Account = Ada();
		Assert.True(LogIn(facebook));
		// With the flag reset by logout, a new account is asked for publish permission again.
		Assert.Contains("publish_stream", other.Permissions);
	}

	[Fact]
	public void LoginWithoutAnAccountFails()
	{
		IxneFen.Facebook.Facebook facebook = Scene(null);
		Assert.False(LogIn(facebook));
		// With no account the login fails and the wrapper falls back to Initialised, not Invalid.
		Assert.Equal(FacebookState.Initialised, facebook.State);
	}
}

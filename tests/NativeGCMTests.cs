/*
 * Tests the NativeGCMAndroid gateway and NativeGCMAgent against NativeGCMPlugin, recording each
 * static agent event as a string and capturing what the native side logs to the console. One agent
 * object is shared by all tests through static fields, so the static constructor builds it and
 * subscribes once, and each test's constructor resets the platform, the log and the recorded
 * events. Start then gives every test a fresh plugin with no registration id, so no test depends
 * on another's registration. The assembly runs tests one at a time because they share this static
 * state and the scene.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class NativeGCMTests
{
	// Only the first agent of the process is kept, as in a game, so all tests share this one. It
	// sits under a parent, which is kept with it.
	static readonly GameObject agentObject = new GameObject("agent");
	static readonly NativeGCMAgent agent;
	static readonly List<string> events = new List<string>();
	/// <summary>
	/// The last id OnDeviceRegistered reported; the expected event strings are built from it.
	/// </summary>
	static string registrationId;
	// What the native side logs.
	readonly StringWriter log = new StringWriter();

	static NativeGCMTests()
	{
		// Parented before AddComponent, since Awake runs inside it; only the top-level object's
		// kept flag counts on a load, so the first test's load shows the agent keeps its root.
		agentObject.transform.parent = new GameObject("Managers").transform;
		agent = agentObject.AddComponent<NativeGCMAgent>();
		// Subscribed once: a per-test subscription would record each event again for every test
		// that ran before.
		NativeGCMAgent.OnDeviceRegistered += id => { registrationId = id; Record("OnDeviceRegistered", id); };
		NativeGCMAgent.OnFailedToRegisterDevice += err => Record("OnFailedToRegisterDevice", err);
		NativeGCMAgent.OnDeviceUnregistered += () => Record("OnDeviceUnregistered");
		NativeGCMAgent.OnFailedToUnregisterDevice += err => Record("OnFailedToUnregisterDevice", err);
		NativeGCMAgent.OnMessageSentToCloud += msgId => Record("OnMessageSentToCloud", msgId);
		NativeGCMAgent.OnFailedToSendMessageToCloud += (msgId, err) => Record("OnFailedToSendMessageToCloud", msgId, err);
		NativeGCMAgent.OnDeviceRegistrationIdPosted += (id, response) => Record("OnDeviceRegistrationIdPosted", id, response);
		NativeGCMAgent.OnFailedToPostDeviceRegistrationId += (id, err) => Record("OnFailedToPostDeviceRegistrationId", id, err);
		NativeGCMAgent.OnNotificationReceived += n => Record("OnNotificationReceived", n.Select(p => p.Key + "=" + p.Value).ToArray());
	}

	public NativeGCMTests()
	{
		// Reset for each test because the lifecycle test switches to LinuxPlayer.
		Application.platform = RuntimePlatform.Android;
		// Debug.Log writes to the console, so the plugin's log lines land in this test's own
		// writer.
		Console.SetOut(log);
		events.Clear();
	}

	static void Record(string name, params string[] args)
	{
		// Record("OnFailedToSendMessageToCloud", "m2", "device is not registered") gives
		// OnFailedToSendMessageToCloud(m2, device is not registered).
		events.Add(name + "(" + string.Join(", ", args) + ")");
	}

	// The game's start-up: the agent's settings, then a new native plugin handed to the gateway.
	static NativeGCMPlugin Start(string[] senderIds, bool autoRegisterDevice = false, string url = "")
	{
		agent.senderIds = senderIds;
		agent.autoRegisterDevice = autoRegisterDevice;
		agent.serverReceiveDeviceRegIdURL = url;
		NativeGCMPlugin plugin = new NativeGCMPlugin();
		// With autoRegisterDevice true this handover alone produces OnDeviceRegistered.
		NativeGCMAndroid.Instance().SetNativeHelper(plugin);
		return plugin;
	}

	[Fact]
	public void TheAgentIsKeptAloneAcrossScenesAndSendsItsSettings()
	{
		// Created as agent, the object is expected to carry the name NativeGCMAgent once the agent
		// is added.
		Assert.Equal("NativeGCMAgent", agentObject.name);
		new GameObject("second agent").AddComponent<NativeGCMAgent>();
		// A second agent's object is expected to be gone from the scene.
		Assert.Null(GameObject.Find("second agent"));

		new GameObject("ordinary");
		// The ordinary object is removed by the load while the agent, under its kept parent,
		// stays.
		SceneManager.LoadScene("Next");
		Assert.Same(agentObject, GameObject.Find("NativeGCMAgent"));
		Assert.Null(GameObject.Find("ordinary"));

		Start(new[]{ "s1" }, true);
		Assert.Equal(new[]{ "OnDeviceRegistered(" + registrationId + ")" }, events);
	}

	[Fact]
	public void RegisterDeviceAnswersWithAnIdOrAnError()
	{
		Start(new[]{ "s1" });
		NativeGCMAndroid.Instance().RegisterDevice();
		Assert.NotEmpty(registrationId);
		Assert.Equal(new[]{ "OnDeviceRegistered(" + registrationId + ")" }, events);

		events.Clear();
		// With null sender ids the plugin answers register with the failure, not an id.
		NativeGCMAndroid.Instance().Init(null, false, null);
		NativeGCMAndroid.Instance().RegisterDevice();
		Assert.Equal(new[]{ "OnFailedToRegisterDevice(no sender ids)" }, events);
	}

	[Fact]
	public void UnregisterDeviceWorksOnlyWhenRegistered()
	{
		Start(new[]{ "s1" }, true);
		events.Clear();
		NativeGCMAndroid.Instance().UnregisterDevice();
		// The first call cleared the id, so the second fails.
		NativeGCMAndroid.Instance().UnregisterDevice();
		Assert.Equal(new[]{ "OnDeviceUnregistered()", "OnFailedToUnregisterDevice(device is not registered)" }, events);
	}

	[Fact]
	public void SendMessageToCloudJoinsTheParameters()
	{
		Start(new[]{ "s1" }, true);
		events.Clear();
		NativeGCMAndroid.Instance().SendMessageToCloud("s1", "m1", 60, new Dictionary<string,string>{ { "a", "1" }, { "b", "x y" }, { "c&d", "e=f" } });
		// Expected escaping: space as %20, & as %26 and = as %3D, so keys and values cannot break
		// the joined a=1&b=...&c%26d=... string; the plugin logs it after ", ".
		Assert.Contains(", a=1&b=x%20y&c%26d=e%3Df" + Environment.NewLine, log.ToString());

		NativeGCMAndroid.Instance().UnregisterDevice();
		// Null parameters are accepted; the failure reported is the missing registration.
		NativeGCMAndroid.Instance().SendMessageToCloud("s1", "m2", 60, null);
		Assert.Equal(new[]{ "OnMessageSentToCloud(m1)", "OnDeviceUnregistered()", "OnFailedToSendMessageToCloud(m2, device is not registered)" }, events);
	}

	[Fact]
	public async Task PostDeviceRegistrationIdPostsTheIdToTheServer()
	{
		// Binding to port 0 picks a free port, which is released for HttpListener to take.
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
		probe.Stop();
		HttpListener server = new HttpListener();
		server.Prefixes.Add(url);
		server.Start();
		// Serves one request on a background thread and returns its body.
		Task<string> received = Task.Run(() => {
			HttpListenerContext context = server.GetContext();
			string body = new StreamReader(context.Request.InputStream).ReadToEnd();
			context.Response.KeepAlive = false;
			context.Response.Close(System.Text.Encoding.UTF8.GetBytes("stored"), false);
			return body;
		});

		Start(new[]{ "s1" }, true, url);
		events.Clear();
		NativeGCMAndroid.Instance().PostDeviceRegistrationId();
		Assert.Equal(new[]{ "OnDeviceRegistrationIdPosted(" + registrationId + ", stored)" }, events);
		// Form-encoded as regId=<id>; the plugin's ids are hex digits, so nothing is escaped.
		Assert.Equal("regId=" + registrationId, await received);

		server.Close();
		events.Clear();
		NativeGCMAndroid.Instance().PostDeviceRegistrationId();
		// Only the prefix is checked: the error text comes from the failed HTTP request.
		Assert.StartsWith("OnFailedToPostDeviceRegistrationId(" + registrationId + ", ", Assert.Single(events));
	}

	[Fact]
	public void NotificationsArriveDecoded()
	{
		// The plugin URL-encodes the pairs; the event shows them decoded again, space and '!'
		// included.
		Start(new string[]{}).Push(new Dictionary<string,string>{ { "title", "Boss fight!" }, { "n", "3" } });
		Assert.Equal(new[]{ "OnNotificationReceived(title=Boss fight!, n=3)" }, events);

		events.Clear();
		// Sent straight to the agent's i callback, without the plugin's encoding: a repeated key,
		// then a pair with two '='.
		agentObject.SendMessage("i", "a=1&a=2");
		agentObject.SendMessage("i", "a=1=2");
		Assert.Equal(new[]{ "OnNotificationReceived(a=1)" }, events);
	}

	[Fact]
	public void TheLifecycleReachesTheNativeSideOnAndroidOnly()
	{
		Start(new string[]{});
		void Frames()
		{
			agentObject.SendMessage("OnApplicationFocus", false);
			agentObject.SendMessage("OnApplicationFocus", true);
			Input.keyDown = KeyCode.Escape;
			agentObject.SendMessage("Update");
			Input.keyDown = KeyCode.None;
		}
		Frames();
		// The empty last item gives the trailing newline after the third line.
		string expected = string.Join(Environment.NewLine, "[NativeGCM] focus lost", "[NativeGCM] focus got", "[NativeGCM] back pressed", "");
		Assert.Equal(expected, log.ToString());

		Application.platform = RuntimePlatform.LinuxPlayer;
		Frames();
		// Neither the messages nor a direct onBackPressed add a line on LinuxPlayer.
		NativeGCMAndroid.Instance().onBackPressed();
		Assert.Equal(expected, log.ToString());
	}

	[Fact]
	public void AnswersWithoutTheDelimiterRaiseNoEvent()
	{
		Start(new string[]{});
		foreach (string callback in new[]{ "f", "g", "h" }) {
			// These callbacks carry an id and a text joined by the plugin's delimiter; a plain
			// text lacks it.
			agentObject.SendMessage(callback, "m1 failed");
		}
		Assert.Empty(events);
	}
}

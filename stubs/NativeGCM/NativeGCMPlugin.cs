// Stand-in for the native Android plugin behind INativeGCMNativeHelper (its Java class, reached
// through JNI) and for the cloud messaging service behind that plugin; neither can run here.
// It is the plugin's single instance: NativeGCMAndroid calls it by the plugin's one-letter method
// names, and it answers NativeGCMAgent by the agent's callback names through SendMessage, as
// UnitySendMessage does. Registration ids are its own; the post to the game's server is a real
// HTTP POST.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using UnityEngine;

public class NativeGCMPlugin : INativeGCMNativeHelper
{
	// A control character, which no id or response holds.
	private const string ItemDelimiter = "\u001f";
	static private readonly HttpClient http = new HttpClient();

	private string[] senderIds = new string[]{};
	private string url = "";
	private string registrationId = null;

	public void CreateInstance(string className, string instanceMethod)
	{
		// The plugin's class suffix and instance method, as NativeGCMAndroid names them.
		if (!className.EndsWith(".g") || instanceMethod != "i") {
			throw new ArgumentException("no native class or method " + className + "." + instanceMethod);
		}
	}

	public void Call(string methodName, params object[] args)
	{
		switch (methodName) {
		case "a":
			senderIds = (string[])args[0];
			url = (string)args[2];
			if ((bool)args[1]) {
				Register();
			}
			break;
		case "b":
			Register();
			break;
		case "c":
			if (registrationId == null) {
				Answer("d", "device is not registered");
			} else {
				registrationId = null;
				Answer("c", null);
			}
			break;
		case "d":
			SendToCloud((string)args[0], (string)args[1], (long)args[2], (string)args[3]);
			break;
		case "e":
			PostRegistrationId();
			break;
		case "f":
			Debug.Log("[NativeGCM] focus got");
			break;
		case "h":
			Debug.Log("[NativeGCM] focus lost");
			break;
		case "j":
			Debug.Log("[NativeGCM] back pressed");
			break;
		default:
			throw new MissingMethodException("no native method " + methodName);
		}
	}

	public void Call(string methodName, string signature, object arg)
	{
		Call(methodName, arg);
	}

	public ReturnType Call<ReturnType>(string methodName, params object[] args)
	{
		if (methodName != "z") {
			throw new MissingMethodException("no native method " + methodName);
		}
		return (ReturnType)(object)ItemDelimiter;
	}

	/// <summary>
	/// The cloud's part: a notification pushed to this device reaches the agent as k=v&amp;k=v, each
	/// URL-encoded.
	/// </summary>
	public void Push(Dictionary<string,string> notification)
	{
		Answer("i", string.Join("&", notification.Select(p => WebUtility.UrlEncode(p.Key) + "=" + WebUtility.UrlEncode(p.Value))));
	}

	private void Register()
	{
		if (senderIds.Length == 0) {
			Answer("b", "no sender ids");
		} else {
			registrationId = Guid.NewGuid().ToString("N");
			Answer("a", registrationId);
		}
	}

	private void SendToCloud(string senderId, string msgId, long timeToLive, string parameters)
	{
		if (registrationId == null) {
			Answer("f", msgId + ItemDelimiter + "device is not registered");
		} else if (!senderIds.Contains(senderId)) {
			Answer("f", msgId + ItemDelimiter + "unknown sender id " + senderId);
		} else {
			Debug.Log("[NativeGCM] to " + senderId + ": message " + msgId + ", time to live " + timeToLive + ", " + parameters);
			Answer("e", msgId);
		}
	}

	private void PostRegistrationId()
	{
		string id = registrationId ?? "";
		try {
			if (registrationId == null || url == "") {
				throw new InvalidOperationException(registrationId == null ? "device is not registered" : "no server URL");
			}
			HttpResponseMessage response = http.PostAsync(url, new FormUrlEncodedContent(new Dictionary<string,string>{ { "regId", id } })).GetAwaiter().GetResult();
			response.EnsureSuccessStatusCode();
			Answer("g", id + ItemDelimiter + response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
		} catch (Exception e) {
			Answer("h", id + ItemDelimiter + e.Message);
		}
	}

	// As UnitySendMessage: to the object named NativeGCMAgent, when there is one.
	static private void Answer(string callback, string result)
	{
		GameObject agent = GameObject.Find("NativeGCMAgent");
		if (agent == null) {
			return;
		}
		if (result == null) {
			agent.SendMessage(callback);
		} else {
			agent.SendMessage(callback, result);
		}
	}
}

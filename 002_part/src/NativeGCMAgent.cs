/*
 * Keeps one agent alive across scene loads, passes Android back-key and focus changes to the
 * NativeGCMAndroid singleton, and turns string callbacks from the native side into static C#
 * events. The event accessors store subscribers in static handler fields, so they do not depend on
 * any agent instance. Callbacks f, g and h split their text on NativeGCMAndroid.ItemDelimiter,
 * which is empty until NativeGCMAndroid.SetNativeHelper has run. Callback i decodes a URL-encoded
 * key=value list into a dictionary. The public fields are configuration that NativeGCMAndroid
 * reads after finding this object by the name RetainGameObject gives it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public class NativeGCMAgent : MonoBehaviour {
	public delegate void OnDeviceRegistered_Delegate(string registrationId);
	public delegate void OnFailedToRegisterDevice_Delegate(string err);
	public delegate void OnDeviceUnregistered_Delegate();
	public delegate void OnFailedToUnregisterDevice_Delegate(string err);
	public delegate void OnMessageSentToCloud_Delegate(string msgId);
	public delegate void OnFailedToSendMessageToCloud_Delegate(string msgId, string err);
	public delegate void OnDeviceRegistrationIdPosted_Delegate(string registrationId, string response);
	public delegate void OnFailedToPostDeviceRegistrationId_Delegate(string registrationId, string err);
	public delegate void OnNotificationReceived_Delegate(Dictionary<string,string> notification);
	
	/// <summary>
	/// These fields are static, so a subscription counts no matter which agent receives the
	/// callback. Each callback checks for null first, because the field stays null while nobody has
	/// subscribed.
	/// </summary>
	private static OnDeviceRegistered_Delegate OnDeviceRegistered_Handler = null;
	private static OnFailedToRegisterDevice_Delegate OnFailedToRegisterDevice_Handler = null;
	private static OnDeviceUnregistered_Delegate OnDeviceUnregistered_Handler = null;
	private static OnFailedToUnregisterDevice_Delegate OnFailedToUnregisterDevice_Handler = null;
	private static OnMessageSentToCloud_Delegate OnMessageSentToCloud_Handler = null;
	private static OnFailedToSendMessageToCloud_Delegate OnFailedToSendMessageToCloud_Handler = null;
	private static OnDeviceRegistrationIdPosted_Delegate OnDeviceRegistrationIdPosted_Handler = null;
	private static OnFailedToPostDeviceRegistrationId_Delegate OnFailedToPostDeviceRegistrationId_Handler = null;
	private static OnNotificationReceived_Delegate OnNotificationReceived_Handler = null;
	
	/// <summary>
	/// The custom add and remove accessors combine delegates into the static field, so code can
	/// subscribe before any agent exists.
	/// </summary>
	public static event OnDeviceRegistered_Delegate OnDeviceRegistered { // (string registrationId)
		add{ OnDeviceRegistered_Handler += value; }
		remove{ OnDeviceRegistered_Handler -= value; }
	}
	public static event OnFailedToRegisterDevice_Delegate OnFailedToRegisterDevice { // (string err)
		add{ OnFailedToRegisterDevice_Handler += value; }
		remove{ OnFailedToRegisterDevice_Handler -= value; }
	}
	public static event OnDeviceUnregistered_Delegate OnDeviceUnregistered { // ()
		add{ OnDeviceUnregistered_Handler += value; }
		remove{ OnDeviceUnregistered_Handler -= value; }
	}
	public static event OnFailedToUnregisterDevice_Delegate OnFailedToUnregisterDevice { // (string err)
		add{ OnFailedToUnregisterDevice_Handler += value; }
		remove{ OnFailedToUnregisterDevice_Handler -= value; }
	}
	public static event OnMessageSentToCloud_Delegate OnMessageSentToCloud { // (string msgId)
		add{ OnMessageSentToCloud_Handler += value; }
		remove{ OnMessageSentToCloud_Handler -= value; }
	}
	public static event OnFailedToSendMessageToCloud_Delegate OnFailedToSendMessageToCloud { // (string msgId, string err)
		add{ OnFailedToSendMessageToCloud_Handler += value; }
		remove{ OnFailedToSendMessageToCloud_Handler -= value; }
	}
	public static event OnDeviceRegistrationIdPosted_Delegate OnDeviceRegistrationIdPosted { // (string registrationId, string response)
		add{ OnDeviceRegistrationIdPosted_Handler += value; }
		remove{ OnDeviceRegistrationIdPosted_Handler -= value; }
	}
	public static event OnFailedToPostDeviceRegistrationId_Delegate OnFailedToPostDeviceRegistrationId { // (string registrationId, string err)
		add{ OnFailedToPostDeviceRegistrationId_Handler += value; }
		remove{ OnFailedToPostDeviceRegistrationId_Handler -= value; }
	}
	public static event OnNotificationReceived_Delegate OnNotificationReceived { // (Dictionary<string,string> notification)
		add{ OnNotificationReceived_Handler += value; }
		remove{ OnNotificationReceived_Handler -= value; }
	}
	
	
	/// <summary>
	/// GrabConfigFromAgent reads this and the two fields below and passes them to Init; the empty
	/// default is sent unchanged.
	/// </summary>
	public string[] senderIds = new string[]{};
	public bool autoRegisterDevice = true;
	public string serverReceiveDeviceRegIdURL = string.Empty;
	
	/// <summary>
	/// The first agent to run Awake sets this flag; any later agent sees it true and destroys its
	/// own GameObject.
	/// </summary>
	static private bool _instanceFound = false;
	
	void Awake()
	{
		NativeGCMAgent.RetainGameObject(ref _instanceFound, gameObject, GetType().ToString());
	}
	
	
	// Update is called once per frame
	void Update () {
		// Unity reports the Android back button as KeyCode.Escape, so this passes it to the native
		// side; on other platforms the key is ignored.
		if(Input.GetKeyDown(KeyCode.Escape)) {
			if(Application.platform == RuntimePlatform.Android)	{
				NativeGCMAndroid.Instance().onBackPressed();
			}
		}
	}
	

	void OnApplicationFocus(bool isFocused) {
		if(Application.platform == RuntimePlatform.Android)	{
			if(isFocused) {
				NativeGCMAndroid.Instance().onFocusGot();
			} else {
				NativeGCMAndroid.Instance().onFocusLost();
			}
		}
    }

//██ Callbacks ██████████████████████████████████████████	
	// These are invoked by name from the native side, so their names must stay as they are.
	private void a(string registrationId) {
		if(OnDeviceRegistered_Handler != null) {
			OnDeviceRegistered_Handler(registrationId);
		}
	}
	private void b(string err) {
		if(OnFailedToRegisterDevice_Handler != null) {
			OnFailedToRegisterDevice_Handler(err);
		}
	}
	private void c() {
		if(OnDeviceUnregistered_Handler != null) {
			OnDeviceUnregistered_Handler();
		}
	}
	private void d(string err) {
		if(OnFailedToUnregisterDevice_Handler != null) {
			OnFailedToUnregisterDevice_Handler(err);
		}
	}
	
	private void e(string msgId) {
		if(OnMessageSentToCloud_Handler != null) {
			OnMessageSentToCloud_Handler(msgId);
		}
	}
	// result format: {msgId}[{NativeGCMAndroid.ItemDelimiter}]{err}
	private void f(string result) {
		if(result != null) {
			// StringSplitOptions.None keeps empty parts. "m1<delim>timeout" gives msgId "m1" and
			// err "timeout". "m1<delim>" still fires, with an empty err. Text with no delimiter
			// gives one part and fires nothing. Parts after the second are ignored.
			string[] s = result.Split(new string[]{NativeGCMAndroid.ItemDelimiter}, StringSplitOptions.None);
			string msgId = null;
			string err = null;
			if(s.Length > 1) {
				msgId = s[0];
				err = s[1];
				if(OnFailedToSendMessageToCloud_Handler != null) {
					OnFailedToSendMessageToCloud_Handler(msgId, err);
				}
			}
		}
	}
	// result format: {registrationId}[{NativeGCMAndroid.ItemDelimiter}]{response}
	private void g(string result) {
		if(result != null) {
			// Split the same way as f: fewer than two parts means no event.
			string[] s = result.Split(new string[]{NativeGCMAndroid.ItemDelimiter}, StringSplitOptions.None);
			string registrationId = null;
			string response = null;
			if(s.Length > 1) {
				registrationId = s[0];
				response = s[1];
				if(OnDeviceRegistrationIdPosted_Handler != null) {
					OnDeviceRegistrationIdPosted_Handler(registrationId, response);
				}
			}
		}
	}
	// result format: {registrationId}[{NativeGCMAndroid.ItemDelimiter}]{err}
	private void h(string result) {
		if(result != null) {
			string[] s = result.Split(new string[]{NativeGCMAndroid.ItemDelimiter}, StringSplitOptions.None);
			string registrationId = null;
			string err = null;
			if(s.Length > 1) {
				registrationId = s[0];
				err = s[1];
				if(OnFailedToPostDeviceRegistrationId_Handler != null) {
					OnFailedToPostDeviceRegistrationId_Handler(registrationId, err);
				}
			}
		}
	}
	
	// result format: {notificationKey}={notificationValue}&{notificationKey2}={notificationValue2}&...
	//   note that both {notificationKey} and {notificationValue} are urlEncoded
	private void i(string result) {
		// The dictionary is created before the null check, so a null or empty result still reaches
		// subscribers as an empty dictionary.
		Dictionary<string,string> notification = new Dictionary<string,string>();
		if(result != null) {
			// RemoveEmptyEntries drops the empty pieces left by "&&" or by a trailing "&".
			string[] s = result.Split(new string[]{"&"}, StringSplitOptions.RemoveEmptyEntries);
			if(s.Length>0) {
				for(int i=0; i<s.Length; i++) {
					string[] item = s[i].Split(new string[]{"="}, StringSplitOptions.None);
					// A piece without "=" is skipped; for "a=b=c" the value kept is "b".
					if(item.Length > 1) {
						string key = item[0].Trim();
						string val = item[1].Trim();
						if(key.Length > 0) {
							// Uri.UnescapeDataString leaves "+" as it is, so "+" is first turned
							// into %20; "hello+world%21" then decodes to "hello world!".
							key = key.Replace("+", "%20");
							key = Uri.UnescapeDataString(key);
							val = val.Replace("+", "%20");
							val = Uri.UnescapeDataString(val);
							// Dictionary.Add throws on a repeated key, so input such as "a=1&a=2"
							// ends the method before any subscriber is called.
							notification.Add(key, val);
						}
					}
				}
			}
		}
		
		if(OnNotificationReceived_Handler != null) {
			OnNotificationReceived_Handler(notification);
		}
	}
	
	
	
	
//██ Utility functions ██████████████████████████████████████████	
	static public void RetainGameObject(ref bool instanceFound, GameObject go, string goName)
	{
		if(go == null) {
			return;
		}
			
		if(instanceFound) {
			Destroy(go);
			return;
		}
		
		instanceFound = true;
		
		// The name must match the type name, because NativeGCMAndroid.GrabConfigFromAgent finds
		// the agent by calling GameObject.Find with it.
		if(goName != null) {
			go.name = goName;
		}
		
		// find the top level parent
		for(Transform t=go.transform.parent; t!=null; t=t.parent) {
			GameObject tgo = t.gameObject;
			if(tgo != null) {
				DontDestroyOnLoad(tgo);
			}
		}
		
		DontDestroyOnLoad(go);
	}
}

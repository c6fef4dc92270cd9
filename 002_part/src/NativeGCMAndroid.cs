/*
 * Wraps a native object as a lazily created singleton whose methods forward to an
 * INativeGCMNativeHelper by short method names. After Instance, SetNativeHelper must be called. It
 * creates the native object, fetches the item delimiter that NativeGCMAgent's callbacks split on,
 * and pushes the agent's configuration through Init. Every other call does nothing unless the app
 * runs on Android and a helper has been set.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public class NativeGCMAndroid {
	/// <summary>
	/// SetNativeHelper appends RM_CLASS to the package prefix and passes RM_INSTANCE as the
	/// instance method name. The remaining constants name native methods called through the helper.
	/// </summary>
	private const string RM_CLASS = "g";
	private const string RM_INSTANCE = "i";
	
	// args: senderIds, autoRegisterDevice, serverReceiveDeviceRegIdURL
	private const string RM_INIT = "a";
	// no args
	private const string RM_REGISTER_DEVICE = "b";
	// no args
	private const string RM_UNREGISTER_DEVICE = "c";
	// args: senderId, msgId, timeToLive, parameters
	private const string RM_SEND_MESSAGE_TO_CLOUD = "d";
	// no args
	private const string RM_POST_DEVICE_REGISTRATION_ID = "e";
	// no args
	private const string RM_ON_FOCUS_GOT = "f";
	// no args
	private const string RM_ON_FOCUS_LOST = "h";
	// no args
	private const string RM_ON_BACK_PRESSED = "j";
	
	// 	no args
	private const string RM_GET_ITEM_DELIMITER = "z";

		
	static private NativeGCMAndroid _instance = null;
	static private INativeGCMNativeHelper _nativeHelper = null;
	
	
	/// <summary>
	/// Stays empty until SetNativeHelper fetches it from the native side.
	/// </summary>
	static private string _itemDelimiter = string.Empty;
	static public string ItemDelimiter {
		get{ return _itemDelimiter; }
	}
	
	
	private NativeGCMAndroid(){}
	
	private void GrabConfigFromAgent()
	{
		// try get configuration from agent
		if(_instance == null) { return; }

		// Finds the agent by the name RetainGameObject gives it. If that object or its component
		// is missing, Init is not called from here.
		GameObject go = GameObject.Find(typeof(NativeGCMAgent).ToString());
		if(go != null) {
			NativeGCMAgent agent = go.GetComponent<NativeGCMAgent>();
			if(agent != null) {
				// The URL is trimmed on the agent itself, so the agent's field keeps the trimmed
				// value.
				if(agent.serverReceiveDeviceRegIdURL != string.Empty) {
					agent.serverReceiveDeviceRegIdURL = agent.serverReceiveDeviceRegIdURL.Trim();
				}
				Init(agent.senderIds, agent.autoRegisterDevice, agent.serverReceiveDeviceRegIdURL);
			}
		}
	}
	
	static public NativeGCMAndroid Instance()
	{
		if(_instance == null) {
			_instance = new NativeGCMAndroid();
		}
		return _instance;
	}

	
	public void SetNativeHelper(INativeGCMNativeHelper helper)
	{
		_nativeHelper = helper;
		
		// Off Android the helper is stored, but no native object is created and no configuration
		// is sent.
		if(Application.platform == RuntimePlatform.Android && _nativeHelper != null) {
			_nativeHelper.CreateInstance("com.welsavo.u3d.plugins.nativetools.gcm." + RM_CLASS, RM_INSTANCE);
			// The delimiter is fetched before GrabConfigFromAgent runs Init.
			_itemDelimiter = _nativeHelper.Call<string>(RM_GET_ITEM_DELIMITER);
			
			// grab config from the agent
			GrabConfigFromAgent();
		}
	}
	
	public void Init(string[] senderIds, bool autoRegisterDevice, string serverReceiveDeviceRegIdURL)
	{
		if(Application.platform == RuntimePlatform.Android && _nativeHelper != null) {
			// Nulls become an empty string or an empty array, so the native call never receives
			// null arguments.
			if(serverReceiveDeviceRegIdURL == null) {
				serverReceiveDeviceRegIdURL = "";
			}
			if(senderIds == null) {
				senderIds = new string[]{};
			}
			
			_nativeHelper.Call(RM_INIT, new object[]{ senderIds, autoRegisterDevice, serverReceiveDeviceRegIdURL });
		}
	}
	
	public void RegisterDevice()
	{
		if(Application.platform == RuntimePlatform.Android && _nativeHelper != null) {
			_nativeHelper.Call(RM_REGISTER_DEVICE);
		}
	}
	
	public void UnregisterDevice()
	{
		if(Application.platform == RuntimePlatform.Android && _nativeHelper != null) {
			_nativeHelper.Call(RM_UNREGISTER_DEVICE);
		}
	}
	
	public void SendMessageToCloud(string senderId, string msgId, long timeToLive, Dictionary<string,string> parameters)
	{
		if(Application.platform == RuntimePlatform.Android && _nativeHelper != null) {
			string param = "";
			if(senderId == null) {
				senderId = "";
			}
			if(msgId == null) {
				msgId = "";
			}
			// Pairs are URL-escaped and joined with "&" in dictionary order, the format that
			// NativeGCMAgent.i decodes. For example, {"a b": "x&y"} becomes "a%20b=x%26y". Null
			// keys and null values are left out.
			if(parameters != null && parameters.Count>0) {
				List<string> parameterKeys = new List<string>(parameters.Keys);
				for(int i=0; i<parameterKeys.Count; i++) {
					string k = parameterKeys[i];
					if(k != null) {
						string v = parameters[k];
						if(v != null) {
							k = Uri.EscapeDataString(k);
							v = Uri.EscapeDataString(v);
							
							param += (k + "=" + v);
							if(i < parameterKeys.Count-1) {
								param += "&";
							}
						}
					}
				}
			}
			_nativeHelper.Call(RM_SEND_MESSAGE_TO_CLOUD, new object[]{ senderId, msgId, timeToLive, param });
		}
	}
	
	public void PostDeviceRegistrationId()
	{
		if(Application.platform == RuntimePlatform.Android && _nativeHelper != null) {
			_nativeHelper.Call(RM_POST_DEVICE_REGISTRATION_ID);
		}
	}
	
	/// <summary>
	/// Called from NativeGCMAgent.OnApplicationFocus; onFocusLost below handles the opposite case.
	/// </summary>
	public void onFocusGot()
	{
		if(Application.platform == RuntimePlatform.Android && _nativeHelper != null) {
			_nativeHelper.Call(RM_ON_FOCUS_GOT);
		}
	}
	
	public void onFocusLost()
	{
		if(Application.platform == RuntimePlatform.Android && _nativeHelper != null) {
			_nativeHelper.Call(RM_ON_FOCUS_LOST);
		}
	}
	
	/// <summary>
	/// Called from NativeGCMAgent.Update when Escape is pressed.
	/// </summary>
	public void onBackPressed()
	{
		if(Application.platform == RuntimePlatform.Android && _nativeHelper != null) {
			_nativeHelper.Call(RM_ON_BACK_PRESSED);
		}
	}
}

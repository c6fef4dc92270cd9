// The start: a console program that plays Unity's part, on an Android device, for the whole game.
// It builds the scene, prints the agent's events and runs one command a line from standard input.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

static class Program
{
	const string Usage = "usage: agent <senderIds|-> <true|false> [url] | register | unregister | post | send <senderId> <msgId> <ttl> [key=value ...]"
		+ " | push <key=value&...> | focus <true|false> | back | load | zone <name> [triggerName] | drive <on|off> | enter <zone> <hammer|vehicle|other>";

	/// <summary>
	/// One plugin for the whole run: every agent command hands this same instance over, so its
	/// registration id survives new agents, and push goes through it.
	/// </summary>
	static readonly NativeGCMPlugin plugin = new NativeGCMPlugin();
	/// <summary>
	/// Keyed by the names the enter command takes: hammer, vehicle and other.
	/// </summary>
	static readonly Dictionary<string, Collider> colliders = new Dictionary<string, Collider>();
	/// <summary>
	/// Zones by the name given to the zone command; a repeated name replaces the entry, and the old
	/// zone object stays in the scene.
	/// </summary>
	static readonly Dictionary<string, GameObject> zones = new Dictionary<string, GameObject>();
	/// <summary>
	/// The top-level vehicle object that drive stores in VehicleData; its collider is on the child
	/// Body, so entering with vehicle passes a collider whose own object is not this one.
	/// </summary>
	static GameObject vehicle;

	static void Main()
	{
		// Set before anything runs; the lifecycle test shows that focus and back reach the native
		// side only on Android.
		Application.platform = RuntimePlatform.Android;
		// The events are static, so these handlers are added once and keep printing for every
		// agent created later and across scene loads.
		NativeGCMAgent.OnDeviceRegistered += id => Console.WriteLine("OnDeviceRegistered(" + id + ")");
		NativeGCMAgent.OnFailedToRegisterDevice += err => Console.WriteLine("OnFailedToRegisterDevice(" + err + ")");
		NativeGCMAgent.OnDeviceUnregistered += () => Console.WriteLine("OnDeviceUnregistered()");
		NativeGCMAgent.OnFailedToUnregisterDevice += err => Console.WriteLine("OnFailedToUnregisterDevice(" + err + ")");
		NativeGCMAgent.OnMessageSentToCloud += msgId => Console.WriteLine("OnMessageSentToCloud(" + msgId + ")");
		NativeGCMAgent.OnFailedToSendMessageToCloud += (msgId, err) => Console.WriteLine("OnFailedToSendMessageToCloud(" + msgId + ", " + err + ")");
		NativeGCMAgent.OnDeviceRegistrationIdPosted += (id, response) => Console.WriteLine("OnDeviceRegistrationIdPosted(" + id + ", " + response + ")");
		NativeGCMAgent.OnFailedToPostDeviceRegistrationId += (id, err) => Console.WriteLine("OnFailedToPostDeviceRegistrationId(" + id + ", " + err + ")");
		NativeGCMAgent.OnNotificationReceived += n => Console.WriteLine("OnNotificationReceived(" + string.Join(", ", n.Select(p => p.Key + "=" + p.Value)) + ")");
		// Built before the first command because Hammer and InterfaceScript set Scripts in Awake,
		// and drive, zone and enter dereference those.
		BuildScene();

		string line;
		while ((line = Console.ReadLine()) != null)
		{
			// An argument that is missing, a bool or number that will not parse, an unknown zone
			// or collider name, or a key=value item without '=' all land here and print the usage;
			// any other exception ends the loop.
			try
			{
				// The raw line goes along for push, whose values may hold spaces that splitting on
				// words would break.
				Run(line.Split(' ', StringSplitOptions.RemoveEmptyEntries), line);
			}
			catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is KeyNotFoundException)
			{
				Console.WriteLine(Usage);
			}
		}
	}

	// The game's scene: the hammer, the interface, a vehicle whose collider sits on a child, and
	// one other object.
	static void BuildScene()
	{
		GameObject hammer = new GameObject("Hammer");
		hammer.AddComponent<Hammer>();
		colliders["hammer"] = hammer.AddComponent<Collider>();
		new GameObject("Interface").AddComponent<InterfaceScript>();
		vehicle = new GameObject("Vehicle");
		GameObject body = new GameObject("Body");
		body.transform.parent = vehicle.transform;
		// The collider sits on the child Body.
		colliders["vehicle"] = body.AddComponent<Collider>();
		colliders["other"] = new GameObject("Rock").AddComponent<Collider>();
		// A load removes the old zone objects, so their entries are dropped rather than left to be
		// entered.
		zones.Clear();
	}

	// key=value items; a value may hold spaces and '='.
	static Dictionary<string,string> Pairs(IEnumerable<string> items)
	{
		Dictionary<string,string> pairs = new Dictionary<string,string>();
		foreach (string item in items)
		{
			string[] pair = item.Split('=', 2);
			// Split at the first '=' only: b=x=y gives key b and value x=y; a repeated key keeps
			// the last value.
			pairs[pair[0]] = pair[1];
		}
		return pairs;
	}

	static void Run(string[] words, string line)
	{
		// Looked up before the switch; null until an agent exists, and focus and back then do
		// nothing.
		GameObject agent = GameObject.Find("NativeGCMAgent");
		// An empty line falls to default and prints the usage.
		switch (words.Length == 0 ? "" : words[0])
		{
		case "agent":
			GameObject go = new GameObject("agent");
			NativeGCMAgent settings = go.AddComponent<NativeGCMAgent>();
			// A dash means no sender ids, which makes registering fail with no sender ids;
			// otherwise a comma list such as s1,s2.
			settings.senderIds = words[1] == "-" ? new string[]{} : words[1].Split(',');
			settings.autoRegisterDevice = bool.Parse(words[2]);
			// Without a URL, posting the id fails with no server URL.
			settings.serverReceiveDeviceRegIdURL = words.Length > 3 ? words[3] : "";
			Console.WriteLine(GameObject.Find("NativeGCMAgent") == go ? "agent kept as NativeGCMAgent" : "a second agent: destroyed");
			// The settings above are filled in before this handover, as the tests' Start does;
			// with autoRegisterDevice true the handover itself produces OnDeviceRegistered.
			NativeGCMAndroid.Instance().SetNativeHelper(plugin);
			break;
		case "register":
			NativeGCMAndroid.Instance().RegisterDevice();
			break;
		case "unregister":
			NativeGCMAndroid.Instance().UnregisterDevice();
			break;
		case "post":
			NativeGCMAndroid.Instance().PostDeviceRegistrationId();
			break;
		case "send":
			// The words after the ttl become parameters, so here a value cannot hold a space: send
			// s1 m1 60 a=1 sends {a: 1} from s1 as message m1 with ttl 60.
			NativeGCMAndroid.Instance().SendMessageToCloud(words[1], words[2], long.Parse(words[3]), Pairs(words.Skip(4)));
			break;
		case "push":
			// push title=Boss fight!&n=3 keeps everything after the first space, splits on '&' and
			// gives {title: Boss fight!, n: 3}.
			plugin.Push(Pairs(line.Trim().Split(' ', 2)[1].Split('&')));
			break;
		case "focus":
			bool isFocused = bool.Parse(words[1]);
			agent?.SendMessage("OnApplicationFocus", isFocused);
			break;
		case "back":
			// Escape is held only for this one Update; GetKeyDown compares with keyDown, so
			// leaving it set would report Escape on later frames.
			Input.keyDown = KeyCode.Escape;
			agent?.SendMessage("Update");
			Input.keyDown = KeyCode.None;
			break;
		case "load":
			SceneManager.LoadScene("Game");
			// The load removed everything not kept, hammer, interface, vehicle and zones included,
			// so the scene is rebuilt and Scripts set again.
			BuildScene();
			Console.WriteLine("scene loaded; NativeGCMAgent " + (GameObject.Find("NativeGCMAgent") != null ? "kept" : "gone"));
			break;
		case "zone":
			GameObject zone = new GameObject(words[1]);
			zone.AddComponent<Collider>();
			TriggerInterface trigger = zone.AddComponent<TriggerInterface>();
			trigger.triggerName = words.Length > 2 ? words[2] : "";
			// AddComponent runs only Awake, so Start is sent by hand.
			zone.SendMessage("Start");
			// triggerName is read after Start; the TriggerInterface tests show an empty one firing
			// the shot named after the zone, so zone Bridge makes a hidden shot named Bridge.
			GameObject shot = new GameObject(trigger.triggerName);
			shot.transform.parent = Scripts.interfaceScript.gameObject.transform;
			shot.SetActive(false);
			zones[words[1]] = zone;
			break;
		case "drive":
			if (words[1] != "on" && words[1] != "off")
				throw new FormatException();
			Scripts.hammer.vehicleData.isInVehicle = words[1] == "on";
			Scripts.hammer.vehicleData.vehicle = vehicle;
			break;
		case "enter":
			GameObject entered = zones[words[1]];
			entered.SendMessage("OnTriggerEnter", colliders[words[2]]);
			string name = entered.GetComponent<TriggerInterface>().triggerName;
			Transform cinematic = Scripts.interfaceScript.gameObject.transform.Find(name);
			// A fired zone turns inactive, and an inactive object is sent nothing, so entering it
			// again changes neither state.
			Console.WriteLine("shot " + name + (cinematic.gameObject.activeSelf ? " shown" : " hidden") + "; zone " + words[1] + (entered.activeSelf ? " active" : " inactive"));
			break;
		default:
			Console.WriteLine(Usage);
			break;
		}
	}
}

/*
 * Calls named methods on a native object, which NativeGCMAndroid creates and drives through this
 * interface.
 */
using UnityEngine;


public interface INativeGCMNativeHelper {
	void CreateInstance(string className, string instanceMethod);
	void Call(string methodName, params object[] args);
	void Call(string methodName, string signature, object arg);
	ReturnType Call<ReturnType>(string methodName, params object[] args);
}

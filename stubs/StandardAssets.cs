// Stand-in for two of Unity's Standard Assets: the cross-platform input manager's axes, and the
// first-person controller, of which the player needs only its zoom flag and its mouse look about y.
using System.Collections.Generic;
using UnityEngine;

namespace UnityStandardAssets.CrossPlatformInput {

public static class CrossPlatformInputManager {
	static Dictionary<string, float> axes = new Dictionary<string, float>();
	public static float GetAxis (string name) => axes.GetValueOrDefault(name);
	public static void SetAxis (string name, float value){ axes[name] = value; }
}
}

namespace UnityStandardAssets.Characters.FirstPerson {

public class FirstPersonController : MonoBehaviour {
	public bool zoomMode;

	void Update (){
		transform.rotation *= Quaternion.Euler(0, CrossPlatformInput.CrossPlatformInputManager.GetAxis("Mouse X"), 0);
	}
}
}

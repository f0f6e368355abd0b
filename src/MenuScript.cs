/*
 * Shows the menu for time seconds, asks for a banner, then after another time seconds loads
 * nextScene (10 seconds in all by default).
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MenuScript : MonoBehaviour {

	public float time = 5f;
	public string nextScene = "GameScene";

	void Start () {
		Invoke("ShowAd", time);
	}
	
	void Update () {

	}

	void ShowAd (){

		SendMessage("ShowBanner", SendMessageOptions.DontRequireReceiver);
		Invoke("ChangeScene", time);
	}

	void ChangeScene (){
		SceneManager.LoadScene(nextScene);
	}
}

/*
 * Controls the player's rifle: Q or joystick button 1 swings the rifle into the scope and swaps
 * cameras, and the vertical axis zooms while scoped. A scoped shot alerts animals through the
 * spawner, raycasts, and then resolves the hit after the bullet's travel time. The head bob and
 * reload that follow keep shootProgress set, so one shot takes about 1.3 seconds plus the bob.
 * modeChange stops the scope-in and scope-out coroutines from overlapping.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;
using UnityStandardAssets.Characters.FirstPerson;

public class PlayerEngine : MonoBehaviour {

	public Transform head;
	public List<Camera> moveCameras;
	public Camera zoomCamera, blackCamera;
	public Transform rifle, zoomHolder, rifleHolder;

	bool zoomMode, modeChange, shootProgress;

	FirstPersonController fpsController;

	public Vector2 zoomScale;

	public GameObject woodBeffect, dirtBeffect, bloodBeffect;

	public AudioClip shootS, boltS;

	AudioSource audioSource;
	EnemySpawner enemySpawner;

	void Start () {	
		Application.targetFrameRate = 30;

		zoomMode = false;
		zoomCamera.enabled = false;
		blackCamera.enabled = false;

		audioSource = GetComponent<AudioSource>();
		fpsController = GetComponent<FirstPersonController>();
		enemySpawner = GameObject.Find("EnemySpawner").GetComponent<EnemySpawner>();
	}
	
	void Update () {

		if (Input.GetKeyDown(KeyCode.Escape)){
			Application.Quit();
		}

		Scope();
		Zoom();
		Shoot();
	}

	void Zoom (){

		if (!zoomMode){
			return;
		}

		float value = CrossPlatformInputManager.GetAxis("Vertical");

		// Subtracting the axis narrows the field of view, which zooms in; the result is clamped
		// between zoomScale.x and zoomScale.y.
		zoomCamera.fieldOfView -= value;

		if (zoomCamera.fieldOfView < zoomScale.x){
			zoomCamera.fieldOfView = zoomScale.x;
		}
		else if (zoomCamera.fieldOfView > zoomScale.y){
			zoomCamera.fieldOfView = zoomScale.y;
		}
	}

	void Scope (){
		
		if (Input.GetKeyDown(KeyCode.Q) || Input.GetKeyDown(KeyCode.Joystick1Button1)){
			if (zoomMode){
				StartCoroutine(EndScopeRoutine());
			}
			else {
				StartCoroutine(StartScopeRoutine());
			}
		}
	}

	IEnumerator StartScopeRoutine(){

		if (!modeChange){

			modeChange = true;

			audioSource.volume = 1;
			fpsController.zoomMode = true;

			// Scoping starts at zoomScale.y, the widest allowed view.
			zoomCamera.fieldOfView = zoomScale.y;

			float speed = 0.04f;
			float angle = 3f;
			rifle.parent = zoomHolder.parent;

			// Each fixed step moves the rifle at most 0.04 units and 3 degrees, and the loop stops
			// once both remaining gaps fall within those steps.
			while (Vector3.Distance(rifle.position, zoomHolder.position) > speed 
				|| Quaternion.Angle(rifle.rotation, zoomHolder.rotation) > angle
				){
				rifle.position = Vector3.MoveTowards(rifle.position, zoomHolder.position, speed);
				rifle.rotation = Quaternion.RotateTowards(rifle.rotation, zoomHolder.rotation, angle);

				yield return new WaitForFixedUpdate();
			}

			// The scope cameras turn on only after the rifle arrives; scoping out below swaps
			// cameras first and then moves the rifle back.
			ChangeMode();

			modeChange = false;
		}
	}

	IEnumerator EndScopeRoutine(){

		if (!modeChange){

			modeChange = true;

			audioSource.volume = 0.3f;
			fpsController.zoomMode = false;

			ChangeMode();

			float speed = 0.04f;
			float angle = 3f;
			rifle.parent = rifleHolder.parent;

			while (Vector3.Distance(rifle.position, rifleHolder.position) > speed 
				|| Quaternion.Angle(rifle.rotation, rifleHolder.rotation) > angle
				){
				rifle.position = Vector3.MoveTowards(rifle.position, rifleHolder.position, speed);
				rifle.rotation = Quaternion.RotateTowards(rifle.rotation, rifleHolder.rotation, angle);

				yield return new WaitForFixedUpdate();
			}

			modeChange = false;
		}
	}

	void ChangeMode (){

		if (zoomMode){
			zoomMode = false;
			zoomCamera.enabled = false;
			blackCamera.enabled = false;

			foreach(Camera c in moveCameras){
				c.enabled = true;
			}
		}
		else {
			zoomMode = true;
			zoomCamera.enabled = true;
			blackCamera.enabled = true;

			foreach(Camera c in moveCameras){
				c.enabled = false;
			}
		}
	}

	void Shoot (){

		if (!zoomMode || shootProgress){
			return;
		}

		if (Input.GetMouseButtonDown(0) || Input.GetKeyDown(KeyCode.Joystick1Button0)){

			Handheld.Vibrate();
			// Every shot reaches the spawner, and any animal within its hearDistance becomes
			// alarmed even on a miss.
			enemySpawner.Shoot();

			audioSource.PlayOneShot(shootS);
			StartCoroutine(HeadBob());

			// The ray starts at three quarters of the screen width and mid height, e.g. (1440,
			// 540) on a 1920x1080 screen.
			Ray ray = zoomCamera.ScreenPointToRay(new Vector3(Screen.width/4f*3, Screen.height/2f, 0));
			RaycastHit hit;

			// If nothing is hit within 50 units, the ray restarts at 50 units, turned 1 degree
			// down, for up to 800 more.
			if (Physics.Raycast(ray, out hit,50)){
				StartCoroutine(BulletSimulation(hit.point,ray));
			}
			else {
				Vector3 direction = Quaternion.LookRotation(ray.direction) * Quaternion.Euler(1f, 0, 0) * Vector3.forward;
				ray = new Ray(ray.GetPoint(50), direction);

				if (Physics.Raycast(ray, out hit,800)){
					StartCoroutine(BulletSimulation(hit.point,ray));
				}
			}

		}
	}

	IEnumerator BulletSimulation (Vector3 hitPoint, Ray ray){

		// The delay is distance over 250 units per second, so a target 100 units away resolves
		// after 0.4 seconds.
		float distance = Vector3.Distance(hitPoint, transform.position);
		float bulletSpeed = 250f;
		float time = distance/bulletSpeed;

		yield return new WaitForSeconds(time);

		RaycastHit hit;

		// The ray is cast again after the delay, so the result depends on what lies on it when the
		// bullet arrives.
		if (Physics.Raycast(ray, out hit, 50)){
			if (hit.transform.tag == "Tree"){
				GameObject b = Instantiate(woodBeffect, hitPoint, Quaternion.LookRotation(-ray.direction)) as GameObject;			
				Destroy(b, 3f);
			}
			else if (hit.transform.tag == "Enemy") {
				// Death is sent only when the hit object is one of the spawner's tracked animals.
				foreach(GameObject g in enemySpawner.enemies){
					if (g == hit.transform.gameObject){
						g.SendMessage("Death");
						break;
					}
				}
				GameObject b = Instantiate(bloodBeffect, hitPoint, Quaternion.LookRotation(-ray.direction)) as GameObject;			
				Destroy(b, 3f);
			}
			else {
				GameObject b = Instantiate(dirtBeffect, hitPoint, Quaternion.LookRotation(-ray.direction)) as GameObject;			
				Destroy(b, 3f);
			}
		}
		else {

			Vector3 direction = Quaternion.LookRotation(ray.direction) * Quaternion.Euler(1f, 0, 0) * Vector3.forward;
			ray = new Ray(ray.GetPoint(50), direction);

			if (Physics.Raycast(ray, out hit,800)){
				if (hit.transform.tag == "Tree"){
					GameObject b = Instantiate(woodBeffect, hitPoint, Quaternion.LookRotation(-ray.direction)) as GameObject;			
					Destroy(b, 3f);
				}
				else if (hit.transform.tag == "Enemy") {
					if (enemySpawner.enemies.Contains(hit.transform.gameObject)){
						hit.transform.SendMessage("Death");
					}
					GameObject b = Instantiate(bloodBeffect, hitPoint, Quaternion.LookRotation(-ray.direction)) as GameObject;			
					Destroy(b, 3f);
				}
				else {
					GameObject b = Instantiate(dirtBeffect, hitPoint, Quaternion.LookRotation(-ray.direction)) as GameObject;			
					Destroy(b, 3f);
				}
			}
		}
	}

	IEnumerator HeadBob (){
		
		shootProgress = true;

		Vector3 headPos = head.position;
		float distance = 0.2f, speed = 0.02f;

		// The head rises 0.2 units in ten 0.02 steps, then falls in 0.012 steps (about 17), and is
		// then restored to its saved position.
		for(float i = 0; i < distance; i += speed){
			head.Translate(Vector3.up * speed);
			yield return new WaitForFixedUpdate();
		}

		speed = 0.012f;

		for(float i = 0; i < distance; i += speed){
			head.Translate(Vector3.down * speed);
			yield return new WaitForFixedUpdate();
		}

		head.position = headPos;

		// Reload clears shootProgress 1.3 seconds after the bob ends, which reopens Shoot.
		StartCoroutine(Reload());
	}

	IEnumerator Reload (){
		audioSource.PlayOneShot(boltS);
		float fireRate = 1.3f;
		yield return new WaitForSeconds(fireRate);
		shootProgress = false;
	}
}

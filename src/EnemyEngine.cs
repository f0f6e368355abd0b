/*
 * Runs a per-animal state machine (idle, walk, run, death) that Update advances each frame by
 * playing the state's animation, switching states on timers, checking whether the player is in
 * view and steering the NavMeshAgent. Other objects reach it by SendMessage: the spawner forwards
 * "Shoot" and "DeathNearby", and the player's bullet sends "Death". On death it reports back to
 * the spawner with "DeerDeath", which then alerts the survivors.
 */
using UnityEngine;

public enum EnemyStates {idle, walk, run, death};

public class EnemyEngine : MonoBehaviour {

	public Animation anim;
	EnemyStates currentState;
	NavMeshAgent nma;

	[HideInInspector]
	public bool isDeath;
	Transform player;

	public float viewDistance, hearDistance, walkSpeed, runSpeed;
	/// <summary>
	/// Time.time deadline: while calm it marks the next idle/walk toggle, and while running it
	/// marks when the alarm ends.
	/// </summary>
	float timer;

	GameObject enemySpawner;
	AudioSource audioSource;

	void Start () {

		audioSource = GetComponent<AudioSource>();
		enemySpawner = GameObject.Find("EnemySpawner");
		player = GameObject.FindGameObjectWithTag("Player").transform;
		nma = GetComponent<NavMeshAgent>();
		currentState = EnemyStates.idle;
		isDeath = false;
	}
	
	void Update () {
		
		AnimHandler();
		StateHandler();
		// Runs after StateHandler, so a sighting can override that frame's timer-driven choice
		// with run.
		NoticePlayer();
		PathFinding();
	}

	void AnimHandler (){

		if (isDeath){
			return;
		}

		switch(currentState){
			case EnemyStates.idle: anim.Play("idle"); break;
			case EnemyStates.walk: anim.Play("walk"); break;
			case EnemyStates.run: anim.Play("run"); break;
		}
	}

	void Death (){

		if (isDeath){
			return;
		}

		audioSource.Play();

		// Pointing the agent at its own position halts it where it fell.
		nma.destination = transform.position;
		isDeath = true;
		currentState = EnemyStates.death;
		anim.Play("death");

		// Removing every collider keeps later raycasts from hitting the body during the 20 seconds
		// it stays in the scene.
		Collider[] col = GetComponents<Collider>();

		foreach(Collider c in col){
			Destroy(c);
		}

		enemySpawner.SendMessage("DeerDeath", gameObject);

		Destroy(gameObject, 20f);
	}

	void UnalarmedStateHandler (){

		if (timer < Time.time){
			// The int overload of Random.Range excludes its maximum, so each idle or walk phase
			// lasts 5 to 14 whole seconds.
			timer = Time.time + Random.Range(5, 15);
			if (currentState == EnemyStates.idle){
				currentState = EnemyStates.walk;
				nma.speed = walkSpeed;
			}
			else{
				currentState = EnemyStates.idle;
			}
		}
	}

	void AlarmedStateHandler (){

		if (timer < Time.time){
			// Returning to idle hands control back to UnalarmedStateHandler on the next frame.
			currentState = EnemyStates.idle;
		}
	}

	void StateHandler (){

		if (currentState == EnemyStates.run){
			AlarmedStateHandler ();
		}
		else{
			UnalarmedStateHandler();
		}
	}

	void Alarm (){

		// An animal that is already running is not re-alarmed, so repeated shots or sightings
		// never extend the 20-second flight.
		if (isDeath || currentState == EnemyStates.run){
			return;
		}

		timer = Time.time + 20;
		currentState = EnemyStates.run;
		nma.speed = runSpeed;
	}

	void Shoot (){

		if (isDeath){
			return;
		}

		// if distance < hearDistance alarm
		if (Vector3.Distance(transform.position, player.position) < hearDistance){
			Alarm();
		}
	}

	void DeathNearby (GameObject d){

		if (isDeath){
			return;
		}
		
		// if distance < viewDistance alarm
		if (Vector3.Distance(transform.position, d.transform.position) < viewDistance){
			Alarm();			
		}

	}
	
	void NoticePlayer (){

		if (isDeath){
			return;
		}

		// if distance < viewDistance alarm
		if (Vector3.Distance(transform.position, player.position) < viewDistance){
			Alarm();			
		}

	}

	void PathFinding (){

		if (isDeath){
			return;
		}
		
		// An idle animal keeps re-targeting its own position, which holds it in place.
		if (currentState == EnemyStates.idle){
			nma.destination = transform.position;
		}
		else if (nma.velocity == Vector3.zero) {
			nma.destination = new Vector3(transform.position.x + Random.Range(-15, 15), transform.position.y, transform.position.z + Random.Range(-15, 15)); 
		}
	}
}

/*
 * Keeps the herd topped up to enemyCount by spawning at most one animal per frame, 50 units
 * diagonally from the player on a random side. It also relays events: a death alerts the remaining
 * animals, and a shot is forwarded to each of them.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnemySpawner : MonoBehaviour {

	[HideInInspector]
	public List<GameObject> enemies;

	Transform player;

	public int enemyCount;
	public GameObject deer;

	void Start () {
		player = GameObject.FindGameObjectWithTag("Player").transform;
	}
	
	void Update () {
		SpawnDeer();
	}

	void DeerDeath (GameObject deer){

		// Removing the dead animal lowers the count so SpawnDeer replaces it, and it also keeps
		// that animal out of the alert loop.
		enemies.Remove(deer);

		foreach(GameObject g in enemies){
			g.SendMessage("DeathNearby", deer);
		}
	}

	void SpawnDeer (){

		if (enemies.Count < enemyCount){
			float distance = 50f;
			Vector3 spawnPos = new Vector3();

			spawnPos.x = player.position.x;
			spawnPos.z = player.position.z;

			if (Random.Range(0,2) == 1){
				spawnPos.x += distance;
			}
			else {
				spawnPos.x -= distance;
			}

			if (Random.Range(0,2) == 1){
				spawnPos.z += distance;
			}
			else {
				spawnPos.z -= distance;
			}

			// Casting down from height 100 for 120 units finds ground between y 100 and y -20, and
			// a spawn happens only when the first object hit is named "Terrain".
			Ray r = new Ray(new Vector3(spawnPos.x, 100, spawnPos.z), Vector3.down);
			RaycastHit hit;

			if (Physics.Raycast(r, out hit, 120) && hit.transform.name == "Terrain"){
				GameObject d = Instantiate(deer, hit.point, Quaternion.identity) as GameObject;
				enemies.Add(d);
			}
		}
	}

	public void Shoot (){
		foreach(GameObject d in enemies){
			d.SendMessage("Shoot");
		}
	}
}

// Does the engine's part: lays out the scenes, loads the menu and runs frames on typed steps.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityStandardAssets.CrossPlatformInput;
using UnityStandardAssets.Characters.FirstPerson;

public static class Program {

	/// <summary>
	/// Seeds Random from the first argument, or 1, so deer placements repeat between runs, then
	/// takes one step per input line until input ends or Application.isPlaying turns false,
	/// printing a report after each.
	/// </summary>
	static void Main (string[] args){
		Register();
		UnityEngine.Random.InitState(args.Length > 0 ? int.Parse(args[0]) : 1);
		SceneManager.LoadScene("MenuScene");
		string line;
		while (Application.isPlaying && (line = Console.ReadLine()) != null){
			Step(line);
			Report();
		}
	}

	/// <summary>
	/// SceneManager.LoadScene looks scene names up in this table, so this must run before any scene
	/// loads, as Main and the tests do.
	/// </summary>
	public static void Register (){
		SceneManager.layouts["MenuScene"] = Menu;
		SceneManager.layouts["GameScene"] = Game;
	}

	// A key name is pressed and NAME=value sets an axis on the step's first frame; a number runs
	// that many seconds, else the step is one frame.
	public static void Step (string line){
		var axes = new List<string>();
		float seconds = 0;
		foreach (var word in line.Split(' ', StringSplitOptions.RemoveEmptyEntries)){
			var pair = word.Split('=');
			// A number is tried first, so "5" sets the duration instead of failing as a key name;
			// "Mouse_X=45" does not parse as a float and falls to the pair case.
			if (float.TryParse(word, out var s)) seconds = s;
			else if (pair.Length == 2){
				// Axis names use _ for a space, since words are split on spaces: Mouse_X sets the
				// axis Mouse X.
				axes.Add(pair[0].Replace('_', ' '));
				CrossPlatformInputManager.SetAxis(axes.Last(), float.Parse(pair[1]));
			}
			else Input.Press(Enum.Parse<KeyCode>(word));
		}
		// Runs seconds / 0.02 frames, rounded and at least one: "1" runs 50 frames, "0.1" runs 5
		// and a bare key runs 1.
		for (int frame = 0; frame < Math.Max(1, MathF.Round(seconds / Time.deltaTime)); frame++){
			Engine.Frame();
			// Axes go back to 0 after each frame, so a value acts only on the step's first frame.
			axes.ForEach(a => CrossPlatformInputManager.SetAxis(a, 0));
		}
	}

	static void Report (){
		var zoom = GameObject.Find("ZoomCamera")?.GetComponent<Camera>();
		// Both lookups give null in the menu scene, where only the time is printed.
		var deer = GameObject.Find("EnemySpawner")?.GetComponent<EnemySpawner>().enemies.Select(d => d.transform.position);
		Console.WriteLine(zoom == null ? $"{Time.time:F2}s" : $"{Time.time:F2}s scope {(zoom.enabled ? "on" : "off")} fov {zoom.fieldOfView:F0} deer {string.Join(" ", deer)}");
	}

	static void Menu (){
		var menu = new GameObject("Menu");
		menu.AddComponent<MenuScript>();
		menu.AddComponent<AdBanner>();
	}

	static void Game (){
		Make("Terrain", new Vector3(0, -0.5f, 0)).AddComponent<BoxCollider>().size = new Vector3(400, 1, 400);
		var tree = Make("Tree", new Vector3(20, 5, 0));
		tree.tag = "Tree";
		tree.AddComponent<BoxCollider>().size = new Vector3(1, 10, 1);

		// Made with inScene false, the deer is kept out of Engine.scene, so Frame never updates
		// it; the spawner gets it to Instantiate copies.
		var deer = new GameObject("Deer", false) { tag = "Enemy" };
		deer.AddComponent<BoxCollider>().size = new Vector3(2, 6, 2);
		deer.AddComponent<AudioSource>().clip = new AudioClip { name = "deer death" };
		deer.AddComponent<NavMeshAgent>();
		var engine = deer.AddComponent<EnemyEngine>();
		engine.anim = deer.AddComponent<Animation>();
		(engine.viewDistance, engine.hearDistance, engine.walkSpeed, engine.runSpeed) = (25, 40, 1.5f, 6);

		var spawner = Make("EnemySpawner", Vector3.zero).AddComponent<EnemySpawner>();
		(spawner.enemyCount, spawner.deer, spawner.enemies) = (3, deer, new List<GameObject>());

		var player = Make("Player", Vector3.zero);
		player.tag = "Player";
		player.AddComponent<FirstPersonController>();
		player.AddComponent<AudioSource>();
		var p = player.AddComponent<PlayerEngine>();
		p.head = Make("Head", new Vector3(0, 1.6f, 0), player.transform).transform;
		p.rifleHolder = Make("RifleHolder", new Vector3(0.3f, 1.3f, 0.4f), p.head).transform;
		p.zoomHolder = Make("ZoomHolder", new Vector3(0, 1.5f, 0.3f), p.head).transform;
		p.rifle = Make("Rifle", p.rifleHolder.position, p.head).transform;
		p.moveCameras = new List<Camera> { Eye("LeftEye", 0, p.head), Eye("RightEye", 0.5f, p.head) };
		p.zoomCamera = Eye("ZoomCamera", 0.5f, p.head);
		p.blackCamera = Eye("BlackCamera", 0, p.head);
		p.zoomScale = new Vector2(5, 30);
		(p.shootS, p.boltS) = (new AudioClip { name = "shot" }, new AudioClip { name = "bolt" });
		(p.woodBeffect, p.dirtBeffect, p.bloodBeffect) = (new GameObject("Wood", false), new GameObject("Dirt", false), new GameObject("Blood", false));
	}

	static GameObject Make (string name, Vector3 position, Transform parent = null){
		var g = new GameObject(name);
		// The parent is set while the object still sits at the origin, so the next line sets a
		// world position, not one relative to the parent.
		g.transform.parent = parent;
		g.transform.position = position;
		return g;
	}

	// A camera on one half of the screen, at the head.
	static Camera Eye (string name, float left, Transform head){
		var camera = Make(name, head.position, head).AddComponent<Camera>();
		// y stays 0, so the camera covers the full height of the left or right half of the screen
		// as left is 0 or 0.5.
		camera.rect = new Rect { x = left, width = 0.5f, height = 1 };
		return camera;
	}
}

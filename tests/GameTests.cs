/*
 * Runs the example's game through its own step strings and checks both what it prints and the
 * state of the scene's objects. Load points Console at a fresh StringWriter, registers the
 * layouts, seeds Random with 1 and loads a scene, so each test starts from the same deer
 * placements. Play feeds steps to Program.Step and returns the text printed since the previous
 * Play or Load. Helpers find objects by name and read a deer's state from which of four animation
 * clips it last played.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityStandardAssets.Characters.FirstPerson;
using Xunit;

// The tests share the engine's static state: xunit runs the tests of one class one at a time.
public class GameTests {
	/// <summary>
	/// Replaced on every Load and Play, so each returned string holds only that call's output.
	/// </summary>
	static StringWriter output;

	static void Load (string scene){
		Console.SetOut(output = new StringWriter());
		Program.Register();
		UnityEngine.Random.InitState(1);
		SceneManager.LoadScene(scene);
	}

	// Runs the steps as typed in the example, and returns what was printed since the last call.
	static string Play (params string[] steps){
		foreach (var step in steps) Program.Step(step);
		var printed = output.ToString();
		Console.SetOut(output = new StringWriter());
		return printed;
	}

	static EnemySpawner Spawner => GameObject.Find("EnemySpawner").GetComponent<EnemySpawner>();
	static Camera Zoom => GameObject.Find("ZoomCamera").GetComponent<Camera>();
	static bool On (string camera) => GameObject.Find(camera).GetComponent<Camera>().enabled;
	/// <summary>
	/// First throws if the deer is playing none of the four clips, which fails the test.
	/// </summary>
	static string State (GameObject deer) => new[] { "idle", "walk", "run", "death" }.First(deer.GetComponent<Animation>().IsPlaying);
	/// <summary>
	/// Splitting on part gives one more piece than occurrences: "a x b x" split on "x" gives three.
	/// </summary>
	static int Count (string text, string part) => text.Split(part).Length - 1;

	[Fact]
	public void MenuShowsTheBannerThenLoadsTheGame (){
		Load("MenuScene");
		Assert.Contains("banner shows", Play("5.1"));
		Assert.Null(GameObject.Find("Player"));
		Play("5");
		Assert.NotNull(GameObject.Find("Player"));
	}

	[Fact]
	public void SpawnerPutsDeerAtTheCornersAndRefillsAKilledOnesPlace (){
		Load("GameScene");
		// Three lines must print a clone at (±50, 0, ±50), one for each deer spawned within the
		// first 0.1 seconds.
		Assert.Equal(3, Regex.Matches(Play("0.1"), @"Deer\(Clone\) at \(-?50\.0, 0\.0, -?50\.0\)").Count);
		var dead = Spawner.enemies[0];
		dead.SendMessage("Death");
		dead.SendMessage("Death");
		Assert.Equal(1, Count(Play("0.1"), "sound deer death"));
		Assert.DoesNotContain(dead, Spawner.enemies);
		Assert.Equal(3, Spawner.enemies.Count);
	}

	[Fact]
	public void NoDeerSpawnsWhereTheRayMissesTheTerrainOrMeetsATree (){
		Load("GameScene");
		// The terrain box is 400 wide around the origin, so x and z of 240 put the player past its
		// edge.
		GameObject.Find("Player").transform.position = new Vector3(240, 0, 240);
		GameObject.Find("Tree").transform.position = new Vector3(190, 5, 190);
		Play("1");
		Assert.Empty(Spawner.enemies);
	}

	[Fact]
	public void DeerIdleAndWalkByTurnsAndRunFromThePlayer (){
		Load("GameScene");
		Play("0.1");
		var deer = Spawner.enemies[0];
		// Distinct keeps the order of first appearance, so this also checks that the first state
		// seen is walk.
		var seen = Enumerable.Range(0, 40).Select(_ => { Play("1"); return State(deer); }).Distinct();
		Assert.Equal(new[] { "walk", "idle" }, seen.ToArray());
		deer.transform.position = new Vector3(10, 0, 10);
		Play("0.1");
		Assert.Equal("run", State(deer));
		Assert.Equal(6, deer.GetComponent<NavMeshAgent>().speed);
	}

	[Fact]
	public void ADeathAlarmsOnlyTheDeerThatSeeItAndTheirRunEndsInAWalk (){
		Load("GameScene");
		Play("0.1");
		var (dead, near, far) = (Spawner.enemies[0], Spawner.enemies[1], Spawner.enemies[2]);
		near.transform.position = dead.transform.position + new Vector3(10, 0, 0);
		dead.SendMessage("Death");
		Play("19.8");
		Assert.Equal(("run", "walk"), (State(near), State(far)));
		Play("0.4");
		Assert.Equal("walk", State(near));
		Assert.Equal(1.5f, near.GetComponent<NavMeshAgent>().speed);
	}

	[Fact]
	public void QRaisesTheScopeAndLowersIt (){
		Load("GameScene");
		var controller = GameObject.Find("Player").GetComponent<FirstPersonController>();
		Play("Q");
		Assert.False(On("ZoomCamera"));
		Play("1");
		Assert.True(On("ZoomCamera") && On("BlackCamera") && !On("LeftEye") && !On("RightEye") && controller.zoomMode);
		Play("Q", "1");
		Assert.True(!On("ZoomCamera") && !On("BlackCamera") && On("LeftEye") && On("RightEye") && !controller.zoomMode);
	}

	[Fact]
	public void APressDuringAScopeChangeIsIgnored (){
		Load("GameScene");
		Play("Q", "Q", "1");
		Assert.True(On("ZoomCamera"));
		Play("Q", "Q", "1");
		Assert.False(On("ZoomCamera"));
	}

	[Fact]
	public void VerticalZoomsWithinZoomScaleOnlyWhileScoped (){
		Load("GameScene");
		Play("Vertical=10");
		// Before the scope is raised, the axis leaves the field of view at its default of 60.
		Assert.Equal(60, Zoom.fieldOfView);
		Play("Q", "1", "Vertical=10");
		Assert.Equal(20, Zoom.fieldOfView);
		Play("Vertical=100");
		Assert.Equal(5, Zoom.fieldOfView);
		Play("Vertical=-100");
		Assert.Equal(30, Zoom.fieldOfView);
	}

	[Fact]
	public void AShotKillsTheDeerItHitsAndAlarmsThoseThatHearIt (){
		Load("GameScene");
		Play("0.1", "Q", "1");
		var (target, near) = (Spawner.enemies[0], Spawner.enemies[1]);
		var aim = target.transform.position;
		near.transform.position = aim * -0.5f;
		// Mouse_X is set to the target's bearing in degrees, atan2(x, z), the yaw that turns the
		// player to face it on the step's first frame.
		var printed = Play($"Mouse_X={MathF.Atan2(aim.x, aim.z) * 180 / MathF.PI}", "Mouse0", "0.1");
		Assert.True(GameObject.Find("Head").transform.position.y > 1.65f);
		printed += Play("1");
		foreach (var line in new[] { "Vibrate", "sound shot", "Instantiate Blood(Clone)", "sound bolt" }) Assert.Contains(line, printed);
		Assert.Equal(("death", "run"), (State(target), State(near)));
		Assert.DoesNotContain(target, Spawner.enemies);
		var far = Spawner.enemies[1];
		Play("1");
		far.transform.position = aim * 1.5f;
		Play("Mouse0", "1");
		Assert.Equal("death", State(far));
	}

	[Fact]
	public void ShotsGoOffOnlyScopedAndAfterTheBobAndReloadAndHitTheTree (){
		Load("GameScene");
		Assert.DoesNotContain("sound shot", Play("Mouse0"));
		Play("Mouse_X=90", "Q", "1");
		var printed = Play("Mouse0", "1", "Mouse0", "1", "Mouse0", "1");
		Assert.Equal(2, Count(printed, "sound shot"));
		// Mouse_X=90 faces +x, so shots from the head at y 1.6 meet the tree's box, 1 wide at x
		// 20, on its face at x 19.5.
		Assert.Equal(2, Count(printed, "Wood(Clone) at (19.5, 1.6, 0.0)"));
	}

	[Fact]
	public void EscapeQuits (){
		Load("GameScene");
		Play("Escape");
		Assert.False(Application.isPlaying);
	}
}

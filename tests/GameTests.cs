/*
 * Plays the shipped scenario through the real GameController and checks movement, weapons, launch
 * and landing, sensors and map drawing. Each test calls start, which edits a copy of
 * scenario.json, redirects the console into log and runs Start. It then drives the game with
 * frames, which calls Update at a fixed deltaTime of 0.1. Assertions fetch units by ID from
 * GameController, read private renderer and object fields by reflection through field, and search
 * log for the messages the game prints. A second start call in one test replaces controller and
 * the cached units and classes with a new game.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// GameController is static: one game at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the shipped scenario through GameController, as the game does, and plays frames.
/// </summary>
public class GameTests {
	
	/// <summary>
	/// Its Start and Update are called by hand, never by an engine loop.
	/// </summary>
	private GameController controller;
	/// <summary>
	/// The console writes into this once start redirects it, including Debug.Log output from the
	/// stub. It is never cleared, so it holds the messages of every start call in the test.
	/// </summary>
	private StringWriter log = new StringWriter();
	/// <summary>
	/// Looked up by ID after each start, so they belong to the newest game.
	/// </summary>
	private DeployedUnit frigate, destroyer, incoming;
	/// <summary>
	/// Fetched once per start. Tests compare unit classes to these by reference.
	/// </summary>
	private Class sam, fighter, aam, antiShip;
	
	// The shipped scenario, changed by edit when given. IDs: frigate 1, destroyer 2, the AShM in
	// flight 3, then the frigate's stored units: SAMs 4 to 11, fighters 12 and 13, AAMs 14 to 19.
	private void start(Action<JObject> edit = null){
		JObject scenario = JObject.Parse(File.ReadAllText("scenario.json"));
		edit?.Invoke(scenario);
		controller = new GameObject().AddComponent<GameController>();
		// Each game reads its scenario from a fresh temporary file, so edits never change
		// scenario.json itself.
		controller.scenarioFile = System.IO.Path.GetTempFileName();
		File.WriteAllText(controller.scenarioFile, scenario.ToString());
		// This is redirected before Start, so the messages printed while the scenario is placed
		// land in log too.
		Console.SetOut(log);
		controller.Start();
		// Each Update after this advances the game by 0.1, so frames(600) covers 60 time units.
		Time.deltaTime = 0.1f;
		frigate = GameController.fromID(1);
		destroyer = GameController.fromID(2);
		incoming = GameController.fromID(3);
		sam = GameController.getClass(2);
		fighter = GameController.getClass(3);
		aam = GameController.getClass(4);
		antiShip = GameController.getClass(6);
	}
	
	// Plays count frames, or fewer when until holds.
	private void frames(int count, Func<bool> until = null){
		// until is checked before each frame, so a condition that already holds plays no frame. A
		// null until gives false, and all count frames run.
		for(int i = 0 ; i < count && !(until?.Invoke() ?? false) ; i++){
			controller.Update();
		}
	}
	
	private static T field<T>(object owner, string name, Type type = null){
		// GetField with NonPublic finds no private field declared in a base class, so type must
		// name the declaring class when owner is a subclass.
		return (T) (type ?? owner.GetType()).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
	}
	
	private static Path path(float x, float y){
		// A single waypoint at altitude 0, so the path's destination is that point.
		return new Path(new List<Waypoint>{new Waypoint(new Vertex(x, y, 0))});
	}
	
	private Loadout loadout(int missiles){
		// A loadout of AAMs only, missiles per launched unit.
		return new Loadout(new Dictionary<Class, int>{{aam, missiles}});
	}
	
	private static List<DeployedUnit> deployed(Class unitClass){
		// Matches by Class reference against the current game's deployed list.
		return GameController.getDeployedUnits().FindAll(unit => unit.getClass() == unitClass);
	}
	
	private static GameObject shown(object owner){
		// RadarPolygon declares gameObject, so this lookup also works for a RangePolygon, which
		// covers accepts as a RadarPolygon.
		return field<GameObject>(owner, "gameObject", owner is RadarPolygon ? typeof(RadarPolygon) : null);
	}
	
	// Whether a quad of the polygon's mesh holds the point, in game units.
	private static bool covers(RadarPolygon polygon, float x, float y){
		Vector3[] v = shown(polygon).GetComponent<MeshFilter>().mesh.vertices;
		// Every four mesh vertices are read as an axis-aligned quad: vertex 0 is the lower-left
		// corner, vertex 1 sets the right edge and vertex 2 the top. A point counts when it lies
		// inside any quad, edges included.
		return Enumerable.Range(0, v.Length/4).Any(i => v[4*i].x <= x && x <= v[4*i + 1].x && v[4*i].y <= y && y <= v[4*i + 2].y);
	}
	
	private static List<string> infoTexts(DeployedUnit unit){
		// Walks the Info and then Canvas children of the unit's object and keeps the active text
		// objects in child order. With the stub's FindChild, a missing child gives null and the
		// next call throws.
		return shown(unit).transform.FindChild("Info").FindChild("Canvas").children.Where(text => text.gameObject.activeSelf).Select(text => text.gameObject.GetComponent<Text>().text).ToList();
	}
	
	// Build, start and movement
	
	[Fact]
	public void StartPlacesTheScenarioAndPlaysAFrame(){
		start();
		frames(1);
		Assert.Equal(2, frigate.getNumberIdleStored(fighter));
		Assert.Equal(4, destroyer.getNumberReadyToLaunch(antiShip));
		Assert.Equal(frigate, incoming.getTarget());
		Assert.True(incoming.getCurrentSpeed() > 0);
	}
	
	[Fact]
	public void ShipFollowsItsPathToTheEndAndStops(){
		start();
		frigate.addPath(path(0, 400));
		frigate.addPath(path(300, 400));
		Assert.Equal(2, frigate.getPath().size());
		// 3000 frames is only a ceiling. The loop stops on the frame after which the path has been
		// consumed.
		frames(3000, () => frigate.getPath() == null);
		// Exact equality: the ship is expected to end on the waypoint itself, not near it.
		Assert.Equal(300, frigate.getPosition().x());
		Assert.Equal(400, frigate.getPosition().y());
		// With no path left, thirty more time units are expected to bring the speed to zero.
		frames(300);
		Assert.Equal(0, frigate.getCurrentSpeed());
	}
	
	[Fact]
	public void ShipWithNoFuelLeftSlowsToAStop(){
		// With fuel cut to 1, the ship is expected to stop while its path is kept.
		start(scenario => scenario["classes"][0]["fuel"] = 1);
		frigate.addPath(path(2000, 0));
		frames(100);
		Assert.Equal(0, frigate.getFuelLeft(frigate.getMainFuelType()));
		Assert.Equal(0, frigate.getCurrentSpeed());
		Assert.NotNull(frigate.getPath());
	}
	
	[Fact]
	public void PathFollowingAUnitMovesWithIt(){
		start();
		frigate.setPosition(new Vertex(0, 1000, 0));
		frames(1);
		// One frame is enough for the AShM's path to follow its target's new position.
		Assert.Equal(1000, incoming.getPath().getDestination().y());
	}
	
	// Weapons
	
	[Fact]
	public void CanFireMessageAnswers(){
		start();
		DeployedUnit friend = new DeployedUnit(fighter, new Vertex(5000, 0, 1000));
		Assert.Equal("", frigate.canFireMessage(sam, 2, incoming));
		Assert.Equal("NO TARGET", frigate.canFireMessage(sam, 1, null));
		Assert.Equal("CANNOT HIT TARGET", frigate.canFireMessage(sam, 1, destroyer));
		Assert.Equal("NO FRIENDLY FIRE", frigate.canFireMessage(sam, 1, friend));
		Assert.Equal("NOT ENOUGH AMMO", frigate.canFireMessage(sam, 0, incoming));
		Assert.Equal("NOT ENOUGH AMMO", frigate.canFireMessage(sam, 9, incoming));
		// Two SAMs at incoming pass (see the first check), while three exceed the frigate's
		// control slots.
		Assert.Equal("NOT ENOUGH MISSILE CONTROL SLOTS", frigate.canFireMessage(sam, 3, incoming));
		incoming.setPosition(new Vertex(38000, 0, 10));
		Assert.Equal("NOT ENOUGH RANGE", frigate.canFireMessage(sam, 1, incoming));
		// No frame is played, so this damage is expected to remove command at once.
		frigate.addDamage(250);
		Assert.Equal("NO COMMAND", frigate.canFireMessage(sam, 1, incoming));
	}
	
	[Fact]
	public void SalvoIsLaunchedOrCancelled(){
		start();
		// With the salvo set to 0, the test expects only the missiles fired by hand to deploy.
		frigate.setAntimissileSalvo(sam, 0);
		frigate.fire(sam, 2, incoming);
		Assert.True(frigate.isFiring(sam));
		// The stored SAM with ID 5 is withdrawn before any frame, so only one of the two leaves.
		frigate.cancelFire(5);
		Assert.Equal(LoadingState.None, GameController.storedFromID(5).getLoadingState());
		frames(1);
		Assert.Equal(incoming, Assert.Single(deployed(sam)).getTarget());
		Assert.False(frigate.isFiring(sam));
		Assert.Equal(7, frigate.getNumberReadyToLaunch(sam));
		Assert.Equal(1, frigate.availableMissileControlSlots(incoming));
		
		start();
		frigate.fire(sam, 1, incoming);
		// With the target gone before the frame, the launch is expected to drop without deploying.
		Requests.destroyUnit(incoming);
		frames(1);
		Assert.Empty(deployed(sam));
		Assert.False(frigate.isFiring(sam));
	}
	
	[Fact]
	public void MissilesHitTheirTarget(){
		start();
		frigate.setAntimissileSalvo(sam, 0);
		frigate.fire(sam, 2, incoming);
		frames(1);
		Assert.Equal(2, deployed(sam).Count);
		// This stops once ID 3 is no longer among the deployed units.
		frames(600, () => GameController.fromID(3) == null);
		Assert.Contains("A SAM hit a AShM", log.ToString());
		Assert.Contains("A AShM has been destroyed", log.ToString());
		
		// Its path ends where the ship stood: it is still checked, and hits.
		start(scenario => scenario["units"][2]["position"] = new JArray(0.5, 0, 0));
		frames(2);
		Assert.Contains("A AShM hit a Frigate", log.ToString());
	}
	
	[Fact]
	public void GPSMissileLocksTheNearestEnemyNearItsPosition(){
		start();
		frigate.setAntimissileSalvo(sam, 0);
		destroyer.setPosition(new Vertex(15000, 0, 0));
		// The destroyer is moved 15000 along x first. The new missile is the AShM that is not
		// incoming.
		destroyer.fire(antiShip, 1, frigate);
		frames(2);
		DeployedUnit missile = deployed(antiShip).Find(unit => unit != incoming);
		Assert.Null(missile.getTarget());
		Assert.False(missile.isEMCON());
		// The test expects the lock on the frigate to come together with isEMCON turning true.
		frames(300, () => missile.getTarget() != null);
		Assert.Equal(frigate, missile.getTarget());
		Assert.True(missile.isEMCON());
	}
	
	[Fact]
	public void SARHMissileCrashesWithNoIlluminatorAndFreesItsSlot(){
		start();
		frigate.setAntimissileSalvo(sam, 0);
		frigate.fire(sam, 2, incoming);
		frames(1);
		Assert.False(frigate.canSafelyTurnOffMissileControl());
		Assert.Equal("NOT ENOUGH MISSILE CONTROL SLOTS", frigate.canFireMessage(sam, 1, incoming));
		// With the frigate switched this way, its SAMs are expected to crash. Their control slots
		// free up, so two may be fired again after switching back.
		frigate.setEMCON(false);
		frames(600, () => deployed(sam).Count == 0);
		Assert.Contains("A SAM had no illuminated target and crashed", log.ToString());
		frigate.setEMCON(true);
		Assert.True(frigate.canSafelyTurnOffMissileControl());
		Assert.Equal("", frigate.canFireMessage(sam, 2, incoming));
	}
	
	[Fact]
	public void FailingMissileCrashes(){
		// A fail probability of 1 makes the in-flight AShM fail on the first frame.
		start(scenario => scenario["classes"][5]["failProbability"] = 1);
		frames(1);
		Assert.Null(GameController.fromID(3));
		Assert.Contains("A AShM has failed and crashed", log.ToString());
	}
	
	[Fact]
	public void DamageTakesTheBridgeThenTheShip(){
		start();
		frigate.addPath(path(2000, 0));
		// 150 damage leaves the ship commandable at once. Its path is expected to be cleared after
		// the next frame.
		frigate.addDamage(150);
		Assert.True(frigate.canBeCommanded());
		frames(1);
		Assert.Null(frigate.getPath());
		// Together with the earlier 150, this destroys the frigate, and the AShM aimed at it loses
		// its target.
		frigate.addDamage(900);
		frames(1);
		Assert.Null(GameController.fromID(1));
		Assert.Contains("A Frigate has been destroyed", log.ToString());
		Assert.Contains("A AShM lost its target and crashed", log.ToString());
	}
	
	[Fact]
	public void ShipFiresOneSalvoAtEachVisibleMissileAimedAtIt(){
		start();
		// On its own, the ship is expected to fire exactly one SAM at the AShM aimed at it.
		frames(3);
		Assert.Equal(incoming, Assert.Single(deployed(sam)).getTarget());
		
		start();
		frigate.setEMCON(false);
		frames(3);
		Assert.Empty(deployed(sam));
	}
	
	// Launch and landing
	
	[Fact]
	public void CanLaunchMessageAnswers(){
		start();
		// The frigate stores 6 AAMs, so 2 fighters × 2 missiles = 4 fits, while 2 × 4 = 8 does
		// not.
		Assert.Equal("", frigate.canLaunchMessage(fighter, 2, loadout(2)));
		Assert.Equal("NOT ENOUGH VEHICLE", frigate.canLaunchMessage(fighter, 0, loadout(2)));
		Assert.Equal("NOT ENOUGH VEHICLE", frigate.canLaunchMessage(fighter, 3, loadout(2)));
		Assert.Equal("NOT ENOUGH AMMO", frigate.canLaunchMessage(fighter, 2, loadout(4)));
		frigate.setPosition(new Vertex(12000, 12000, 0));
		// Only the position changes here, and launching from it is refused.
		Assert.Equal("CANNOT BE DEPLOYED HERE", frigate.canLaunchMessage(fighter, 1, loadout(2)));
		frigate.addDamage(250);
		Assert.Equal("NO COMMAND", frigate.canLaunchMessage(fighter, 1, loadout(2)));
	}
	
	[Fact]
	public void FightersAreLoadedThenLaunched(){
		start();
		frigate.launch(fighter, 2, loadout(2));
		Assert.True(frigate.isPreparing(fighter));
		frames(1);
		Assert.True(frigate.isLaunching(fighter));
		frames(1);
		List<DeployedUnit> fighters = deployed(fighter);
		Assert.Equal(2, fighters.Count);
		// 6 stored AAMs − 2 fighters × 2 = 2 left idle.
		Assert.Equal(2, frigate.getNumberIdleStored(aam));
		float heading = fighters[0].getAngle();
		frames(10);
		Assert.NotEqual(heading, fighters[0].getAngle());
		Assert.Equal("", fighters[1].canFireMessage(aam, 2, incoming));
		
		start();
		// Launching from this spot is blocked: the fighter waits ReadyToLaunch and goes out once
		// the ship is back at the origin.
		frigate.setPosition(new Vertex(12000, 12000, 0));
		frigate.launch(fighter, 1, loadout(0));
		frames(2);
		Assert.Equal(LoadingState.ReadyToLaunch, GameController.storedFromID(12).getLoadingState());
		frigate.setPosition(new Vertex(0, 0, 0));
		frames(1);
		Assert.NotNull(GameController.fromID(12));
	}
	
	[Fact]
	public void CanLandMessageAnswers(){
		start();
		DeployedUnit plane = new DeployedUnit(fighter, new Vertex(5000, 0, 1000));
		Assert.Equal("NO TARGET", plane.canLandMessage());
		plane.setTarget(frigate);
		Assert.Equal("CANNOT LAND ON TARGET", plane.canLandMessage());
		plane.setTarget(destroyer);
		Assert.Equal("CAN ONLY LAND ON FRIENDLY UNIT", plane.canLandMessage());
		plane.setTarget(new DeployedUnit(frigate.getClass(), new Vertex(0, 5000, 0)));
		Assert.Equal("", plane.canLandMessage());
		plane.addDamage(60);
		Assert.Equal("NO COMMAND", plane.canLandMessage());
	}
	
	[Fact]
	public void FighterLandsOnItsMovingShipWithItsMissiles(){
		start();
		frigate.launch(fighter, 1, loadout(2));
		frames(2);
		DeployedUnit plane = GameController.fromID(12);
		frigate.addPath(path(0, 3000));
		plane.landOn(frigate);
		plane.setTarget(destroyer);
		// Retargeting the plane clears the landing path, so landOn is called again before the
		// plane flies home.
		Assert.Null(plane.getPath());
		plane.landOn(frigate);
		frames(3000, () => GameController.fromID(12) == null);
		Assert.Equal(LoadingState.None, GameController.storedFromID(12).getLoadingState());
		Assert.Equal(2, frigate.getNumberIdleStored(fighter));
		// One fighter left with 2 of the 6 AAMs, leaving 4, and landing brings the 2 back.
		Assert.Equal(6, frigate.getNumberIdleStored(aam));
		Assert.Contains("A Fighter has landed on a Frigate", log.ToString());
	}
	
	// Sensors and map display
	
	[Fact]
	public void RadarsMakeUnitsVisible(){
		start();
		Country blue = frigate.getOwner(), red = destroyer.getOwner();
		frames(1);
		// With radars as shipped, the destroyer stays hidden and its object is deactivated.
		Assert.Equal(Visibility.Invisible, destroyer.getVisibility(blue));
		Assert.False(shown(destroyer).activeSelf);
		destroyer.setEMCON(false);
		destroyer.setPosition(new Vertex(30000, -5000, 0));
		frames(1);
		Assert.Equal(Visibility.Visible, destroyer.getVisibility(blue));
		Assert.True(shown(destroyer).activeSelf);
		Assert.Equal(Visibility.Unknown, frigate.getVisibility(red));
		// After this switch, the test expects neither ship to see the other.
		frigate.setEMCON(false);
		frames(1);
		Assert.Equal(Visibility.Invisible, destroyer.getVisibility(blue));
		Assert.Equal(Visibility.Invisible, frigate.getVisibility(red));
	}
	
	[Fact]
	public void UnitDrawsItsSpriteAndLines(){
		start();
		frigate.setSelected(true);
		frigate.setTarget(destroyer);
		frigate.addPath(path(0, 2000));
		// The scale is set to 2 before the plane is built and to 0.5 after, so the plane keeps 2.
		DeployedUnit.staticScale(2);
		DeployedUnit plane = new DeployedUnit(fighter, new Vertex(0, 0, 0));
		DeployedUnit.staticScale(0.5f);
		frigate.scaleSprite(3);
		frames(1);
		Assert.Equal("Frigate Visible Ally", field<SpriteRenderer>(frigate, "unitSpriteRenderer").sprite.name);
		Assert.Equal(GameController.getRelationMaterial(Relation.Ally), field<LineRenderer>(frigate, "directionLineRenderer").material);
		Assert.Equal(GameController.getRelationMaterial(Relation.Unknown), field<LineRenderer>(destroyer, "directionLineRenderer").material);
		LineRenderer target = field<LineRenderer>(frigate, "targetLineRenderer");
		LineRenderer pathLine = field<LineRenderer>(frigate, "pathLineRenderer");
		// The target line's far end, in the scaled map units the renderer is given.
		Assert.Equal(50, target.GetPosition(1).x, 3);
		Assert.Equal(2, pathLine.GetPosition(1).y, 3);
		Assert.Equal(2, shown(plane).transform.localScale.x);
		Assert.Equal(3, shown(frigate).transform.localScale.x);
		// Deselecting is expected to disable the target and path lines on the next frame.
		frigate.setSelected(false);
		frames(1);
		Assert.False(target.enabled);
		Assert.False(pathLine.enabled);
	}
	
	[Fact]
	public void MapInfoShowsUnderTheMouse(){
		start();
		// Both units are hovered. The allied frigate shows only its name, while the AShM shows a
		// speed line second.
		shown(frigate).GetComponent<UnitBehavior>().OnMouseEnter();
		shown(incoming).GetComponent<UnitBehavior>().OnMouseEnter();
		frames(2);
		Assert.Equal(new[]{"Frigate"}, infoTexts(frigate));
		Assert.StartsWith("Speed : ", infoTexts(incoming)[1]);
		frigate.addDamage(150);
		frames(1);
		Assert.Equal(new[]{"Frigate", "NO BRIDGE"}, infoTexts(frigate));
		
		frigate.setEMCON(false);
		destroyer.setPosition(new Vertex(30000, -5000, 0));
		shown(destroyer).GetComponent<UnitBehavior>().OnMouseEnter();
		frames(1);
		// An enemy seen only by its radar emission is shown by this placeholder alone.
		Assert.Equal(new[]{"????"}, infoTexts(destroyer));
	}
	
	[Fact]
	public void RadarCoverageLeavesOutTheMinimumRangeAndTheBlindArc(){
		start();
		frigate.setSelected(true);
		frigate.setDisplayRadar(true);
		frames(1);
		RadarPolygon coverage = Assert.Single(field<List<RadarPolygon>>(frigate, "radarPolygons"));
		// The coverage quads take in (20, 0) but leave out (1, 0), inside the minimum range, and
		// (−20, 0), in the blind arc behind the ship.
		Assert.True(covers(coverage, 20, 0));
		Assert.False(covers(coverage, 1, 0));
		Assert.False(covers(coverage, -20, 0));
		frigate.setDisplayRadar(false);
		frames(1);
		Assert.Empty(field<List<RadarPolygon>>(frigate, "radarPolygons"));
		// Turning the display off empties the list and deactivates the old polygon's object.
		Assert.False(shown(coverage).activeSelf);
	}
	
	[Fact]
	public void MissileRangeIsShownThenRemoved(){
		start();
		frigate.showRange(10000);
		frames(1);
		RangePolygon range = field<RangePolygon>(frigate, "missileRange");
		// The range of 10000 takes in 9 and leaves out 11, so one map unit here is 1000 of the
		// range.
		Assert.True(covers(range, 9, 0));
		Assert.False(covers(range, 11, 0));
		frigate.unshowRange();
		frames(1);
		Assert.Null(field<RangePolygon>(frigate, "missileRange"));
		
		frigate.showRange(10000);
		frames(1);
		// After destroy, the range field still holds its polygon, but the polygon's object is
		// deactivated along with the ship's.
		frigate.destroy();
		Assert.False(shown(frigate).activeSelf);
		Assert.False(shown(field<RangePolygon>(frigate, "missileRange")).activeSelf);
	}
}

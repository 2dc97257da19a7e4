/*
 * Loads a scenario file into static state (countries, land rectangles, classes and units), then
 * advances the game by one frame on each Update. Units sit in one dictionary keyed by ID, where an
 * ID maps to the unit's current form; fromID and storedFromID filter by that form. Each frame runs
 * phases over the deployed units in a fixed order: visibility, detection, checks, movement and
 * firing, then display. Start must run before Update or any static lookup, because the collections
 * are only created there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Reads the scenario, holds the units by ID and runs the frames. Its state is static: one game at
/// a time.
/// </summary>
public class GameController : MonoBehaviour {
	
	/// <summary>
	/// Defaults to scenario.json beside the running program; Program replaces it with the first
	/// command-line argument.
	/// </summary>
	public string scenarioFile = System.IO.Path.Combine(AppContext.BaseDirectory, "scenario.json");
	
	private static Dictionary<int, Unit> units;
	private static int nextID;
	private static List<Country> countries;
	private static Country playerCountry;
	private static List<Class> classes;
	// Rectangles of land, in game units: x min, y min, x max, y max.
	private static List<float[]> lands;
	private static GameObject defaultUnit;
	private static Dictionary<Relation, Material> relationMaterials = new Dictionary<Relation, Material>{
		{Relation.Ally, new Material{color = new Color(0, 0, 1, 1)}},
		{Relation.Enemy, new Material{color = new Color(1, 0, 0, 1)}},
		{Relation.Unknown, new Material{color = new Color(1, 1, 0, 1)}}
	};
	
	public void Start(){
		JObject scenario = JObject.Parse(File.ReadAllText(scenarioFile));
		countries = scenario["countries"].ToObject<List<Country>>();
		// The player country is matched by name, so an unmatched name leaves it null.
		playerCountry = countries.Find(country => country.name == (string) scenario["player"]);
		lands = scenario["land"].ToObject<List<float[]>>();
		classes = scenario["classes"].ToObject<List<Class>>();
		units = new Dictionary<int, Unit>();
		// IDs for units created later start one past the largest scenario ID, so IDs 3 and 7 give
		// 8; Max throws on an empty units array.
		nextID = scenario["units"].Max(unit => (int) unit["id"]) + 1;
		foreach(JToken data in scenario["units"]){
			DeployedUnit unit = new DeployedUnit((int) data["id"], (int) data["class"]);
			float[] position = data["position"].ToObject<float[]>();
			unit.setPosition(new Vertex(position[0], position[1], position[2]));
			unit.setAngle((float) data["heading"]);
			// The map is class ID to count; each copy gets a new ID and goes into the first
			// container that accepts its class.
			foreach(KeyValuePair<int, int> stored in data["stored"].ToObject<Dictionary<int, int>>()){
				for(int i = 0 ; i < stored.Value ; i++){
					StoredUnit storedUnit = new StoredUnit(getClass(stored.Key));
					unit.getContainerModule(storedUnit.getClass()).tryToTransfert(storedUnit);
				}
			}
			// A unit already in flight at its target
			if(data["target"] != null){
				// The target must come earlier in the units array, because fromID only finds units
				// already registered.
				DeployedUnit target = fromID((int) data["target"]);
				Requests.changeTarget(unit, target);
				Requests.missileMovement(unit, target, target.getPosition(), LaunchingTechnique.None);
			}
		}
	}
	
	public void Update(){
		float delta = Time.deltaTime;
		// Each phase finishes on every unit before the next starts, so all detections are in
		// before any unit switches visibility, checks, moves or fires.
		forEachUnit(unit => unit.resetVisibility());
		forEachUnit(unit => unit.detectUnits());
		forEachUnit(unit => unit.switchVisibility(), unit => unit.updateVisibility());
		forEachUnit(unit => unit.checkPathOutdated(), unit => unit.checkMissile(delta), unit => unit.checkLanding(delta), unit => unit.checkAutoDef(delta), unit => unit.checkHull());
		forEachUnit(unit => unit.move(delta), unit => unit.updateFireMissiles(), unit => unit.updateTransferts());
		forEachUnit(unit => unit.updateSprite(), unit => unit.updateDirectionLine(), unit => unit.updateTargetLine(), unit => unit.updatePathLine(), unit => unit.updateMapInfos(), unit => unit.updateRadarDisplay(), unit => unit.updateShowMissileRange());
	}
	
	// Runs the steps on every deployed unit, skipping a unit once it has left the game.
	private static void forEachUnit(params Action<DeployedUnit>[] steps){
		// getDeployedUnits returns a copy, so removing or adding units during the steps leaves
		// this loop intact; units added now wait for the next phase.
		foreach(DeployedUnit unit in getDeployedUnits()){
			foreach(Action<DeployedUnit> step in steps){
				// This is checked before every step, because an earlier step may have stored or
				// destroyed the unit and replaced or removed its entry.
				if(fromID(unit.getID()) == unit){
					step(unit);
				}
			}
		}
	}
	
	/// <summary>
	/// The unit prefab: a sprite, the direction, target and path lines, and the map info canvas
	/// with its hidden text templates.
	/// </summary>
	public static GameObject getDefaultUnit(){
		// The prefab is built on the first call and reused afterwards.
		if(defaultUnit == null){
			defaultUnit = new GameObject("Unit");
			defaultUnit.AddComponent<UnitBehavior>();
			addChild(defaultUnit, "Sprite").AddComponent<SpriteRenderer>();
			foreach(string line in new string[]{"Direction", "Target", "Path"}){
				addChild(defaultUnit, line).AddComponent<LineRenderer>();
			}
			GameObject canvas = addChild(addChild(defaultUnit, "Info"), "Canvas");
			foreach(string text in new string[]{"Text", "RedText"}){
				GameObject template = addChild(canvas, text);
				template.AddComponent<UnityEngine.UI.Text>();
				// The templates stay inactive, so deleteAllChildren with onlyActive true passes
				// over them.
				template.SetActive(false);
			}
		}
		return defaultUnit;
	}
	
	private static GameObject addChild(GameObject parent, string name){
		GameObject child = new GameObject(name);
		child.transform.parent = parent.transform;
		return child;
	}
	
	public static Country getPlayerCountry(){
		return playerCountry;
	}
	
	public static List<Country> getCountries(){
		return countries;
	}
	
	public static Material getRelationMaterial(Relation relation){
		return relationMaterials[relation];
	}
	
	public static void deleteAllChildren(Transform parent, bool onlyActive){
		// Iterates over a copy of the children.
		foreach(Transform child in parent.children.ToList()){
			if(!onlyActive || child.gameObject.activeSelf){
				GameObject.Destroy(child.gameObject);
			}
		}
	}
	
	public static Terrain getTerrainAt(GameVertex point){
		// Bounds are inclusive, so (2, 3) lies in land [0, 0, 2, 5]; a point in no rectangle is
		// sea.
		if(lands.Exists(land => land[0] <= point.x && point.x <= land[2] && land[1] <= point.y && point.y <= land[3])){
			return Terrain.Land;
		}
		return Terrain.Sea;
	}
	
	// Units
	
	public static int getNewID(){
		// Post-increment returns the current value, then advances it.
		return nextID++;
	}
	
	// A unit is registered under its ID in the form it has now, stored or deployed.
	public static void addUnit(Unit unit){
		// Assignment overwrites, so a unit changing form replaces its earlier entry under the same
		// ID.
		units[unit.getID()] = unit;
	}
	
	public static void removeUnit(int id){
		units.Remove(id);
	}
	
	public static DeployedUnit fromID(int id){
		// Returns null when the ID is unknown or the unit is currently stored.
		return units.GetValueOrDefault(id) as DeployedUnit;
	}
	
	public static StoredUnit storedFromID(int id){
		return units.GetValueOrDefault(id) as StoredUnit;
	}
	
	public static List<DeployedUnit> getDeployedUnits(){
		// Builds a fresh list on each call.
		return units.Values.OfType<DeployedUnit>().ToList();
	}
	
	public static Class getClass(int id){
		// Returns null for an unknown class ID.
		return classes.Find(unitClass => unitClass.getID() == id);
	}
	
	// Illumination, by any unit of the country
	
	public static bool hasAvailableIlluminatingSlots(Country country, DeployedUnit target){
		return getIlluminator(country, target) != null;
	}
	
	public static void illuminateTarget(Country country, DeployedUnit target){
		// Needs an illuminator to exist, which hasAvailableIlluminatingSlots checks.
		getIlluminator(country, target).illuminateTarget(target);
	}
	
	private static DeployedUnit getIlluminator(Country country, DeployedUnit target){
		// Takes the first unit found of that country whose covering missile controls have a free
		// illumination slot.
		return getDeployedUnits().Find(unit => unit.getOwner() == country && unit.hasAvailableIlluminatingSlots(target));
	}
}

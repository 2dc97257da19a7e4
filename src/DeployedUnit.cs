/*
 * A unit placed on the map owns a spawned Unity object with a sprite, an info panel and three line
 * renderers, and its per-tick methods advance movement, speed, fuel, missile checks and queued
 * transfers. In move, the unit either drifts along its heading when it has no path or steers
 * toward the path's next waypoint, and updateSpeed eases currentSpeed toward targetSpeed. Most
 * actions that touch shared game state (firing, launching, landing, destruction, transfer
 * bookkeeping, EMCON changes) go through Requests, while the toBeFired and transferts queues are
 * polled by updateFireMissiles and updateTransferts. Visibility is double-buffered:
 * resetVisibility builds newVisibility, setNewVisibility edits it, switchVisibility makes it
 * current, and the display methods read the current map for the player's country. The can…Message
 * checks return an empty string when an action is allowed, otherwise the reason from the first
 * check that fails.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

public class DeployedUnit : Unit {
	
	/// <summary>
	/// Scale shared by all units, changed by staticScale; init multiplies each new unit's object
	/// and line widths by it so new units match the current zoom.
	/// </summary>
	private static float currentScale = 1;
	
	private bool selected;
	private bool visible;
	private bool isMouseOver;
	
	// GameObject
	private GameObject gameObject;
	private SpriteRenderer unitSpriteRenderer;
	private GameObject mapInfo;
	private LineRenderer pathLineRenderer;
	private LineRenderer directionLineRenderer;
	private LineRenderer targetLineRenderer;
	
	
	/// <summary>
	/// Set by setPath and cleared by stop; updatePathLine draws nothing while it is false.
	/// </summary>
	private bool isMoving = false;
	
	private Path path;
	private DeployedUnit target;
	
	/// <summary>
	/// currentSpeed is the actual speed, targetSpeed is what updateSpeed steers toward, and
	/// userTargetSpeed keeps the player's choice while there is no path so setPath can restore it;
	/// 0 in userTargetSpeed means no choice yet.
	/// </summary>
	private float currentSpeed = 0;
	private float userTargetSpeed = 0;
	private float targetSpeed = 0;
	private int speedButtonIndex = 3;
	
	private bool isGPSGuided;
	
	/// <summary>
	/// Kept in meters; every drawing call converts it with Converter.metersToGameCoo first.
	/// </summary>
	private Vertex position;
	/// <summary>
	/// Heading in radians in the x-y plane, used as (cos, sin) throughout.
	/// </summary>
	private float angle;
	private float verticalAngle;
	
	private float userCruiseAltitude = 0;
	private bool isUserCruiseAltitudeSet = false;
	
	/// <summary>
	/// Each entry is a missile waiting to fire: either a target unit with a null vertex, or a null
	/// unit with a fixed aim point for GPS-guided missiles.
	/// </summary>
	private List<Triple<StoredUnit, DeployedUnit, Vertex>> toBeFired;
	private List<Transfert> transferts;
	
	private Set<DeployedUnit> alreadyTargeted;
	private bool illuminated;
	
	
	private bool isLanding = false;
	
	
	/// <summary>
	/// Starts true; checkMissile asks Requests to flip it when the missile's distance to its
	/// destination crosses the class's radar-on distance.
	/// </summary>
	private bool EMCON = true;
	
	
	// VISIBILITY
	
	private Dictionary<Country, Visibility> visibility;
	/// <summary>
	/// Buffer filled during detection; switchVisibility makes it the current visibility.
	/// </summary>
	private Dictionary<Country, Visibility> newVisibility;
	
	

	
	// Antimissile
	
	private bool displayRadar = false;
	private List<RadarPolygon> radarPolygons = null;
	private float rangeShown = 0;
	private RangePolygon missileRange = null;
	
	
	/// <summary>
	/// Per-antimissile-class salvo sizes; classes with no entry read as 1 in getAntimissileSalvo.
	/// </summary>
	private Dictionary<Class,int> antimissileSalvo;

	
	public DeployedUnit(Class unitClass, Vertex position) : base(unitClass){
		this.position = position;
		init();
	}
	
	public DeployedUnit(StoredUnit stored, Vertex position) : base(stored){
		this.position = position;
		init();
	}
	
	/// <summary>
	/// Starts at a fixed far-off vertex, which setPosition can later replace.
	/// </summary>
	public DeployedUnit(int id, int classID) : base(id, classID){
		position = new Vertex(-100000000, -100000000, -100000000);
		init();
	}
	
	/// <summary>
	/// Child components are picked by index, so the prefab's LineRenderer order must be direction,
	/// target, path. resetVisibility must run before switchVisibility, because visibility is unset
	/// until then, and updateVisibility and updateSprite index it by the player's country.
	/// </summary>
	private void init(){
		GameObject instance = GameController.getDefaultUnit();
		
		// The same -10 value is used again when updateSprite moves the object.
		gameObject = GameObject.Instantiate(instance, Converter.metersToGameCoo(position).getVector(-10), Quaternion.identity);
		gameObject.GetComponent<UnitBehavior>().setUnit(this);
		unitSpriteRenderer = gameObject.GetComponentsInChildren<SpriteRenderer>()[0];
		mapInfo = gameObject.transform.FindChild("Info").gameObject;
		directionLineRenderer = gameObject.GetComponentsInChildren<LineRenderer>()[0];
		targetLineRenderer = gameObject.GetComponentsInChildren<LineRenderer>()[1];
		pathLineRenderer = gameObject.GetComponentsInChildren<LineRenderer>()[2];
		
		setSelected(false);
		
		toBeFired = new List<Triple<StoredUnit, DeployedUnit, Vertex>>();
		transferts = new List<Transfert>();
		alreadyTargeted = new Set<DeployedUnit>();
		
		// Line widths are scaled along with the object so lines thicken and thin with the sprite.
		gameObject.transform.localScale *= currentScale;
		pathLineRenderer.widthMultiplier *= currentScale;
		directionLineRenderer.widthMultiplier *= currentScale;
		targetLineRenderer.widthMultiplier *= currentScale;
		
		antimissileSalvo = new Dictionary<Class,int>();
		radarPolygons = new List<RadarPolygon>();
		
		resetVisibility();
		switchVisibility();
		updateVisibility();
		updateSprite();
	}
	
	public Vertex getPosition(){
		return position;
	}
	
	/// <summary>
	/// With no path the current position is returned, so the distance to the destination is then 0.
	/// </summary>
	public Vertex getDestination(){
		if(path == null){
			return position;
		}
		return path.getDestination();
	}
	
	public float getAngle(){
		return angle;
	}
	
	public float getVerticalAngle(){
		return verticalAngle;
	}
	
	public DeployedUnit getTarget(){
		return target;
	}
	
	public Path getPath(){
		return path;
	}
	
	public float getCurrentSpeed() {
		return currentSpeed;
	}
	
	/// <summary>
	/// A value from setCruiseAltitude overrides the modules' cruise altitude once it has been set.
	/// </summary>
	public float getCruiseAltitude(){
		if(!isUserCruiseAltitudeSet){
			return modules.getCruiseAltitude();
		}
		return userCruiseAltitude;
	}
	
	public MissileTechnique getMissileTechnique(){
		return modules.getMissileTechnique();
	}
	
	public List<Tuple<float, float>> getLandingPattern(){
		return modules.getLandingPattern();
	}
	
	public int getSpeedButtonIndex() {
		return speedButtonIndex;
	}
	
	
	public FuelType getMainFuelType(){
		return modules.getMainFuelType();
	}
	
	public float getFuelLeft(FuelType type){
		return modules.getFuelLeft(type);
	}
	
	
	public float getConsumption(FuelType type){
		return modules.getConsumption(type, currentSpeed);
	}
	
	public void setSelected(bool selected){
		this.selected = selected;
	}
	
	public static void staticScale(float amount){
		currentScale *= amount;
	}
	
	public void scaleSprite(float amount){
		gameObject.transform.localScale *= amount;
		pathLineRenderer.widthMultiplier *= amount;
		directionLineRenderer.widthMultiplier *= amount;
		targetLineRenderer.widthMultiplier *= amount;
	}
	
	/// <summary>
	/// targetSpeed drops to the minimum speed, not to 0, so a unit whose modules have a positive
	/// minimum speed keeps moving, and in move it circles.
	/// </summary>
	private void stop(){
		path = null;
		isMoving = false;
		targetSpeed = modules.getMinSpeed();
		isLanding = false;
	}
	
	public void setPosition(Vertex newPosition){
		position = newPosition;
	}
	
	public void setAngle(float angle) {
		this.angle = angle;
	}
	
	public void setVerticalAngle(float angle) {
		this.verticalAngle = angle;
	}
	
	/// <summary>
	/// A userTargetSpeed of 0 counts as unset and becomes the maximum speed; for example, a first
	/// path with no speed chosen runs at max speed, while after setTargetSpeed(20) it runs at 20.
	/// </summary>
	public void setPath(Path newPath, bool keepIsLanding){
		path = newPath;
		isMoving = true;
		if(!keepIsLanding){
			isLanding = false;
		}
		if(userTargetSpeed == 0){
			userTargetSpeed = modules.getMaxSpeed();
		}
		targetSpeed = userTargetSpeed;
	}
	
	/// <summary>
	/// A path carrying end waypoints replaces the current path; any other path is appended to the
	/// current one, or becomes the path if there is none. Either way landing is cancelled.
	/// </summary>
	public void addPath(Path newPath){
		if(newPath.getEndWaypoints() != null && newPath.getEndWaypoints().Count > 0){
			setPath(newPath, false);
			return;
		}
		if(path == null){
			setPath(newPath, false);
		}else{
			setPath(path.addPath(newPath), false);
		}
	}
	
	public void removePath(){
		stop();
	}
	
	/// <summary>
	/// Landing follows the target, so picking a target while landing stops the unit and drops its
	/// path.
	/// </summary>
	public void setTarget(DeployedUnit target){
		this.target = target;
		if(isLanding){
			stop();
		}
	}
	
	/// <summary>
	/// Applied at once only while a path exists; otherwise it is kept for the next setPath, and the
	/// idle unit stays at its minimum speed.
	/// </summary>
	public void setTargetSpeed(float newSpeed){
		userTargetSpeed = newSpeed;
		if(path != null){
			targetSpeed = newSpeed;
		}
	}
	
	public void setSpeedButton(int buttonIndex) {
		this.speedButtonIndex = buttonIndex;
	}
	
	public void setCruiseAltitude(float newCruiseAltitude){
		userCruiseAltitude = newCruiseAltitude;
		isUserCruiseAltitudeSet = true;
	}
	
	
	
	
	
	
	
	
	
	
	/// <summary>
	/// Only Invisible hides the whole object; Unknown units stay active.
	/// </summary>
	public void updateVisibility(){
		visible = (visibility[GameController.getPlayerCountry()] != Visibility.Invisible);
		gameObject.SetActive(visible);
	}
	
	public void updateDirectionLine(){
		directionLineRenderer.enabled = true;
		// The owner's relation colour is shown only when the unit is fully Visible; otherwise the
		// Unknown material is used.
		if(getVisibility(GameController.getPlayerCountry()) == Visibility.Visible){
			directionLineRenderer.material = GameController.getRelationMaterial(getOwner().getRelation(GameController.getPlayerCountry()));
		}else{
			directionLineRenderer.material = GameController.getRelationMaterial(Relation.Unknown);
		}
		directionLineRenderer.numPositions = 2;
		directionLineRenderer.SetPosition(0, Converter.metersToGameCoo(position).getVector(-11));
		// The end point is DIRECTION_LENGTH times currentScale away along the heading, so the line
		// keeps its on-screen length as the zoom changes.
		directionLineRenderer.SetPosition(1, (Converter.metersToGameCoo(position)+new Vector(Mathf.Cos(angle), Mathf.Sin(angle), -2)*Constants.DIRECTION_LENGTH*currentScale).getVector(-11));
	}
	
	public void updateTargetLine(){
		// Drawn only for a selected unit that has a target; the early return keeps target from
		// being dereferenced when it is null.
		targetLineRenderer.enabled = selected && target != null;
		
		if(!targetLineRenderer.enabled) return;
		
		targetLineRenderer.material = GameController.getRelationMaterial(getOwner().getRelation(target.getOwner()));
		targetLineRenderer.numPositions = 2;
		targetLineRenderer.SetPosition(0, Converter.metersToGameCoo(position).getVector(-11));
		targetLineRenderer.SetPosition(1, Converter.metersToGameCoo(target.position).getVector(-11));
	}
	
	public void updatePathLine(){
		if(!selected || !isMoving){
			pathLineRenderer.enabled = false;
			return;
		}
		pathLineRenderer.enabled = true;
		
		// The polyline starts at the unit's current position and then passes through each
		// remaining waypoint.
		List<Vertex> vertices = new List<Vertex>();
		vertices.Add(position);
		foreach(Waypoint waypoint in path.toList()){
			vertices.Add(waypoint.getVertex());
		}
		
		Vector3[] positions = new Vector3[vertices.Count];
		for (int j = 0; j < vertices.Count; j++){
			positions[j] = Converter.metersToGameCoo(vertices[j]).getVector(-5);
		}
		
		pathLineRenderer.numPositions = vertices.Count;
		pathLineRenderer.SetPositions(positions);
	}
	
	public void updateSprite(){
		unitSpriteRenderer.enabled = (visibility[GameController.getPlayerCountry()] != Visibility.Invisible);
		// The info panel shows only when the sprite is visible and the unit is selected or under
		// the mouse.
		mapInfo.SetActive(unitSpriteRenderer.enabled && (selected || isMouseOver));
		
		Relation relation = getOwner().getRelation(GameController.getPlayerCountry());
		bool isTransferose = false;
		gameObject.transform.position = Converter.metersToGameCoo(position).getVector(-10);
		unitSpriteRenderer.transform.position = Converter.metersToGameCoo(position).getVector(-10);
		// The sprite depends on the player's visibility level and on the relation; the last flag
		// is always false here.
		unitSpriteRenderer.sprite = unitClass.getSprite(visibility[GameController.getPlayerCountry()], relation, false, isTransferose);
	}
	
	/// <summary>
	/// Rebuilds every text row from scratch on each call, and does nothing while the panel is
	/// inactive.
	/// </summary>
	public void updateMapInfos(){
		if(!mapInfo.activeSelf){
			return;
		}
		GameController.deleteAllChildren(mapInfo.transform.FindChild("Canvas"), true);
		
		// Name
		if(visibility[GameController.getPlayerCountry()] == Visibility.Unknown){
			addInfoText("????");
		}else{
			addInfoText(getClass().getName());
		}
		
		// Command
		if(!canBeCommanded()){
			addInfoText("NO COMMAND", true);
		}
		if(!canBeSteered()){
			addInfoText("NO BRIDGE", true);
		}
		
		// Current speed
		if(currentSpeed != 0){
			addInfoText("Speed : " + (int)currentSpeed + " m/s");
		}
		if(position.z() != 0){
			addInfoText("Alt. : " + (int)position.z() + " m");
		}
		
	}
	
	/// <summary>
	/// Clones the inactive template child named Text or RedText under Canvas, activates the clone
	/// and sets its text.
	/// </summary>
	private void addInfoText(string text, bool red = false){
		string textType = red ? "RedText" : "Text";
		GameObject prefab = mapInfo.transform.FindChild("Canvas").FindChild(textType).gameObject;
		GameObject newInfo = GameObject.Instantiate(prefab, mapInfo.transform.FindChild("Canvas"));
		newInfo.SetActive(true);
		newInfo.GetComponent<Text>().text = text;
	}
	
	
	public void updateRadarDisplay(){
		// When the unit is not selected or the radar display is off, existing polygons are only
		// removed. Otherwise all of them are rebuilt on each call.
		if(!selected || !isDisplayingRadar()){
			if(radarPolygons.Count > 0){
				foreach(RadarPolygon polygon in radarPolygons){
					polygon.removeFromGame();
				}
				radarPolygons.Clear();
			}
			return;
		}
		
		foreach(RadarPolygon polygon in radarPolygons){
			polygon.removeFromGame();
		}
		radarPolygons.Clear();
		
		
		foreach(Tuple<Module, ModuleData> pair in getModules()){
			// Only operational missile-control modules produce a polygon, and they are cast to the
			// angular module types.
			if(pair._2 is MissileControlModuleData && pair._2.isOperationnal()){
				radarPolygons.Add(getRadarPolygon((AngularModule) pair._1, (AngularModuleData) pair._2));
			}
		}
	}
	
	/// <summary>
	/// Samples SAMPLE_RADAR_DISPLAY directions around the unit, and for each one adds the unit's
	/// centre when the direction is outside the module's arc, a raycast hit point, or the point at
	/// max range. A positive min range builds an inner ring that is subtracted at the end.
	/// </summary>
	private RadarPolygon getRadarPolygon(AngularModule template, AngularModuleData data){
		ContourBuilder contourBuilder = new ContourBuilder();
		ContourBuilder hole = null;
		if(template.getMinRange() > 0) hole = new ContourBuilder();
		bool holePreviouslyAdded = false;
		
		Vector3 pos = new Vector3(Converter.metersToGameCoo(position.x()), Converter.metersToGameCoo(position.y()), position.z());
		float minRange = Converter.metersToGameCoo(template.getMinRange());
		// The range is capped at the horizon distance sqrt(2·R·h), where h is the unit's altitude
		// plus the module's height plus 10000. For example, R = 1000 and h = 50 give sqrt(100000),
		// about 316.
		float maxRange = Converter.metersToGameCoo(Mathf.Min(template.getMaxRange(), Mathf.Sqrt(2*Constants.EARTH_RADIUS*(position.z() + data.getPosition().z() + 10000f))));
		
		// 2 to the power 2 is 4, a mask that selects only physics layer 2.
		int mask = (int)Mathf.Pow(2, 2);
		
		for(int i = 0 ; i < Constants.SAMPLE_RADAR_DISPLAY ; i++){
			// Evenly spaced angles: sample i of N lies at i·2π/N, so with N = 4 the angles are 0,
			// π/2, π and 3π/2.
			float angle = i*Mathf.PI*2/Constants.SAMPLE_RADAR_DISPLAY;
			Vector3 direction = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle));
			
			if(hole != null){
				hole.addVertex(new GameVertex(pos.x+minRange*direction.x, pos.y+minRange*direction.y));
			}
			
			// A sector outside the module's arc collapses the contour to the unit's centre. The
			// centre is added once per blocked run, not once per blocked sample.
			if(!data.isAngleOk(angle)){
				if(!holePreviouslyAdded){
					contourBuilder.addVertex(new GameVertex(pos.x, pos.y));
				}
				holePreviouslyAdded = true;
				continue;
			}
			holePreviouslyAdded = false;
			
			RaycastHit hitInfo;
			if(!template.getDisplayIgnoreRaycast() && Physics.Raycast(pos, direction, out hitInfo, maxRange, mask)){
				// A hit with a negative x is treated like no hit, so the full range is used.
				if(hitInfo.point.x < 0){
					contourBuilder.addVertex(new GameVertex(pos.x+maxRange*direction.x, pos.y+maxRange*direction.y));
				}else{
					contourBuilder.addVertex(new GameVertex(hitInfo.point.x, hitInfo.point.y));
				}
			}else{
				contourBuilder.addVertex(new GameVertex(pos.x+maxRange*direction.x, pos.y+maxRange*direction.y));
			}
		}
		
		Contour contour = contourBuilder.build();
		Contour holeContour = null;
		if(hole != null){
			holeContour = hole.build();
		}
		
		SlicedPolygon radarPolygon = new SlicedPolygon(contour);
		// The min-range ring is subtracted, which turns the shape into an annulus clipped by the
		// arc and the obstacles.
		if(holeContour != null) radarPolygon = radarPolygon.difference(new SlicedPolygon(holeContour));
		return new RadarPolygon(radarPolygon, template.getName(), minRange, maxRange, pos, template.getDisplayColor());
	}
	
	
	/// <summary>
	/// The old circle is removed on every call and redrawn only while rangeShown is nonzero;
	/// unshowRange sets it to 0.
	/// </summary>
	public void updateShowMissileRange(){
		if(missileRange != null){
			missileRange.removeFromGame();
			missileRange = null;
		}
		
		if(rangeShown == 0){
			return;
		}
		
		missileRange = new RangePolygon(Converter.metersToGameCoo(position), Converter.metersToGameCoo(rangeShown), new Color(1, 0, 0, 0.3f));
	}
	
	
	
	
	/// <summary>
	/// The checks run in a fixed order and only the first failure is reported. A number of 0 counts
	/// as not enough ammo, and range compares the optimal range with the 3D distance.
	/// </summary>
	public string canFireMessage(Class missileClass, int number, DeployedUnit target) {
		if(!canBeCommanded()){
			return "NO COMMAND";
		}
		if(target == null) {
			return "NO TARGET";
		}
		if(!missileClass.canHit(target.getClass().getClassType())){
			return "CANNOT HIT TARGET";
		}
		// Allies are judged from the class countries of both units, not from their owners.
		if(target.getClass().getCountry().getRelation(getClass().getCountry()) == Relation.Ally){
			return "NO FRIENDLY FIRE";
		}
		if(getNumberReadyToLaunch(missileClass) < number || number == 0){
			return "NOT ENOUGH AMMO";
		}
		if(missileClass.needsMissileControl() && availableMissileControlSlots(target) < number){
			return "NOT ENOUGH MISSILE CONTROL SLOTS";
		}
		if(missileClass.getOptimalRange() < position.distance(target.position)){
			return "NOT ENOUGH RANGE";
		}
		return "";
	}
	
	public bool canFire(Class missileClass, int number, DeployedUnit target) {
		return canFireMessage(missileClass, number, target) == "";
	}
	
	/// <summary>
	/// The loadout counts are per vehicle, so the needed stock is number times the count; for
	/// example, 2 vehicles with a loadout of 4 of some class need 8 idle units of that class.
	/// </summary>
	public string canLaunchMessage(Class launchedClass, int number, Loadout loadout) {
		// check command
		if(!canBeCommanded()){
			return "NO COMMAND";
		}
		
		// check idle vehicle
		if(getNumberIdleStored(launchedClass) < number || number == 0){
			return "NOT ENOUGH VEHICLE";
		}
		
		// check idle storedUnits :
		foreach(KeyValuePair<Class, int> pair in loadout.getAmmo()){
			if(getNumberIdleStored(pair.Key) < number * pair.Value){
				return "NOT ENOUGH AMMO";
			}
		}
		
		// Check if it can go through the terrain
		if(!launchedClass.getPathConstraints().canGoThrough(GameController.getTerrainAt(Converter.metersToGameCoo(position)))){
			return "CANNOT BE DEPLOYED HERE";
		}
		
		return "";
	}
	
	public string canLandMessage() {
		if(!canBeCommanded()){
			return "NO COMMAND";
		}
		if(target == null) {
			return "NO TARGET";
		}
		if(!target.canBeLandedOn(this)){
			return "CANNOT LAND ON TARGET";
		}
		// Unlike firing, landing requires the target to be an ally.
		if(target.getClass().getCountry().getRelation(getClass().getCountry()) != Relation.Ally){
			return "CAN ONLY LAND ON FRIENDLY UNIT";
		}
		return "";
	}
	
	public bool canLand() {
		return canLandMessage() == "";
	}
	
	public bool canLaunch(Class launchedClass, int number, Loadout loadout) {
		return canLaunchMessage(launchedClass, number, loadout) == "";
	}
	
	
	public bool canBeLandedOn(DeployedUnit unit){
		return modules.canBeLandedOn(unit);
	}
	
	
	public bool hasAvailableIlluminatingSlots(DeployedUnit target){
		return modules.hasAvailableIlluminatingSlots(target);
	}
	
	
	public int getNumberReadyToLaunch(Class unitClass){
		return modules.getNumberReadyToLaunch(unitClass);
	}
	
	public int getNumberIdleStored(Class unitClass){
		return modules.getNumberIdleStored(unitClass);
	}
	
	public bool isFiring(Class unitClass){
		return modules.isFiring(unitClass);
	}
	
	/// <summary>
	/// Each missile is handled on its own. The control-slot check is repeated after every
	/// addControlledMissile, and a missing missile or slot only logs a warning.
	/// </summary>
	public void fire(Class missileClass, int number, DeployedUnit missileTarget){
		for(int i = 0 ; i < number ; i++){
			StoredUnit unit = modules.getIdleReadyToLaunch(missileClass);
			if(unit != null){
				if(!missileClass.needsMissileControl() || availableMissileControlSlots(missileTarget) > 0){
					Requests.setLoadingState(unit, LoadingState.BeingFired);
					if(missileClass.hasGPSGuidance()){
						// GPS missiles store the target's position at the moment of firing rather
						// than the unit itself, so they fly to that fixed point.
						toBeFired.Add(new Triple<StoredUnit, DeployedUnit, Vertex>(unit, null, missileTarget.position));
					}else{
						toBeFired.Add(new Triple<StoredUnit, DeployedUnit, Vertex>(unit, missileTarget, null));
					}
					if(missileClass.needsMissileControl()){
						addControlledMissile(unit, missileTarget);
					}
				}else{
					Debug.LogWarning("A missile control slot is missing");
				}
			}else{
				Debug.LogWarning("A ready missile is missing");
			}
		}
	}
	
	/// <summary>
	/// Only the first matching entry is removed; the break also stops the foreach from continuing
	/// over a list that has just changed.
	/// </summary>
	public void cancelFire(int storedUnitID){
		foreach(Triple<StoredUnit, DeployedUnit, Vertex> triple in toBeFired){
			if(triple._1.getID() == storedUnitID){
				Requests.setLoadingState(triple._1, LoadingState.None);
				toBeFired.Remove(triple);
				break;
			}
		}
	}
	
	public bool canSafelyTurnOffMissileControl(){
		return modules.canSafelyTurnOffMissileControl();
	}
	
	/// <summary>
	/// A vehicle counts as preparing while some queued transfer still targets a container inside
	/// it, such as ammo being loaded.
	/// </summary>
	public bool isPreparing(Class launchedClass){
		foreach(Transfert transfert in transferts){
			if(transfert.toBeMoved.getClass() == launchedClass && transfert.shouldBeLaunched && !hasNoCurrentTransfert(transfert.toBeMoved.getID())){
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// The same test as isPreparing with the opposite condition: the vehicle is launching once
	/// nothing is still being moved into it.
	/// </summary>
	public bool isLaunching(Class launchedClass){
		foreach(Transfert transfert in transferts){
			if(transfert.toBeMoved.getClass() == launchedClass && transfert.shouldBeLaunched && hasNoCurrentTransfert(transfert.toBeMoved.getID())){
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// The vehicle's transfer is queued before its ammo transfers, and the ammo goes into the
	/// vehicle's own container modules. A vehicle with no launcher module is skipped without a
	/// warning.
	/// </summary>
	public void launch(Class vehicleClass, int number, Loadout loadout){
		for(int i = 0 ; i < number ; i++){
			StoredUnit vehicle = modules.getIdleStored(vehicleClass);
			if(vehicle != null){
				
				LauncherModuleData data = modules.getLauncherModule(vehicle.getClass());
				if(data != null){
					Requests.setLoadingState(vehicle, LoadingState.BeingPrepared);
					Requests.addToTransferts(this, new Transfert(vehicle, data, true));
					foreach(KeyValuePair<Class, int> pair in loadout.getAmmo()){
						Class ammoClass = pair.Key;
						
						for(int j = 0 ; j < pair.Value ; j++){
							StoredUnit ammo = modules.getIdleStored(ammoClass);
							ContainerModuleData containerData = vehicle.getContainerModule(ammoClass);
							if(ammo != null && containerData != null){
								Requests.setLoadingState(ammo, LoadingState.BeingLoaded);
								Requests.addToTransferts(this, new Transfert(ammo, containerData, false));
							}else{
								Debug.LogWarning("Unit cannot be fully loaded");
							}
						}
					}
				}
			}
		}
		
	}
	
	
	
	
	
	public void addTransfert(Transfert transfert){
		transferts.Add(transfert);
	}
	
	/// <summary>
	/// Removes every queued transfer for that stored unit id, not just the first one.
	/// </summary>
	public void removeTransfert(int storedID){
		transferts.RemoveAll(transfert => transfert.toBeMoved.getID() == storedID);
	}
	
	public void landOn(DeployedUnit unit){
		Requests.landOn(this, unit);
		isLanding = true;
	}
	
	
	public void illuminateTarget(DeployedUnit target){
		modules.illuminateTarget(target);
	}
	
	
	
	/// <summary>
	/// The range and radar polygons live outside the unit's object, so they must be removed
	/// separately before it is destroyed.
	/// </summary>
	public void destroy(){
		// Remove missileRange
		if(missileRange != null){
			missileRange.removeFromGame();
		}
		
		foreach(RadarPolygon radarPolygon in radarPolygons){
			radarPolygon.removeFromGame();
		}
		
		// Remove GameObject
		GameObject.Destroy(gameObject);
	}
	
	public void move(float delta){
		
		// Check status : stop movement if control is missing
		if(!canBeSteered()){
			removePath();
		}
		
		if(path == null){
			
			float minSpeed = modules.getMinSpeed();
			// With no path, a unit that cannot stop turns at a tenth of its angular speed and so
			// circles in place.
			if(minSpeed > 0){
				angle += modules.getAngularSpeed()/10*delta;
			}
			
			
			// change current speed
			updateSpeed(delta);
			
			// Consume fuel
			modules.consumeFuel(delta, currentSpeed);
			
			position += new Vector(Mathf.Cos(angle), Mathf.Sin(angle), 0)* currentSpeed * delta;
		}else{
			
			// Consume fuel
			modules.consumeFuel(delta, currentSpeed);
			
			// Check if enough fuel
			if(!modules.hasFuelLeft()){
				// Running out of fuel zeroes both target speeds, so the unit slows to a halt and
				// stays stopped until a new speed is set.
				userTargetSpeed = targetSpeed = 0;
			}
			
			Vertex waypointPosition = path.getNextWaypoint().getVertex();
			Vector directionVector = waypointPosition - position;
			
			Vector actualDirection = new Vector(Mathf.Cos(angle), Mathf.Sin(angle), 0);
			
			
			// Rotate
			if(directionVector.x() != 0 || directionVector.y() != 0){
				// The sign of the angle decides the turn direction. Within one tick's turn the
				// heading snaps to the exact bearing: for a direction (0, -1), acos(0) = π/2 times
				// sign(-1) gives -π/2, and for (-1, 0) Mathf.Sign(0) is 1, which gives π.
				float angleToRot = directionVector.angle(actualDirection);
				float angularSpeed = modules.getAngularSpeed();
				if(Mathf.Abs(angleToRot) < angularSpeed*delta){
					angle = Mathf.Acos(directionVector.normalized().x()) * Mathf.Sign(directionVector.normalized().y());
				}else if(angleToRot > 0){
					angle -= angularSpeed*delta;
				}else{
					angle += angularSpeed*delta;
				}
			}
			
			float averageSpeed = 1;
			
			// Rotate vertically
			if(directionVector.z() != 0){
				// The pitch is asin(dz / distance), clamped to the modules' vertical range.
				// Climbing or diving slows progress: at 30° sin is 0.5, so averageSpeed becomes
				// 0.75.
				float angleToRotVertically = Mathf.Asin(directionVector.z()/(waypointPosition - position).norm());
				verticalAngle = Mathf.Clamp(angleToRotVertically, -modules.getVerticalAngleRange(), modules.getVerticalAngleRange());
				averageSpeed -= Mathf.Sin(verticalAngle)*Mathf.Sign(verticalAngle)/2;
			}else{
				verticalAngle = 0;
			}
			
			updateSpeed(delta);
			
			float distanceToTravel = currentSpeed*delta*averageSpeed;
			// The waypoint counts as reached when this tick's travel times the tolerance factor
			// covers the remaining distance. The unit then snaps onto the waypoint, and an emptied
			// path stops it.
			if(distanceToTravel*Constants.TOLERANCE_DISTANCE_FACTOR >= directionVector.norm()){
				path.removeFirstWaypoint();
				position = waypointPosition;
				if(path.size() == 0){
					stop();
				}
			}else{
				position += new Vector(Mathf.Cos(angle)*Mathf.Cos(verticalAngle), Mathf.Sin(angle)*Mathf.Cos(verticalAngle), Mathf.Sin(verticalAngle))*distanceToTravel;
			}
		}
	}
	
	/// <summary>
	/// Steps by the acceleration or deceleration and snaps to the target when within one step, so
	/// it never overshoots. For example, current 10, target 12, acceleration 5 and delta 1 give 12,
	/// not 15.
	/// </summary>
	private void updateSpeed(float delta){
		if(currentSpeed < targetSpeed){
			float acceleration = modules.getAcceleration();
			if(Mathf.Abs(currentSpeed - targetSpeed) <= acceleration*delta){
				currentSpeed = targetSpeed;
			}else{
				currentSpeed += acceleration*delta;
			}
		}else{
			float deceleration = modules.getDeceleration();
			if(Mathf.Abs(currentSpeed - targetSpeed) <= deceleration*delta){
				currentSpeed = targetSpeed;
			}else{
				currentSpeed -= deceleration*delta;
			}
		}
	}
	
	public void updateFireMissiles(){
		// Removals are collected and applied after the loop, because removing from toBeFired while
		// enumerating it would throw.
		List<Triple<StoredUnit, DeployedUnit, Vertex>> toRemove = new List<Triple<StoredUnit, DeployedUnit, Vertex>>();
		
		foreach(Triple<StoredUnit, DeployedUnit, Vertex> triple in toBeFired){
			// A guided missile whose target id no longer resolves is released back to
			// LoadingState.None and dropped.
			if(triple._2 != null && GameController.fromID(triple._2.getID()) == null){
				Requests.setLoadingState(triple._1, LoadingState.None);
				toRemove.Add(triple);
			}else if(((LauncherModuleData) triple._1.getStore()).tryToFire(triple._1, triple._2, triple._2 != null? triple._2.getPosition() : triple._3)){
				toRemove.Add(triple);
			}
		}
		
		foreach(Triple<StoredUnit, DeployedUnit, Vertex> triple in toRemove){
			toBeFired.Remove(triple);
		}
	}
	
	public void updateTransferts(){
		if(transferts.Count == 0){
			return;
		}
		
		List<Transfert> toRemove = new List<Transfert>();
		foreach(Transfert transfert in transferts){
			// An item is moved only when no queued transfer targets a container inside it, so ammo
			// loads into a vehicle before the vehicle itself moves.
			if(hasNoCurrentTransfert(transfert.toBeMoved.getID())){
				if(transfert.destination.tryToTransfert(transfert.toBeMoved)){
					if(transfert.shouldBeLaunched){
						if(((LauncherModuleData) transfert.destination).tryToLaunch(transfert.toBeMoved)){
							toRemove.Add(transfert);
						}else{
							Requests.setLoadingState(transfert.toBeMoved, LoadingState.ReadyToLaunch);
						}
					}else{
						Requests.setLoadingState(transfert.toBeMoved, LoadingState.None);
						toRemove.Add(transfert);
					}
				}
			}
		}
		
		foreach(Transfert transfert in toRemove){
			Requests.removeFromTransferts(this, transfert);
		}
	}
	
	/// <summary>
	/// Compares each queued destination's parent id with unitID; it returns true when nothing is
	/// being moved into that unit.
	/// </summary>
	private bool hasNoCurrentTransfert(int unitID){
		foreach(Transfert transfert in transferts){
			if(transfert.destination.getParent() == unitID){
				return false;
			}
		}
		return true;
	}
	
	
	public void checkPathOutdated(){
		if(path == null){
			return;
		}
		if(path.isOutdated()){
			Requests.updatePath(this);
		}
	}
	
	
	/// <summary>
	/// The steps run in order: a random failure roll, a skip for a GPS missile without a path, an
	/// EMCON switch, a loss-of-target crash, a hit test, then an illumination check.
	/// </summary>
	public void checkMissile(float delta){
		
		if(getClass().getClassType() != ClassType.Missile){
			return;
		}
		
		// Fail probability at each second :
		if(UnityEngine.Random.value <= modules.getFailProbability(delta)){
			Requests.destroyUnit(this);
			NetworkManager.addToLog("A "+getClass().getName()+" has failed and crashed");
			return;
		}
		
		if(isGPSGuided && path == null){
			return;
		}
		
		// Check target
		if(EMCON != (position.distance(getDestination()) < getClass().getDistanceRadarOn())){
			Requests.setEMCON(this, !EMCON);
			
			// GPS Guided can lock target
			
			if(isGPSGuided && EMCON){
				// Try to find target
				DeployedUnit newTarget = null;
				float minDistance = float.MaxValue;
				// Picks the nearest non-allied unit the class can hit, by 3D distance. GPS
				// guidance ends even when no target is found, and the next check then crashes the
				// missile if it has no target.
				foreach(DeployedUnit unit in GameController.getDeployedUnits()){
					if((unit.getClass().getCountry().getRelation(getClass().getCountry()) != Relation.Ally) && getClass().canHit(unit.getClass().getClassType()) && minDistance > position.distance(unit.position)){
						minDistance = position.distance(unit.position);
						newTarget = unit;
					}
				}
				if(newTarget != null){
					Requests.changeTarget(this, newTarget);
					Requests.missileMovement(this, newTarget, newTarget.position, LaunchingTechnique.None);
				}
				
				isGPSGuided = false;
			}
		}
		
		
		
		if(!isGPSGuided && target == null){
			Requests.destroyUnit(this);
			NetworkManager.addToLog("A "+getClass().getName()+" lost its target and crashed");
			return;
		}
		
		if(isGPSGuided){
			return;
		}
		
		// Check distance to target
		if((position-target.position).norm() < currentSpeed*delta*Constants.TOLERANCE_DISTANCE_FACTOR*2){
			Requests.destroyUnit(this);
			target.addDamage(modules.getDamage());
			NetworkManager.addToLog("A "+getClass().getName()+" hit a "+target.getClass().getName());
			return;
		}
		
		// Check illumination if SARH
		if(getClass().needsIlluminatedTarget() && !target.illuminated){
			// Time to impact is the distance over the sum of both speeds; for example, 10000 m at
			// 900 + 100 m/s gives 10 s. Illumination is needed only when that time falls under
			// ILLUMINATION_TIME.
			if(position.distance(target.position)/(currentSpeed + target.currentSpeed) < Constants.ILLUMINATION_TIME){
				if(GameController.hasAvailableIlluminatingSlots(getClass().getCountry(), target)){
					GameController.illuminateTarget(getClass().getCountry(), target);
				}else{
					Requests.destroyUnit(this);
					NetworkManager.addToLog("A "+getClass().getName()+" had no illuminated target and crashed");
				}
			}
		}
	}
	
	public void checkLanding(float delta){
		if(!isLanding){
			return;
		}
		// Touchdown uses the same tolerance as waypoint arrival. The unit is stored, then it and
		// any units it carries are queued into the target's matching storage modules.
		if((position-target.position).norm() < currentSpeed*delta*Constants.TOLERANCE_DISTANCE_FACTOR){
			Requests.storeUnit(this);
			
			// Check father storage container
			StorageModuleData containerData = target.modules.getStorageModule(getClass());
			if(containerData != null){
				Requests.setLoadingState(GameController.storedFromID(getID()), LoadingState.BeingStored);
				Requests.addToTransferts(target, new Transfert(GameController.storedFromID(getID()), containerData, false));
			}
			
			// Check planes stored
			List<StoredUnit> storedListToMove = modules.getAllStored();
			// Carried units whose class has no matching storage module on the target get no
			// transfer.
			foreach(StoredUnit storedUnit in storedListToMove){
				ContainerModuleData data = target.modules.getStorageModule(storedUnit.getClass());
				if(data != null){
					Requests.setLoadingState(storedUnit, LoadingState.BeingStored);
					Requests.addToTransferts(target, new Transfert(storedUnit, data, false));
				}
			}
			
			NetworkManager.addToLog("A "+getClass().getName()+" has landed on a "+target.getClass().getName());
		}
	}
	
	public void checkAutoDef(float delta){
		// Automatic defence runs only for ships.
		if(getClass().getClassType() != ClassType.Ship){
			return;
		}
		modules.autoDef(delta);
	}
	
	public void checkHull(){
		if(modules.isHullDead()){
			Requests.destroyUnit(this);
			NetworkManager.addToLog("A "+getClass().getName()+" has been destroyed");
		}
	}
	
	public void addDamage(float amount){
		modules.addDamage(amount);
	}
	
	
	
	// VISIBILITY
	
	public Visibility getNewVisibility(Country country){
		return newVisibility[country];
	}
	
	public void setNewVisibility(Country country, Visibility newCountryVisibility){
		newVisibility[country] = newCountryVisibility;
	}
	
	/// <summary>
	/// Allies of the unit's class country start Visible and every other country starts Invisible;
	/// detection can then raise these values through setNewVisibility.
	/// </summary>
	public void resetVisibility(){
		Country country = getClass().getCountry();
		newVisibility = new Dictionary<Country, Visibility>();
		foreach(Country playCountry in GameController.getCountries()){
			if(country.getRelation(playCountry) == Relation.Ally){
				newVisibility.Add(playCountry, Visibility.Visible);
			}else{
				newVisibility.Add(playCountry, Visibility.Invisible);
			}
		}
	}
	
	public void detectUnits(){
		modules.detectUnits();
	}
	
	public void switchVisibility(){
		// Only the reference is copied, so until the next resetVisibility, calls to
		// setNewVisibility also change the current visibility.
		visibility = newVisibility;
		// An Invisible unit cannot stay hovered, so the hover flag is cleared and its info panel
		// hides.
		if(visibility[GameController.getPlayerCountry()] == Visibility.Invisible){
			setMouseOver(false);
		}
	}
	
	public Visibility getVisibility(Country country){
		return visibility[country];
	}
	
	public void setMouseOver(bool val){
		isMouseOver = val;
	}
	
	
	public bool hasAlreadyBeenTargeted(DeployedUnit missileTarget){
		return alreadyTargeted.contains(missileTarget);
	}
	
	public void setTargeted(DeployedUnit missileTarget){
		alreadyTargeted.add(missileTarget);
	}
	
	public bool isIlluminated(){
		return illuminated;
	}
	
	public void setIlluminated(bool value){
		illuminated = value;
	}
	
	public bool isEMCON(){
		return EMCON;
	}
	
	public void setEMCON(bool value){
		EMCON = value;
		modules.setEMCON(value);
	}
	
	
	public bool isDisplayingRadar(){
		return displayRadar;
	}
	
	public void setDisplayRadar(bool val){
		displayRadar = val;
	}
	
	public void setAntimissileSalvo(Class antimissile, int num){
		antimissileSalvo[antimissile] = num;
	}
	
	public int getAntimissileSalvo(Class antimissile){
		if(antimissileSalvo.ContainsKey(antimissile)){
			return antimissileSalvo[antimissile];
		}
		return 1;
	}
	
	public void showRange(float range){
		rangeShown = range;
	}
	
	public void unshowRange(){
		rangeShown = 0;
	}
	
	/// <summary>
	/// This is the only member here that sets the flag; checkMissile clears it once the missile
	/// switches to radar homing.
	/// </summary>
	public void setGPSGuided(){
		this.isGPSGuided = true;
	}
}

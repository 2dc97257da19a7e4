using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A unit's modules, hull and fuel, built from its class. The unit is known by its ID, whatever
/// form it has.
/// </summary>
public class UnitModules {
	
	private Class unitClass;
	private int unitID;
	private List<Tuple<Module, ModuleData>> modules = new List<Tuple<Module, ModuleData>>();
	private float hull;
	private float fuel;
	private bool emitting = true;
	
	public UnitModules(Class unitClass, int unitID){
		this.unitClass = unitClass;
		this.unitID = unitID;
		hull = unitClass.hull;
		fuel = unitClass.fuel;
		foreach(Module template in unitClass.getModuleTemplates()){
			modules.Add(new Tuple<Module, ModuleData>(template, createData(template)));
		}
	}
	
	private ModuleData createData(Module template){
		switch(template.kind){
			case "Radar": return new AngularModuleData(template, unitID);
			case "MissileControl": return new MissileControlModuleData(template, unitID);
			case "Launcher": return new LauncherModuleData(template, unitID);
			case "Storage": return new StorageModuleData(template, unitID);
		}
		return new ModuleData(template, unitID);
	}
	
	public List<Tuple<Module, ModuleData>> getModules(){
		return modules;
	}
	
	private IEnumerable<T> getData<T>(){
		return modules.Select(pair => pair._2).OfType<T>();
	}
	
	// Figures of the class
	
	public float getMinSpeed(){ return unitClass.minSpeed; }
	
	public float getMaxSpeed(){ return unitClass.maxSpeed; }
	
	public float getAcceleration(){ return unitClass.acceleration; }
	
	public float getDeceleration(){ return unitClass.deceleration; }
	
	public float getAngularSpeed(){ return unitClass.turnRate; }
	
	public float getVerticalAngleRange(){ return unitClass.verticalAngleRange; }
	
	public float getCruiseAltitude(){ return unitClass.cruiseAltitude; }
	
	public MissileTechnique getMissileTechnique(){ return unitClass.missileTechnique; }
	
	public float getDamage(){ return unitClass.damage; }
	
	public List<Tuple<float, float>> getLandingPattern(){
		return unitClass.landingPattern.ConvertAll(point => new Tuple<float, float>(point[0], point[1]));
	}
	
	// The class's probability per second, over delta seconds.
	public float getFailProbability(float delta){
		return 1 - Mathf.Pow(1 - unitClass.failProbability, delta);
	}
	
	// Fuel
	
	public FuelType getMainFuelType(){
		return unitClass.fuelType;
	}
	
	public float getFuelLeft(FuelType type){
		return type == unitClass.fuelType ? fuel : 0;
	}
	
	// Per second, so it grows with speed.
	public float getConsumption(FuelType type, float speed){
		return type == unitClass.fuelType ? unitClass.consumption*speed : 0;
	}
	
	public void consumeFuel(float delta, float speed){
		fuel = Mathf.Max(0, fuel - getConsumption(unitClass.fuelType, speed)*delta);
	}
	
	public bool hasFuelLeft(){
		return fuel > 0;
	}
	
	// Damage
	
	public void addDamage(float amount){
		hull -= amount;
		foreach(Tuple<Module, ModuleData> pair in modules){
			pair._2.addDamage(amount);
		}
	}
	
	public bool isHullDead(){
		return hull <= 0;
	}
	
	// A unit that has modules of that kind needs one of them operational.
	public bool isWorking(string kind){
		return !modules.Exists(pair => pair._1.kind == kind) || modules.Exists(pair => pair._1.kind == kind && pair._2.isOperationnal());
	}
	
	// Stored units
	
	public List<StoredUnit> getAllStored(){
		return getData<ContainerModuleData>().SelectMany(container => container.getContents()).ToList();
	}
	
	private List<StoredUnit> getStored<T>(Class storedClass, LoadingState state) where T : ContainerModuleData {
		return getData<T>().SelectMany(container => container.getContents()).Where(unit => unit.getClass() == storedClass && unit.getLoadingState() == state).ToList();
	}
	
	public StoredUnit getIdleStored(Class storedClass){
		return getStored<ContainerModuleData>(storedClass, LoadingState.None).FirstOrDefault();
	}
	
	public int getNumberIdleStored(Class storedClass){
		return getStored<ContainerModuleData>(storedClass, LoadingState.None).Count;
	}
	
	public StoredUnit getIdleReadyToLaunch(Class storedClass){
		return getStored<LauncherModuleData>(storedClass, LoadingState.None).FirstOrDefault();
	}
	
	public int getNumberReadyToLaunch(Class storedClass){
		return getStored<LauncherModuleData>(storedClass, LoadingState.None).Count;
	}
	
	public bool isFiring(Class storedClass){
		return getStored<ContainerModuleData>(storedClass, LoadingState.BeingFired).Count > 0;
	}
	
	// The first operational container of that type accepting the class, with room.
	private T getContainer<T>(Class storedClass) where T : ContainerModuleData {
		return getData<T>().FirstOrDefault(container => container.accepts(storedClass));
	}
	
	public LauncherModuleData getLauncherModule(Class storedClass){
		return getContainer<LauncherModuleData>(storedClass);
	}
	
	public StorageModuleData getStorageModule(Class storedClass){
		return getContainer<StorageModuleData>(storedClass);
	}
	
	public ContainerModuleData getContainerModule(Class storedClass){
		return getContainer<ContainerModuleData>(storedClass);
	}
	
	public bool canBeLandedOn(DeployedUnit unit){
		return getStorageModule(unit.getClass()) != null;
	}
	
	// Sensors
	
	public void setEMCON(bool value){
		emitting = value;
	}
	
	// An operational radar or missile control of this unit that emits and has the target in its range and arc.
	private bool covers(Tuple<Module, ModuleData> pair, DeployedUnit target){
		Vector direction = target.getPosition() - GameController.fromID(unitID).getPosition();
		return emitting && pair._2 is AngularModuleData data && data.isOperationnal() && direction.norm() <= ((AngularModule) pair._1).getMaxRange() && data.isAngleOk(Mathf.Atan2(direction.y(), direction.x()));
	}
	
	/// <summary>
	/// Units seen become Visible to this unit's country and its allies; this unit becomes at least
	/// Unknown to the country of each unit it sees. Illumination of the frame before ends here.
	/// </summary>
	public void detectUnits(){
		DeployedUnit unit = GameController.fromID(unitID);
		unit.setIlluminated(false);
		foreach(MissileControlModuleData control in getData<MissileControlModuleData>()){
			control.clearIlluminated();
		}
		foreach(DeployedUnit other in GameController.getDeployedUnits()){
			if(unit.getOwner().getRelation(other.getOwner()) == Relation.Ally || !modules.Exists(pair => covers(pair, other))){
				continue;
			}
			foreach(Country country in GameController.getCountries()){
				if(country.getRelation(unit.getOwner()) == Relation.Ally){
					other.setNewVisibility(country, Visibility.Visible);
				}
			}
			if(unit.getNewVisibility(other.getOwner()) < Visibility.Unknown){
				unit.setNewVisibility(other.getOwner(), Visibility.Unknown);
			}
		}
	}
	
	// Missile control
	
	private IEnumerable<MissileControlModuleData> getMissileControls(DeployedUnit target){
		return modules.Where(pair => covers(pair, target)).Select(pair => pair._2).OfType<MissileControlModuleData>();
	}
	
	public int availableMissileControlSlots(DeployedUnit target){
		return getMissileControls(target).Sum(control => control.getAvailableSlots());
	}
	
	public void addControlledMissile(StoredUnit missile, DeployedUnit target){
		getMissileControls(target).First(control => control.getAvailableSlots() > 0).addControlledMissile(missile.getID());
	}
	
	public bool canSafelyTurnOffMissileControl(){
		return !getData<MissileControlModuleData>().Any(control => control.isControllingFlyingMissile());
	}
	
	public bool hasAvailableIlluminatingSlots(DeployedUnit target){
		return getMissileControls(target).Any(control => control.hasIlluminatingSlot());
	}
	
	public void illuminateTarget(DeployedUnit target){
		getMissileControls(target).First(control => control.hasIlluminatingSlot()).illuminate(target);
	}
	
	/// <summary>
	/// Each visible missile aimed at this unit, and not yet engaged, gets a salvo of the first stored
	/// class that can hit missiles and may be fired at it.
	/// </summary>
	public void autoDef(float delta){
		DeployedUnit unit = GameController.fromID(unitID);
		foreach(DeployedUnit missile in GameController.getDeployedUnits()){
			if(missile.getTarget() != unit || missile.getClass().getClassType() != ClassType.Missile || missile.getVisibility(unit.getOwner()) != Visibility.Visible || unit.hasAlreadyBeenTargeted(missile)){
				continue;
			}
			foreach(Class antimissile in getAllStored().Select(stored => stored.getClass()).Distinct()){
				int salvo = unit.getAntimissileSalvo(antimissile);
				if(antimissile.canHit(ClassType.Missile) && unit.canFire(antimissile, salvo, missile)){
					unit.fire(antimissile, salvo, missile);
					unit.setTargeted(missile);
					break;
				}
			}
		}
	}
}

/*
 * Gives the identity shared by stored and deployed forms: an ID, a class, and the modules built
 * for it. The capability queries are delegated to those modules.
 */
using System.Collections.Generic;

public class Unit {
	
	private int id;
	protected Class unitClass;
	protected UnitModules modules;
	
	/// <summary>
	/// Takes a fresh ID from the controller, for units created during play.
	/// </summary>
	public Unit(Class unitClass) : this(GameController.getNewID(), unitClass){}
	
	// The same unit in another form, stored or deployed: it keeps its ID, class and modules.
	public Unit(Unit unit){
		id = unit.id;
		unitClass = unit.unitClass;
		// The modules are shared, not rebuilt, so damage, fuel and contents carry over from one
		// form to the other.
		modules = unit.modules;
		GameController.addUnit(this);
	}
	
	public Unit(int id, int classID) : this(id, GameController.getClass(classID)){}
	
	private Unit(int id, Class unitClass){
		this.id = id;
		this.unitClass = unitClass;
		// The modules get the unit's ID and look the unit up through the controller whenever they
		// need its position.
		modules = new UnitModules(unitClass, id);
		GameController.addUnit(this);
	}
	
	public int getID(){
		return id;
	}
	
	public Class getClass(){
		return unitClass;
	}
	
	public Country getOwner(){
		return unitClass.getCountry();
	}
	
	public bool canBeCommanded(){
		// A class without Command modules can always be commanded, because isWorking passes when
		// no module of that kind exists.
		return modules.isWorking("Command");
	}
	
	public bool canBeSteered(){
		return modules.isWorking("Bridge");
	}
	
	public List<Tuple<Module, ModuleData>> getModules(){
		return modules.getModules();
	}
	
	public int availableMissileControlSlots(DeployedUnit target){
		return modules.availableMissileControlSlots(target);
	}
	
	public void addControlledMissile(StoredUnit missile, DeployedUnit target){
		modules.addControlledMissile(missile, target);
	}
	
	public ContainerModuleData getContainerModule(Class storedClass){
		return modules.getContainerModule(storedClass);
	}
}

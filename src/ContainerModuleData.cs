/*
 * Holds a container's stored units, decides whether a class fits, and moves a stored unit here out
 * of whatever container held it.
 */
using System.Collections.Generic;

public class ContainerModuleData : ModuleData {
	
	private List<StoredUnit> contents = new List<StoredUnit>();
	
	public ContainerModuleData(Module template, int parent) : base(template, parent){}
	
	public List<StoredUnit> getContents(){
		return contents;
	}
	
	public bool accepts(Class unitClass){
		// All three must hold: the container is working, the class ID is listed, and there is
		// room, so capacity 2 with 2 inside refuses.
		return isOperationnal() && template.accepts.Contains(unitClass.getID()) && contents.Count < template.capacity;
	}
	
	// A unit already in this container, waiting to be launched, needs no move.
	public bool tryToTransfert(StoredUnit unit){
		if(unit.getStore() == this){
			return true;
		}
		if(!accepts(unit.getClass())){
			return false;
		}
		// A newly built stored unit has no store yet, so there is nothing to remove it from.
		unit.getStore()?.getContents().Remove(unit);
		contents.Add(unit);
		unit.setStore(this);
		return true;
	}
}

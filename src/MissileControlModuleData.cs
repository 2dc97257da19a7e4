/*
 * Tracks the missiles this control guides, by ID, and the targets it illuminates this frame; each
 * list is limited by the template's slots.
 */
using System.Collections.Generic;

public class MissileControlModuleData : AngularModuleData {
	
	private List<int> controlledMissiles = new List<int>();
	private List<DeployedUnit> illuminatedTargets = new List<DeployedUnit>();
	
	public MissileControlModuleData(Module template, int parent) : base(template, parent){}
	
	// A slot is free again once its missile is neither being fired nor flying.
	public int getAvailableSlots(){
		// The list is pruned on each call: an ID drops out once it is neither deployed nor stored
		// as BeingFired. With 3 slots, one missile flying and one destroyed, 2 slots are free.
		controlledMissiles.RemoveAll(id => GameController.fromID(id) == null && GameController.storedFromID(id)?.getLoadingState() != LoadingState.BeingFired);
		return ((AngularModule) template).slots - controlledMissiles.Count;
	}
	
	public void addControlledMissile(int missileID){
		controlledMissiles.Add(missileID);
	}
	
	public bool isControllingFlyingMissile(){
		return controlledMissiles.Exists(id => GameController.fromID(id) != null);
	}
	
	public bool hasIlluminatingSlot(){
		return illuminatedTargets.Count < ((AngularModule) template).slots;
	}
	
	public void illuminate(DeployedUnit target){
		illuminatedTargets.Add(target);
		// The target is marked for this frame; detectUnits clears the mark at the start of the
		// next one.
		target.setIlluminated(true);
	}
	
	// Illumination lasts one frame.
	public void clearIlluminated(){
		illuminatedTargets.Clear();
	}
}

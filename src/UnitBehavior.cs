/*
 * Forwards Unity's mouse-over events on the unit's object to the DeployedUnit given through
 * setUnit.
 */
using UnityEngine;

public class UnitBehavior : MonoBehaviour {
	
	private DeployedUnit unit;
	
	public void setUnit(DeployedUnit unit){
		this.unit = unit;
	}
	
	public void OnMouseEnter(){
		unit.setMouseOver(true);
	}
	
	public void OnMouseExit(){
		unit.setMouseOver(false);
	}
}

/*
 * Holds the state of a radar or missile control: where its antenna sits and whether a bearing lies
 * inside its arc.
 */
using UnityEngine;

public class AngularModuleData : ModuleData {
	
	public AngularModuleData(Module template, int parent) : base(template, parent){}
	
	// The antenna, relative to the unit.
	public Vertex getPosition(){
		return new Vertex(0, 0, ((AngularModule) template).antennaHeight);
	}
	
	public bool isAngleOk(float angle){
		float offset = angle - GameController.fromID(getParent()).getAngle();
		// Atan2 of the sine and cosine wraps the offset into -π..π, so an offset of 2π-0.2 counts
		// as -0.2 and passes an arc of 0.5.
		return Mathf.Abs(Mathf.Atan2(Mathf.Sin(offset), Mathf.Cos(offset))) <= ((AngularModule) template).arc/2;
	}
}

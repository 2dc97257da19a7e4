using UnityEngine;

/// <summary>
/// A radar or a missile control, covering an arc centred on the unit's heading.
/// </summary>
public class AngularModule : Module {
	
	public float minRange;
	public float maxRange;
	public float arc;
	public float antennaHeight;
	public float[] color = {0, 1, 0, 0.3f};
	public bool displayIgnoreRaycast;
	public int slots;
	
	public float getMinRange(){
		return minRange;
	}
	
	public float getMaxRange(){
		return maxRange;
	}
	
	public bool getDisplayIgnoreRaycast(){
		return displayIgnoreRaycast;
	}
	
	public Color getDisplayColor(){
		return new Color(color[0], color[1], color[2], color[3]);
	}
}

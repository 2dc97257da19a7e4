using System.Collections.Generic;

/// <summary>
/// A module of a class. Kind is Command, Bridge, Radar, MissileControl, Launcher or Storage; a
/// container holds up to capacity units of the accepted class IDs.
/// </summary>
public class Module {
	
	public string name;
	public string kind;
	public float health;
	public int capacity;
	public List<int> accepts = new List<int>();
	
	public string getName(){
		return name;
	}
}

/*
 * Holds a class-to-count ammunition map, keeping the given dictionary itself.
 */
using System.Collections.Generic;

public class Loadout {
	
	private Dictionary<Class, int> ammo;
	
	public Loadout(Dictionary<Class, int> ammo){
		this.ammo = ammo;
	}
	
	public Dictionary<Class, int> getAmmo(){
		return ammo;
	}
}

/*
 * Lists the terrains a class may cross; an empty list allows none.
 */
using System.Collections.Generic;

public class PathConstraints {
	
	public List<Terrain> terrains = new List<Terrain>();
	
	public bool canGoThrough(Terrain terrain){
		return terrains.Contains(terrain);
	}
}

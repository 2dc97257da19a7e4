using System.Collections.Generic;

/// <summary>
/// A closed outline, in game coordinates.
/// </summary>
public class Contour {
	
	private List<GameVertex> vertices;
	
	public Contour(List<GameVertex> vertices){
		this.vertices = vertices;
	}
	
	public List<GameVertex> getVertices(){
		return vertices;
	}
}

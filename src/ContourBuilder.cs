/*
 * Collects vertices in order and gives that same list to the new contour.
 */
using System.Collections.Generic;

public class ContourBuilder {
	
	private List<GameVertex> vertices = new List<GameVertex>();
	
	public void addVertex(GameVertex vertex){
		vertices.Add(vertex);
	}
	
	public Contour build(){
		return new Contour(vertices);
	}
}

/// <summary>
/// Wraps one Vertex as a point of a path.
/// </summary>
public class Waypoint {
	
	private Vertex vertex;
	
	public Waypoint(Vertex vertex){
		this.vertex = vertex;
	}
	
	public Vertex getVertex(){
		return vertex;
	}
}

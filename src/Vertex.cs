/// <summary>
/// A point on the map, in metres; z is the altitude.
/// </summary>
public class Vertex : Vector {
	
	public Vertex(float x, float y, float z) : base(x, y, z){}
	
	public float distance(Vertex other){
		return (this - other).norm();
	}
	
	public static Vector operator -(Vertex a, Vertex b){
		return new Vector(a.x() - b.x(), a.y() - b.y(), a.z() - b.z());
	}
	
	public static Vertex operator +(Vertex vertex, Vector vector){
		return new Vertex(vertex.x() + vector.x(), vertex.y() + vector.y(), vertex.z() + vector.z());
	}
}

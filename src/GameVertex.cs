using UnityEngine;

/// <summary>
/// A point in game coordinates, on the map's plane.
/// </summary>
public class GameVertex {
	
	public float x;
	public float y;
	
	public GameVertex(float x, float y){
		this.x = x;
		this.y = y;
	}
	
	public Vector3 getVector(float z){
		return new Vector3(x, y, z);
	}
	
	public static GameVertex operator +(GameVertex vertex, Vector vector){
		return new GameVertex(vertex.x + vector.x(), vertex.y + vector.y());
	}
}

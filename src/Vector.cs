using UnityEngine;

public class Vector {
	
	private float xCoo;
	private float yCoo;
	private float zCoo;
	
	public Vector(float x, float y, float z){
		xCoo = x;
		yCoo = y;
		zCoo = z;
	}
	
	public float x(){ return xCoo; }
	
	public float y(){ return yCoo; }
	
	public float z(){ return zCoo; }
	
	public float norm(){
		return Mathf.Sqrt(xCoo*xCoo + yCoo*yCoo + zCoo*zCoo);
	}
	
	public Vector normalized(){
		return this*(1/norm());
	}
	
	/// <summary>
	/// The signed angle in the horizontal plane from this vector to the other one.
	/// </summary>
	public float angle(Vector other){
		return Mathf.Atan2(xCoo*other.yCoo - yCoo*other.xCoo, xCoo*other.xCoo + yCoo*other.yCoo);
	}
	
	public static Vector operator *(Vector vector, float factor){
		return new Vector(vector.xCoo*factor, vector.yCoo*factor, vector.zCoo*factor);
	}
}

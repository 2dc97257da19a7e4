/*
 * Turns a sliced polygon into a mesh on a GameObject of its own, with each interval of each slice
 * drawn as a quad of two triangles. removeFromGame destroys that object.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A polygon drawn on the map: one quad per interval of its slices, on a GameObject of its own.
/// </summary>
public class RadarPolygon {
	
	private GameObject gameObject;
	
	public RadarPolygon(SlicedPolygon polygon, string name, float minRange, float maxRange, Vector3 position, Color color){
		List<Vector3> vertices = new List<Vector3>();
		List<int> triangles = new List<int>();
		foreach(KeyValuePair<int, List<Tuple<float, float>>> slice in polygon.getSlices()){
			// Slice k spans k·0.5 to (k+1)·0.5 game units, so slice -2 spans -1 to -0.5.
			float bottom = slice.Key*Constants.SLICE_HEIGHT;
			float top = bottom + Constants.SLICE_HEIGHT;
			foreach(Tuple<float, float> interval in slice.Value){
				// This is the quad's first index in the shared vertex list, so the second quad's
				// triangles start at 4.
				int first = vertices.Count;
				vertices.AddRange(new Vector3[]{new Vector3(interval._1, bottom), new Vector3(interval._2, bottom), new Vector3(interval._2, top), new Vector3(interval._1, top)});
				// The corners run bottom-left, bottom-right, top-right, top-left, and the quad is
				// split along the diagonal from corner 0 to corner 2.
				triangles.AddRange(new int[]{first, first + 1, first + 2, first, first + 2, first + 3});
			}
		}
		gameObject = new GameObject(name);
		gameObject.AddComponent<MeshFilter>().mesh = new Mesh{vertices = vertices.ToArray(), triangles = triangles.ToArray()};
		gameObject.AddComponent<MeshRenderer>().material = new Material{color = color};
	}
	
	public void removeFromGame(){
		GameObject.Destroy(gameObject);
	}
}

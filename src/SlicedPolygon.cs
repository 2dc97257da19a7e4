using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A polygon cut in horizontal slices: slice k spans k to k+1 times SLICE_HEIGHT, and holds the
/// x intervals inside the polygon at its middle.
/// </summary>
public class SlicedPolygon {
	
	private Dictionary<int, List<Tuple<float, float>>> slices = new Dictionary<int, List<Tuple<float, float>>>();
	
	private SlicedPolygon(){}
	
	public SlicedPolygon(Contour contour){
		List<GameVertex> vertices = contour.getVertices();
		int last = Mathf.FloorToInt(vertices.Max(vertex => vertex.y)/Constants.SLICE_HEIGHT);
		for(int k = Mathf.FloorToInt(vertices.Min(vertex => vertex.y)/Constants.SLICE_HEIGHT) ; k <= last ; k++){
			float y = (k + 0.5f)*Constants.SLICE_HEIGHT;
			List<float> crossings = new List<float>();
			for(int i = 0 ; i < vertices.Count ; i++){
				GameVertex a = vertices[i];
				GameVertex b = vertices[(i + 1) % vertices.Count];
				if((a.y <= y) != (b.y <= y)){
					crossings.Add(a.x + (y - a.y)*(b.x - a.x)/(b.y - a.y));
				}
			}
			crossings.Sort();
			slices[k] = new List<Tuple<float, float>>();
			for(int i = 0 ; i + 1 < crossings.Count ; i += 2){
				slices[k].Add(new Tuple<float, float>(crossings[i], crossings[i + 1]));
			}
		}
	}
	
	public Dictionary<int, List<Tuple<float, float>>> getSlices(){
		return slices;
	}
	
	public SlicedPolygon difference(SlicedPolygon other){
		SlicedPolygon result = new SlicedPolygon();
		foreach(KeyValuePair<int, List<Tuple<float, float>>> slice in slices){
			List<Tuple<float, float>> intervals = slice.Value;
			foreach(Tuple<float, float> cut in other.slices.GetValueOrDefault(slice.Key, new List<Tuple<float, float>>())){
				intervals = intervals.SelectMany(interval => subtract(interval, cut)).ToList();
			}
			result.slices[slice.Key] = intervals;
		}
		return result;
	}
	
	// What is left of the interval beside the cut: the part before it and the part after it.
	private static List<Tuple<float, float>> subtract(Tuple<float, float> interval, Tuple<float, float> cut){
		List<Tuple<float, float>> left = new List<Tuple<float, float>>();
		if(interval._1 < cut._1){
			left.Add(new Tuple<float, float>(interval._1, Mathf.Min(interval._2, cut._1)));
		}
		if(interval._2 > cut._2){
			left.Add(new Tuple<float, float>(Mathf.Max(interval._1, cut._2), interval._2));
		}
		return left;
	}
}

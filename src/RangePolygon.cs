/*
 * Approximates a circle with a 72-vertex contour and draws it through the base class's sliced
 * mesh.
 */
using UnityEngine;

/// <summary>
/// A circle around a point, in game coordinates.
/// </summary>
public class RangePolygon : RadarPolygon {
	
	public RangePolygon(GameVertex center, float radius, Color color) : base(circle(center, radius), "Range", 0, radius, center.getVector(0), color){}
	
	private static SlicedPolygon circle(GameVertex center, float radius){
		ContourBuilder builder = new ContourBuilder();
		for(int i = 0 ; i < Constants.SAMPLE_RADAR_DISPLAY ; i++){
			// The angles are evenly spaced, with a step of 2π/72, or 5°.
			float angle = i*Mathf.PI*2/Constants.SAMPLE_RADAR_DISPLAY;
			builder.addVertex(new GameVertex(center.x + radius*Mathf.Cos(angle), center.y + radius*Mathf.Sin(angle)));
		}
		return new SlicedPolygon(builder.build());
	}
}

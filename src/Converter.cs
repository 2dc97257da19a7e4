/// <summary>
/// Scales metres to game units, for a length or for a vertex's x and y, dropping its z.
/// </summary>
public class Converter {
	
	public static float metersToGameCoo(float meters){
		return meters*Constants.GAME_UNITS_PER_METER;
	}
	
	public static GameVertex metersToGameCoo(Vertex vertex){
		return new GameVertex(metersToGameCoo(vertex.x()), metersToGameCoo(vertex.y()));
	}
}

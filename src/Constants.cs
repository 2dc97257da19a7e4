public class Constants {
	
	// A game unit is a kilometre.
	public const float GAME_UNITS_PER_METER = 0.001f;
	// Length of the direction line, in game units.
	public const float DIRECTION_LENGTH = 2;
	public const float EARTH_RADIUS = 6371000;
	public const int SAMPLE_RADAR_DISPLAY = 72;
	public const float TOLERANCE_DISTANCE_FACTOR = 1;
	// Seconds before impact from which a SARH missile needs its target illuminated.
	public const float ILLUMINATION_TIME = 10;
	// Height of a slice of a SlicedPolygon, in game units.
	public const float SLICE_HEIGHT = 0.5f;
}

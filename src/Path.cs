using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Waypoints, then end waypoints: those are laid around the unit that the path follows, and move
/// with it.
/// </summary>
public class Path {
	
	private List<Waypoint> waypoints;
	private List<Waypoint> endWaypoints;
	private DeployedUnit followed;
	private Vertex followedPosition;
	
	public Path(List<Waypoint> waypoints, List<Waypoint> endWaypoints = null, DeployedUnit followed = null){
		this.waypoints = waypoints;
		this.endWaypoints = endWaypoints ?? new List<Waypoint>();
		this.followed = followed;
		followedPosition = followed?.getPosition();
	}
	
	public List<Waypoint> getEndWaypoints(){
		return endWaypoints;
	}
	
	public List<Waypoint> toList(){
		return waypoints.Concat(endWaypoints).ToList();
	}
	
	public Vertex getDestination(){
		return toList().Last().getVertex();
	}
	
	public Waypoint getNextWaypoint(){
		return toList()[0];
	}
	
	public void removeFirstWaypoint(){
		if(waypoints.Count > 0){
			waypoints.RemoveAt(0);
		}else{
			endWaypoints.RemoveAt(0);
		}
	}
	
	public int size(){
		return waypoints.Count + endWaypoints.Count;
	}
	
	// The other path's waypoints after this one's, all of them fixed.
	public Path addPath(Path other){
		return new Path(toList().Concat(other.toList()).ToList());
	}
	
	public bool isOutdated(){
		return followed != null && followed.getPosition().distance(followedPosition) > 0;
	}
	
	// The same path, its end waypoints moved by as much as the followed unit has moved.
	public Path moveWithFollowed(){
		Vector moved = followed.getPosition() - followedPosition;
		return new Path(waypoints, endWaypoints.ConvertAll(waypoint => new Waypoint(waypoint.getVertex() + moved)), followed);
	}
}

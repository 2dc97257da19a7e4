using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The requests of the game. There is no game server: each one is applied to the local game at once.
/// </summary>
public class Requests {
	
	public static void setLoadingState(StoredUnit unit, LoadingState state){
		unit.setLoadingState(state);
	}
	
	public static void addToTransferts(DeployedUnit unit, Transfert transfert){
		unit.addTransfert(transfert);
	}
	
	public static void removeFromTransferts(DeployedUnit unit, Transfert transfert){
		unit.removeTransfert(transfert.toBeMoved.getID());
	}
	
	public static void changeTarget(DeployedUnit unit, DeployedUnit target){
		unit.setTarget(target);
	}
	
	public static void setEMCON(DeployedUnit unit, bool value){
		unit.setEMCON(value);
	}
	
	// A path to the position, following the target when there is one.
	public static void missileMovement(DeployedUnit unit, DeployedUnit target, Vertex position, LaunchingTechnique technique){
		unit.setPath(new Path(new List<Waypoint>(), new List<Waypoint>{new Waypoint(position)}, target), false);
	}
	
	public static void updatePath(DeployedUnit unit){
		unit.setPath(unit.getPath().moveWithFollowed(), true);
	}
	
	/// <summary>
	/// The landing pattern's (distance, altitude) points are laid from the target toward the unit,
	/// then the path ends on the target, and follows it.
	/// </summary>
	public static void landOn(DeployedUnit unit, DeployedUnit target){
		unit.setTarget(target);
		Vector away = unit.getPosition() - target.getPosition();
		// A unit still on its target comes in from behind it.
		if(away.x() == 0 && away.y() == 0){
			away = new Vector(-Mathf.Cos(target.getAngle()), -Mathf.Sin(target.getAngle()), 0);
		}
		away = new Vector(away.x(), away.y(), 0).normalized();
		List<Waypoint> waypoints = new List<Waypoint>();
		foreach(Tuple<float, float> point in unit.getLandingPattern()){
			Vertex ground = target.getPosition() + away*point._1;
			waypoints.Add(new Waypoint(new Vertex(ground.x(), ground.y(), point._2)));
		}
		waypoints.Add(new Waypoint(target.getPosition()));
		unit.setPath(new Path(new List<Waypoint>(), waypoints, target), false);
	}
	
	public static void storeUnit(DeployedUnit unit){
		leaveGame(unit);
		new StoredUnit(unit);
	}
	
	public static void destroyUnit(DeployedUnit unit){
		leaveGame(unit);
		GameController.removeUnit(unit.getID());
	}
	
	// Its display is destroyed and no unit targets it any more.
	private static void leaveGame(DeployedUnit unit){
		unit.destroy();
		foreach(DeployedUnit other in GameController.getDeployedUnits()){
			if(other.getTarget() == unit){
				other.setTarget(null);
			}
		}
	}
}

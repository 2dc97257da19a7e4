public class LauncherModuleData : ContainerModuleData {
	
	public LauncherModuleData(Module template, int parent) : base(template, parent){}
	
	/// <summary>
	/// Deploys the unit at the carrier, unless the launcher is down or the unit can't be deployed
	/// on the carrier's terrain.
	/// </summary>
	public bool tryToLaunch(StoredUnit unit){
		DeployedUnit carrier = GameController.fromID(getParent());
		if(!isOperationnal() || !unit.getClass().getPathConstraints().canGoThrough(GameController.getTerrainAt(Converter.metersToGameCoo(carrier.getPosition())))){
			return false;
		}
		getContents().Remove(unit);
		DeployedUnit deployed = new DeployedUnit(unit, carrier.getPosition());
		deployed.setAngle(carrier.getAngle());
		deployed.removePath();
		return true;
	}
	
	// The missile flies at its target or, with none, GPS-guided at the position.
	public bool tryToFire(StoredUnit missile, DeployedUnit target, Vertex position){
		if(!tryToLaunch(missile)){
			return false;
		}
		DeployedUnit deployed = GameController.fromID(missile.getID());
		if(target == null){
			deployed.setGPSGuided();
		}
		Requests.changeTarget(deployed, target);
		Requests.missileMovement(deployed, target, position, LaunchingTechnique.None);
		return true;
	}
}

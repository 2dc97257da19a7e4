/// <summary>
/// A unit inside a container of another unit.
/// </summary>
public class StoredUnit : Unit {
	
	/// <summary>
	/// Null until the unit is put into a container.
	/// </summary>
	private ContainerModuleData store;
	/// <summary>
	/// Stays None until a request changes it; the idle and ready lookups count only units in None.
	/// </summary>
	private LoadingState loadingState = LoadingState.None;
	
	public StoredUnit(Class unitClass) : base(unitClass){}
	
	/// <summary>
	/// Keeps the deployed unit's ID, class and modules, and replaces its registry entry.
	/// </summary>
	public StoredUnit(DeployedUnit unit) : base(unit){}
	
	public ContainerModuleData getStore(){
		return store;
	}
	
	public void setStore(ContainerModuleData store){
		this.store = store;
	}
	
	public LoadingState getLoadingState(){
		return loadingState;
	}
	
	public void setLoadingState(LoadingState loadingState){
		this.loadingState = loadingState;
	}
}

/// <summary>
/// A container with nothing beyond the base; a unit can only be landed on if it has one that
/// accepts the lander.
/// </summary>
public class StorageModuleData : ContainerModuleData {
	
	public StorageModuleData(Module template, int parent) : base(template, parent){}
}

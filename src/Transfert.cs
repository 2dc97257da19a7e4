/// <summary>
/// A stored unit to be moved into a container, and launched from it when it is a launcher.
/// </summary>
public class Transfert {
	
	public StoredUnit toBeMoved;
	public ContainerModuleData destination;
	public bool shouldBeLaunched;
	
	public Transfert(StoredUnit toBeMoved, ContainerModuleData destination, bool shouldBeLaunched){
		this.toBeMoved = toBeMoved;
		this.destination = destination;
		this.shouldBeLaunched = shouldBeLaunched;
	}
}

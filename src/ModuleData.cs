/// <summary>
/// The state of a unit's module; parent is the unit's ID.
/// </summary>
public class ModuleData {
	
	protected Module template;
	private int parent;
	private float health;
	
	public ModuleData(Module template, int parent){
		this.template = template;
		this.parent = parent;
		health = template.health;
	}
	
	public int getParent(){
		return parent;
	}
	
	public bool isOperationnal(){
		return health > 0;
	}
	
	public void addDamage(float amount){
		health -= amount;
	}
}

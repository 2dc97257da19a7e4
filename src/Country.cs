/*
 * A country is allied to itself and to each country whose name it lists; every other country is an
 * enemy.
 */
using System.Collections.Generic;

public class Country {
	
	public string name;
	public List<string> allies = new List<string>();
	
	public Relation getRelation(Country other){
		if(other == this || allies.Contains(other.name)){
			return Relation.Ally;
		}
		return Relation.Enemy;
	}
}

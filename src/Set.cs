/*
 * Wraps a HashSet and exposes only adding and membership; adding a duplicate changes nothing.
 */
using System.Collections.Generic;

public class Set<T> {
	
	private HashSet<T> elements = new HashSet<T>();
	
	public void add(T element){
		elements.Add(element);
	}
	
	public bool contains(T element){
		return elements.Contains(element);
	}
}

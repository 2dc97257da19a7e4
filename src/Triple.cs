/// <summary>
/// A mutable holder of three public fields.
/// </summary>
public class Triple<A, B, C> {
	
	public A _1;
	public B _2;
	public C _3;
	
	public Triple(A first, B second, C third){
		_1 = first;
		_2 = second;
		_3 = third;
	}
}

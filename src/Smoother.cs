/*
 * Keeps the last s values in a ring buffer and averages all slots, so slots not yet filled count
 * as zero.
 */
using UnityEngine;

public class Smoother  {
	private float[] values;
	private int index;

	public Smoother( int s) {
		values = new float[s];
		index = 0;
	}
	public void Add( float v) {
		values[index] = v;
		index = (index + 1) % values.Length;
	}
	public float Average() {
		float s = 0;
		for( int i=0; i<values.Length; i++) {
			s += values[i];
		}
		s /= values.Length;
		return s;
	}
}

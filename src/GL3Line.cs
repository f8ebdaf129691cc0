/*
 * A line segment held as two endpoints; Clone copies both into a new instance.
 */
using UnityEngine;

//線分
public class GL3Line : GL3IShape {
	public Vector3 p0;
	public Vector3 p1;
		
	public GL3Line(){}

	public GL3IShape Clone(){
		return new GL3Line(){p0 = this.p0, p1 = this.p1};
	}
}

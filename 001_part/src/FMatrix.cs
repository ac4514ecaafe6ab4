using System;
using UnityEngine;

/// <summary>
/// A 2D affine matrix: a point (x, y) maps to (a*x + c*y + tx, b*x + d*y + ty).
/// </summary>
public class FMatrix
{
	public float a = 1.0f;
	public float b = 0.0f;
	public float c = 0.0f;
	public float d = 1.0f;
	public float tx = 0.0f;
	public float ty = 0.0f;

	/// <summary>Scale, then skew x by y (radians), then rotate (radians, clockwise), then move to (x, y).</summary>
	public void SetScaleThenRotate(float x, float y, float scaleX, float scaleY, float rotationInRadians, float skewXInRadians = 0.0f)
	{
		float cos = (float)Math.Cos(rotationInRadians);
		float sin = (float)Math.Sin(rotationInRadians);
		float skew = (float)Math.Tan(skewXInRadians);
		a = scaleX * cos;
		b = -scaleX * sin;
		c = scaleY * (sin + skew * cos);
		d = scaleY * (cos - skew * sin);
		tx = x;
		ty = y;
	}

	/// <summary>Sets this to first followed by second (a child's local matrix, then its parent's concatenated one).</summary>
	public void ConcatAndCopyValues(FMatrix first, FMatrix second)
	{
		float na = second.a * first.a + second.c * first.b;
		float nb = second.b * first.a + second.d * first.b;
		float nc = second.a * first.c + second.c * first.d;
		float nd = second.b * first.c + second.d * first.d;
		float ntx = second.a * first.tx + second.c * first.ty + second.tx;
		float nty = second.b * first.tx + second.d * first.ty + second.ty;
		a = na; b = nb; c = nc; d = nd; tx = ntx; ty = nty;
	}

	public void CopyValues(FMatrix other)
	{
		a = other.a; b = other.b; c = other.c; d = other.d; tx = other.tx; ty = other.ty;
	}

	/// <summary>The matrix that undoes this one (a flat matrix, of zero scale, gives the identity).</summary>
	public FMatrix GetInverse()
	{
		FMatrix inverse = new FMatrix();
		float det = a * d - b * c;
		if (det == 0.0f) return inverse;
		inverse.a = d / det;
		inverse.b = -b / det;
		inverse.c = -c / det;
		inverse.d = a / det;
		inverse.tx = (c * ty - d * tx) / det;
		inverse.ty = (b * tx - a * ty) / det;
		return inverse;
	}

	public Vector2 GetNewTransformedVector(Vector2 vector)
	{
		return new Vector2(a * vector.x + c * vector.y + tx, b * vector.x + d * vector.y + ty);
	}

	/// <summary>Writes the transformed local point, with z, into target (a vertex of a render layer).</summary>
	public void ApplyVector3FromLocalVector2(ref Vector3 target, Vector2 localVector, float z)
	{
		target.x = a * localVector.x + c * localVector.y + tx;
		target.y = b * localVector.x + d * localVector.y + ty;
		target.z = z;
	}
}

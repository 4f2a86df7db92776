using System;

public class Vector2F {

	#region Declarations

	public float X;
	public float Y;

	#endregion
	#region Constructors
	//Default constructor constructs vector with 0 values
	public Vector2F() {
		// Initialize our member variables
		X = 0f;
		Y = 0f;
	} // Vector2F

	// Constructs instance with the specific values.
	public Vector2F(float newX, float newY)	{
		// Initialize our member variables
		X = newX;
		Y = newY;
	} // Vector2F
	#endregion

	#region Returns Vector2F

	// Operators combining a scalar with a vector.

	public static Vector2F operator +(float value1, Vector2F value2)
	{
		return new Vector2F(value1 + value2.X, value1 + value2.Y);
	} // operator +

	public static Vector2F operator -(float value1, Vector2F value2)
	{
		return new Vector2F(value1 - value2.X, value1 - value2.Y);
	} // operator -

	public static Vector2F operator /(float value1, Vector2F value2)
	{
		return new Vector2F(value1 / value2.X, value1 / value2.Y);
	} // operator /

	public static Vector2F operator *(float value1, Vector2F value2)
	{
		return new Vector2F(value1 * value2.X, value1 * value2.Y);
	} // operator *



	public static Vector2F operator +(Vector2F value2, float value1)
	{
		return new Vector2F(value1 + value2.X, value1 + value2.Y);
	} // operator +

	public static Vector2F operator -(Vector2F value2, float value1)
	{
		return new Vector2F(value2.X - value1, value2.Y - value1);
	} // operator -

	public static Vector2F operator /(Vector2F value2, float value1)
	{
		return new Vector2F(value2.X / value1, value2.Y / value1);
	} // operator /

	public static Vector2F operator *(Vector2F value2, float value1)
	{
		return new Vector2F(value1 * value2.X, value1 * value2.Y);
	} // operator *


	// Operators combining two vectors.

	public static Vector2F operator +(Vector2F value1, Vector2F value2)
	{
		return new Vector2F(value1.X + value2.X,
			value1.Y + value2.Y);
	} // operator +

	public static Vector2F operator -(Vector2F value1, Vector2F value2)
	{
		return new Vector2F(value1.X - value2.X,
			value1.Y - value2.Y);
	} // operator -

	public static Vector2F operator /(Vector2F value1, Vector2F value2)
	{
		return new Vector2F(value1.X / value2.X,
			value1.Y / value2.Y);
	} // operator /

	public static Vector2F operator *(Vector2F value1, Vector2F value2)
	{
		return new Vector2F(value1.X * value2.X,
			value1.Y * value2.Y);
	} // operator *
	#endregion

	#region Methods

	/////  Per vertex dot product and reflect

	// Instance dot product - uses current value vs. value passed in.
	public float DotProduct(Vector2F a)	{
		// Dot product is equal to (X * X) + (Y * Y)
		return (X * a.X) + (Y * a.Y);
	} // DotProduct

	// Returns the normalized perpendicular of the vector from V to U
	public static Vector2F CrossProduct(ref Vector2F U, ref Vector2F V) {
		Vector2F result = new Vector2F(U.X - V.X, U.Y - V.Y);
		Vector2F result2 = new Vector2F(result.Y, -result.X);
		result2.Normalize();
		return result2;
	} // CrossProduct

	public static float DotProduct(Vector2F a, Vector2F b)
	{
		// Dot product is equal to (X * X) + (Y * Y)
		return (a.X * b.X) + (a.Y * b.Y);
	} // DotProduct

	// Calculate the length of a vector
	public static float Length(Vector2F v)
	{
		// sqrt(dot product of vector)
		return (float)Math.Sqrt(DotProduct(v, v));
	} // Length

	// Calculate distance between two points
	public static float Length(Vector2F a, Vector2F b)
	{
		// sqrt(dot product of vector)
		Vector2F temp = a - b;
		return (float)Math.Sqrt(DotProduct(temp, temp));
	} // Length

	// Reflect a vector based on a vertex and a normal.
	public static Vector2F Reflect(Vector2F I, Vector2F N) {
		// D = I - 2 * (N DOT I) * N
		return I - N * N.DotProduct(I) * 2;
	} // Reflect

	// Normalize vector by dividing by its length
	public void Normalize() {
		// Cache the length of this vector.
		float fLen = Length(this);

		// Divide through by the total length.
		X /= fLen;
		Y /= fLen;
	} // Normalize

	#endregion

} // Vector2F

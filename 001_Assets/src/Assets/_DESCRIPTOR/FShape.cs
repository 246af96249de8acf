/*
 * Provides 2D shapes that share a centre and can test whether they overlap another shape. The base
 * class holds static overlap tests for each pair of rectangle, circle and point. A concrete
 * shape's Collide checks the runtime type of the other shape and passes both to the matching test.
 * ClosestPoint clamps a position onto the shape, and the default FlockingPoint simply reuses it.
 */
using UnityEngine;

public abstract class FShape
{
	public Vector2 centre;

	public FShape() {}
	public FShape(Vector2 centre)
	{
		this.centre = centre;
	}

	public abstract bool Collide(FShape other);
	public abstract Vector2 ClosestPoint(Vector2 p);
	public abstract bool Contains(FShape other);
	/// <summary>
	/// The default ignores subdivisions and random and returns ClosestPoint; a subclass can
	/// override it to spread results out.
	/// </summary>
	public virtual Vector2 FlockingPoint(Vector2 p, int subdivisions, int random)
	{
		// can't go anywhere except straight to the closest place
		return ClosestPoint(p);
	}
	
	/// <summary>
	/// This is an axis-aligned separation test, with topLeft treated as the smaller corner on both
	/// axes. Because it uses &lt;=, boxes that only share an edge do not collide: if a spans x 0..2
	/// and b spans x 2..4, then aBottomRight.x (2) &lt;= bTopLeft.x (2) gives false.
	/// </summary>
	protected static bool Collide_Rect_Rect(FShape_Rect a, FShape_Rect b)
	{
		Vector2 aTopLeft = a.topLeft;
		Vector2 aBottomRight = a.bottomRight;
		Vector2 bTopLeft = b.topLeft;
		Vector2 bBottomRight = b.bottomRight;

		if (bBottomRight.x <= aTopLeft.x ||
			bBottomRight.y <= aTopLeft.y ||
			aBottomRight.x <= bTopLeft.x ||
			aBottomRight.y <= bTopLeft.y)
			return false;

		return true;
	}
	
	/// <summary>
	/// The bounds are inclusive, so a point lying exactly on an edge counts as inside, unlike the
	/// edge case in the rect-rect test.
	/// </summary>
	protected static bool Collide_Rect_Point(FShape_Rect r, FShape_Point p)
	{
		Vector2 topLeft = r.topLeft;
		Vector2 bottomRight = r.bottomRight;

		if (p.centre.x < topLeft.x ||
		    p.centre.y < topLeft.y ||
		    p.centre.x > bottomRight.x ||
		    p.centre.y > bottomRight.y)
			return false;

		return true;
	}
	

	protected static bool Collide_Rect_Circle(FShape_Rect rect, FShape_Circle circle)
	{
		// Abs folds the circle into one quadrant around the rect's centre, so one set of checks
		// covers all four sides and corners.
		Vector2 centreDelta = new Vector2(DE.Abs(circle.centre.x - rect.centre.x),DE.Abs(circle.centre.y - rect.centre.y));
		
		// If the circle's centre is farther than half the size plus the radius on either axis, it
		// cannot reach the rect.
		if (centreDelta.x > (rect.size.x / 2 + circle.radius)) { return false; }
		if (centreDelta.y > (rect.size.y / 2 + circle.radius)) { return false; }
		
		// Once the centre lies within the half-width or half-height band, the circle overlaps a
		// face rather than a corner.
		if (centreDelta.x <= (rect.size.x / 2)) { return true; }
		if (centreDelta.y <= (rect.size.y / 2)) { return true; }
		
		// Otherwise the nearest rect point is a corner. For a 2x2 rect at the origin and a
		// radius-1 circle at (1.6,1.6), the offset is (0.6,0.6), giving 0.72 <= 1, so they
		// collide.
		float cornerDistance_x = centreDelta.x - rect.size.x / 2;
		float cornerDistance_y = centreDelta.y - rect.size.y / 2;
		
		float cornerDistance_sq = cornerDistance_x * cornerDistance_x +
			cornerDistance_y * cornerDistance_y;
		
		return (cornerDistance_sq <= circle.radius * circle.radius);
	}
	
	protected static bool Collide_Circle_Circle(FShape_Circle a, FShape_Circle b)
	{
		// Comparing squared lengths avoids a square root, and circles that only touch still count
		// as colliding.
		float distanceSquared = (a.centre - b.centre).sqrMagnitude;
		float minDistance = a.radius + b.radius;

		if (distanceSquared <= minDistance * minDistance)
		{
			return true;
		}
		
		return false;
	}
	
	protected static bool Collide_Circle_Point(FShape_Circle a, FShape_Point b)
	{
		float distanceSquared = (a.centre - b.centre).sqrMagnitude;
		float minDistance = a.radius;

		if (distanceSquared <= minDistance * minDistance)
		{
			return true;
		}
		
		return false;
	}

	protected static bool Collide_Point_Point(FShape_Point a, FShape_Point b)
	{
		float distance = (a.centre - b.centre).sqrMagnitude;
		
		// Points match when the squared distance is below 0.0001, that is, when they are less than
		// 0.01 apart.
		if (distance < 0.0001f)
		{
			return true;
		}
		
		return false;
	}
}

public class FShape_Circle : FShape
{
	public float radius;

	public FShape_Circle() {}
	public FShape_Circle(float radius)
	{
		this.radius = radius;
	}
	public FShape_Circle(Vector2 pos, float radius) : base(pos)
	{
		this.radius = radius;
	}

	public override bool Collide(FShape other)
	{
		if (other is FShape_Circle)
		{
			return FShape_Circle.Collide_Circle_Circle(this, other as FShape_Circle);
		}
		else if (other is FShape_Point)
		{
			return FShape.Collide_Circle_Point(this, other as FShape_Point);
		}
		else if (other is FShape_Rect)
		{
			// The argument order is swapped because the shared test takes the rect first.
			return FShape.Collide_Rect_Circle(other as FShape_Rect, this);
		}


		// A pair type with no matching branch is logged and treated as not colliding.
		DEDebug.LogError("Could not process collision of " + this + " " + other);


		return false;
	}

	public override Vector2 ClosestPoint(Vector2 p)
	{
		Vector2 delta = p - centre;
		
		// A point inside or on the circle is returned unchanged; otherwise it is projected onto
		// the rim. With centre (0,0), radius 2 and p (3,4), the direction is (0.6,0.8), giving
		// (1.2,1.6).
		if ( delta.sqrMagnitude <= radius * radius )
		{
			return p;
		}
		else
		{
			Vector2 dir = (p - centre).normalized;
			dir *= radius;
			return centre + dir;
		}
	}

	public override bool Contains(FShape other)
	{
		DEDebug.LogError("FShape_Circle.Contains() not implemented");

		return false;
	}
}

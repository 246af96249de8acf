/*
 * Implements an axis-aligned rectangle stored as a centre plus a full size, with y growing
 * downward, so topLeft has the smaller coordinates. The corner properties are derived from centre
 * and size on every read, and the topLeft and bottomRight setters rewrite both fields while
 * keeping the opposite corner fixed. AddPoint and GrowToFit grow the box through those setters.
 * The class also finds closest and boundary points, tests containment and collision against
 * circles, points and rectangles, and round-trips through a "centre/size" string.
 */
using UnityEngine;
using System;

public class FShape_Rect : FShape
{
	/// <summary>
	/// Full width and height, not half extents; the corner getters halve it.
	/// </summary>
	public Vector2 size;

	public FShape_Rect()
	{
	}
	
	public FShape_Rect(Vector2 size)
	{
		this.size = size;
	}
	
	public FShape_Rect(Vector2 pos, Vector2 size) : base(pos)
	{
		this.size = size;
	}
	
	#region Calculated properties
	
	public Vector2 topLeft
	{
		get { return centre - size / 2; }
		// Keeps bottomRight where it is: for centre (0,0) and size (4,2), setting topLeft to
		// (-3,-1) gives size (5,2) and centre (-0.5,0).
		set
		{
			Vector2 o = bottomRight;
			size = o - value;
			centre = value + size * 0.5f;
		}
	}
	
	public Vector2 bottomRight
	{
		get { return centre + size / 2; }
		// Mirror of the topLeft setter, so topLeft stays put and only the far corner moves.
		set
		{
			Vector2 o = topLeft;
			size = value - o;
			centre = o + size * 0.5f;
		}
	}
	
	public Vector2 topRight
	{
		// With y growing downward, the top edge is bottomRight.y minus the height.
		get { return bottomRight + new Vector2(0, -size.y); }
	}
	
	public Vector2 bottomLeft
	{
		get { return topLeft + new Vector2(0, size.y); }
	}
	
	/// <summary>
	/// Builds a new instance on every read, so callers may change the result without touching any
	/// shared value.
	/// </summary>
	public static FShape_Rect zero
	{
		get { return new FShape_Rect(Vector2.zero, Vector2.zero); }
	}
	
	#endregion
	
	#region Static convenience methods
	
	/// <summary>
	/// Returns a fresh axis-aligned box around the shape: a copy for a rectangle, a square of side
	/// 2r for a circle of radius r, and a zero-size box for a point; any other type logs and gives
	/// null.
	/// </summary>
	public static FShape_Rect CreateBoundingRect(FShape shape)
	{
		FShape_Rect rect = shape as FShape_Rect;
		if (rect != null)
			return new FShape_Rect(rect.centre, rect.size);
		
		FShape_Circle circle = shape as FShape_Circle;
		if (circle != null)
			return new FShape_Rect(circle.centre, new Vector2(circle.radius * 2, circle.radius * 2));
		
		FShape_Point point = shape as FShape_Point;
		if (point != null)
			return new FShape_Rect(point.centre, Vector2.zero);
		
		DEDebug.LogError("Unhandled shape: " + shape);
		return null;
	}
	
	#endregion
	
	#region FShape overrides
	
	/// <summary>
	/// Clamps p into the box one axis at a time, choosing among three x bands and three y bands.
	/// For centre (0,0) and size (4,2), tl is (-2,-1); p=(5,0) lies right of the box with y inside,
	/// so the result is (2,0). Points inside come back unchanged.
	/// </summary>
	public override Vector2 ClosestPoint(Vector2 p)
	{
		Vector2 tl = topLeft;
		
		if (p.x <= tl.x)
		{
			if (p.y <= tl.y)
				return tl;
			
			if (p.y >= tl.y + size.y)
				return new Vector2(tl.x, tl.y + size.y);
			
			return new Vector2(tl.x, p.y);
		}
		
		if (p.x >= tl.x && p.x <= tl.x + size.x)
		{
			if (p.y <= tl.y)
				return new Vector2(p.x, tl.y);
			
			if (p.y >= tl.y + size.y)
				return new Vector2(p.x, tl.y + size.y);
			
			return p;
		}
		
		if (p.y <= tl.y)
			return new Vector2(tl.x + size.x, tl.y);
		
		if (p.y >= tl.y + size.y)
			return tl + size;
		
		return new Vector2(tl.x + size.x, p.y);
	}
	
	/// <summary>
	/// Picks a point on the edges that face p, at one of subdivisions+1 evenly spaced stops chosen
	/// by random % (subdivisions+1). When p is above or below the box, the stop lies on the top or
	/// bottom edge. When p is level with it, the stop lies on the right or left edge. In a corner
	/// region the walk covers width plus height. For width 4, height 2, subdivisions 3 and random
	/// 5: total 6, step 2, stop 2, walk 4, which equals the width, so the result is topLeft+(4,0).
	/// </summary>
	public override Vector2 FlockingPoint(Vector2 p, int subdivisions, int random)
	{
		Vector2 tl = topLeft;
		Vector2 br = bottomRight;
		
		if (p.x >= br.x)
		{
			if (p.y < tl.y)
			{
				float totalLength = (br.x - tl.x) + (br.y - tl.y);
				// Once the walk exceeds the width, the remainder is measured down the vertical
				// edge from the corner named below.
				float walkLength = (totalLength / subdivisions) * ((float) (random % (subdivisions + 1)));
				if (walkLength <= br.x - tl.x)
					return this.topLeft + new Vector2(walkLength, 0);
				walkLength -= br.x - tl.x;
				return this.topRight + new Vector2(0, walkLength);
			}
			else if (tl.y <= p.y && p.y <= br.y)
			{
				return this.topRight + new Vector2(0, ((br.y - tl.y) / subdivisions) * ((float) (random % (subdivisions + 1))));
			}
			else
			{
				float totalLength = (br.x - tl.x) + (br.y - tl.y);
				float walkLength = (totalLength / subdivisions) * ((float) (random % (subdivisions + 1)));
				if (walkLength <= br.x - tl.x)
					return this.bottomLeft + new Vector2(walkLength, 0);
				walkLength -= br.x - tl.x;
				return this.topRight + new Vector2(0, walkLength);
			}
		}
		else if (tl.x <= p.x && p.x < br.x)
		{
			if (p.y < centre.y)
				return this.topLeft + new Vector2(((br.x - tl.x) / subdivisions) * (random % (subdivisions + 1)), 0);
			else
				return this.bottomLeft + new Vector2(((br.x - tl.x) / subdivisions) * (random % (subdivisions + 1)), 0);
		}
		else
		{
			if (p.y < tl.y)
			{
				float totalLength = (br.x - tl.x) + (br.y - tl.y);
				float walkLength = (totalLength / subdivisions) * ((float) (random % (subdivisions + 1)));
				if (walkLength <= br.x - tl.x)
					return this.topLeft + new Vector2(walkLength, 0);
				walkLength -= br.x - tl.x;
				return this.topLeft + new Vector2(0, walkLength);
			}
			else if (tl.y <= p.y && p.y <= br.y)
			{
				return this.topLeft + new Vector2(0, ((br.y - tl.y) / subdivisions) * ((float) (random % (subdivisions + 1))));
			}
			else
			{
				float totalLength = (br.x - tl.x) + (br.y - tl.y);
				float walkLength = (totalLength / subdivisions) * ((float) (random % (subdivisions + 1)));
				if (walkLength <= br.x - tl.x)
					return this.bottomLeft + new Vector2(walkLength, 0);
				walkLength -= br.x - tl.x;
				return this.topLeft + new Vector2(0, walkLength);
			}
		}
	}
	
	#endregion
	
	#region Parsing from/to string
	
	public override string ToString()
	{
		return centre.ToString() + "/" + size.ToString();
	}
	
	/// <summary>
	/// Reads the two halves as the constructor's position and size, matching what ToString writes.
	/// On failure it logs and sets r to a zero box, so r is never null.
	/// </summary>
	public static bool TryParse(string s, out FShape_Rect r)
	{
		if (s != null)
		{
			string[] split = s.Split('/');
			
			Vector2 topLeft;
			Vector2 bottomRight;
			if (split.Length == 2 && DEMath.TryParse(split[0], out topLeft) && DEMath.TryParse(split[1], out bottomRight))
			{
				r = new FShape_Rect(topLeft, bottomRight);
				return true;
			}
		}
		
		DEDebug.LogError("Unable to parse FRect");
		r = zero;
		return false;
	}
	
	#endregion
	
	#region Collisions
	
	public override bool Collide(FShape other)
	{
		if (other is FShape_Circle)
			return Collide_Rect_Circle(this, other as FShape_Circle);
		
		if (other is FShape_Point)
			return Collide_Rect_Point(this, other as FShape_Point);
		
		if (other is FShape_Rect)
			return Collide_Rect_Rect(this, other as FShape_Rect);
		
		DEDebug.LogError("Could not process collision of " + this + " " + other);
		return false;
	}
	
	#endregion
	
	/// <summary>
	/// Rectangles must lie fully inside, with shared edges allowed; points use ContainsPoint; other
	/// shapes log an error and give false.
	/// </summary>
	public override bool Contains(FShape other)
	{
		FShape_Rect otherRect = other as FShape_Rect;
		if (otherRect != null)
		{
			Vector2 otherTopLeft = otherRect.topLeft;
			Vector2 otherBottomRight = otherRect.bottomRight;
			
			Vector2 topLeft = this.topLeft;
			Vector2 bottomRight = this.bottomRight;

			return otherTopLeft.x >= topLeft.x && otherTopLeft.y >= topLeft.y && otherBottomRight.x <= bottomRight.x && otherBottomRight.y <= bottomRight.y;
		}
		
		FShape_Point point = other as FShape_Point;
		if (point != null)
		{
			return ContainsPoint(point.centre);
		}
		
		DEDebug.LogError("FShape_Rect.Contains not implemented for shape " + other);
		return false;
	}
	
	/// <summary>
	/// Bounds are inclusive, so a point on any edge or corner counts as inside.
	/// </summary>
	public bool ContainsPoint(Vector2 point)
	{
		Vector2 topLeft = this.topLeft;
		Vector2 bottomRight = this.bottomRight;
		
		return point.x >= topLeft.x && point.x <= bottomRight.x && point.y >= topLeft.y && point.y <= bottomRight.y;
	}
	
	/// <summary>
	/// Maps f from 0 to 1 onto the perimeter clockwise from topLeft, a quarter per edge. Values
	/// outside that range are clamped first. For example, f=0.375 is halfway down the right edge.
	/// </summary>
	public Vector2 ClockwiseEdgePosition(float f)
	{
		if (f < 0)
			f = 0;
		if (f > 1)
			f = 1;
		
		// top
		if (f < .25f)
		{
			return topLeft + (topRight - topLeft) * (f * 4);
		}
		else if (f < .5f)
		{
			return topRight + (bottomRight - topRight) * (f - 0.25f) * 4;
		}
		else if (f < .75f)
		{
			return bottomRight + (bottomLeft - bottomRight) * (f - 0.5f) * 4;
		}
		else
		{
			return bottomLeft + (topLeft - bottomLeft) * (f - 0.75f) * 4;
		}
	}
	
	/// <summary>
	/// Adding the other box's two extreme corners is enough to enclose it, because the result stays
	/// axis-aligned.
	/// </summary>
	public void GrowToFit(FShape_Rect other)
	{
		AddPoint(other.topLeft);
		AddPoint(other.bottomRight);
	}
	
	/// <summary>
	/// Each check moves one coordinate of one corner through the setters, which keep the opposite
	/// corner fixed. A point already inside changes nothing.
	/// </summary>
	public void AddPoint(Vector2 p)
	{
		if (p.x > bottomRight.x)
			bottomRight += new Vector2(p.x - bottomRight.x, 0);
		
		if (p.y > bottomRight.y)
			bottomRight += new Vector2(0, p.y - bottomRight.y);
		
		if (p.x < topLeft.x)
			topLeft += new Vector2(p.x - topLeft.x, 0);
		
		if (p.y < topLeft.y)
			topLeft += new Vector2(0, p.y - topLeft.y);
	}
}

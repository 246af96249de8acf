/*
 * Plays one SpriteAnimData: it picks a frame list by animation name and facing, and advances
 * through the list on each Update call. SetAnim builds a name from the animation and a direction
 * suffix. When sprites are missing, it falls back to mirrored east-side sprites, which sets
 * enableAnimFlipping, or to a neighbouring facing. Update counts calls against each frame's
 * duration, fires the frame's audio clip through a static callback when the frame begins, and
 * reads "loop(x,n)" and "random_next_frame" tags before moving on. ComputeFacing and
 * FacingToSuffix turn a direction into the suffix used by the sprite names.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Priralin;

public class SpriteAnimPlayer
{
	[NonSerialized]
	private SpriteAnimData _data;
	
	/// <summary>
	/// Index into currentAnim; it is reset to 0 whenever _SetAnim accepts a new animation.
	/// </summary>
	private int currentFrame;
	private List<UISprite> currentAnim;
	private Facing _currentAnimFacing;
	private string _currentAnimName;
	private bool _loopAnim;
	
	/// <summary>
	/// Update calls spent on the current frame; when it is 0, a frame has just started, which
	/// ProcessAudioEvents relies on.
	/// </summary>
	private int updateCount;

	/// <summary>
	/// State for a "loop(x,n)" tag: -1 in innerLoopTotal means the tag has not been parsed since
	/// the last SetAnim.
	/// </summary>
	private int innerLoopCount;
	private int innerLoopTotal = -1;
	private int innerLoopToFrame = -1;
	
	private DERandom _random;

	public delegate int PlayAudioClipCallback(string audioClipId, DEObject owner);
	/// <summary>
	/// Static, so one callback serves every player; when it is null, frame audio is silently
	/// skipped.
	/// </summary>
	public static PlayAudioClipCallback playAudioClipFunc;
	
	/// <summary>
	/// When true, west-side facings reuse the east-side sprites and flipHorizontally reports true.
	/// SetAnim may also turn it on by itself.
	/// </summary>
	public bool enableAnimFlipping;
	public bool onlyPerpendicularFacings;

	/// <summary>
	/// Number of Update calls a frame lasts when its sprite gives a duration of 0 or no animation
	/// is set.
	/// </summary>
	public const int defaultDurationFrames = 4;
	
	private SpriteAnimPlayer(SpriteAnimData data)
	{
		this._data = data;
	}
	
	private DERandom random
	{
		get
		{
			if (_random == null)
				_random = new DERandom();
			return _random;
		}
	}
	
	public SpriteAnimData data
	{
		get { return _data; }
	}
	
	public bool isAnimLooping
	{
		get { return _loopAnim; }
	}
	
	public Facing currentAnimFacing
	{
		get { return _currentAnimFacing; }
	}
	
	public string currentAnimName
	{
		get { return _currentAnimName; }
	}
	
	public bool flipHorizontally
	{
		// True only while flipping is on and the current facing is one of the three west-side
		// values.
		get { return enableAnimFlipping && (currentAnimFacing == Facing.West || currentAnimFacing == Facing.NorthWest || currentAnimFacing == Facing.SouthWest); }
	}
	
	public bool SetAnim(string animName, Vector2 facingDirection)
	{
		return SetAnim(animName, facingDirection, true);
	}
	
	public bool SetAnim(string animName, Vector2 facingDirection, bool loop)
	{
		// A zero-length direction gives no facing, so the plain animation name with no suffix is
		// used.
		if (facingDirection.sqrMagnitude > 0.0f)
		{
			Facing f = ComputeFacing(facingDirection);
			return SetAnim(animName, f, loop);
		}
		
		return SetAnim(animName, loop);
	}
	
	public bool SetAnim(string animName, Facing animFacing, bool loop)
	{
		if (animName == null || animName.Length <= 0)
			return false;
		
		string fullAnimName = animName + FacingToSuffix(animFacing);
			
		// If the west-side sprites are missing, this retries with flipping on, which maps the
		// suffix to the east-side name. The flag stays on only if that mirrored animation exists.
		if (!this.enableAnimFlipping)
		{
			if (animFacing == Facing.SouthWest || animFacing == Facing.West || animFacing == Facing.NorthWest)
			{
				if (this._data.GetAnim(fullAnimName) == null)
				{
					this.enableAnimFlipping = true;
					fullAnimName = animName + FacingToSuffix(animFacing);
					if (this._data.GetAnim(fullAnimName) == null)
					{
						this.enableAnimFlipping = false;
					}
				}
			}
		}
		
		if (_SetAnim(animName, fullAnimName, animFacing, loop))
			return true;
		
		// When nothing is set for the requested facing, each cardinal facing is retried once with
		// its clockwise neighbour, for example North becomes NorthEast. Diagonal facings get no
		// retry.
		if (animFacing == Facing.North)
		{
			animFacing = Facing.NorthEast;
		}
		else if (animFacing == Facing.East)
		{
			animFacing = Facing.SouthEast;
		}
		else if (animFacing == Facing.South)
		{
			animFacing = Facing.SouthWest;
		}
		else if (animFacing == Facing.West)
		{
			animFacing = Facing.NorthWest;
		}
		else
		{
			animFacing = Facing.None;
		}
		
		if (animFacing != Facing.None)
		{
			fullAnimName = animName + FacingToSuffix(animFacing);
			if (_SetAnim(animName, fullAnimName, animFacing, loop))
				return true;
		}
		
		return false;
	}
	
	public bool SetAnim(string animName)
	{
		return _SetAnim(animName, animName, Facing.None, true);
	}
	
	public bool SetAnim(string animName, bool looping)
	{
		return _SetAnim(animName, animName, Facing.None, looping);
	}
	
	private bool _SetAnim(string animName, string animNameWithSuffix, Facing animFacing, bool loop)
	{
		List<UISprite> newAnim = _data.GetAnim(animNameWithSuffix);
		// Also returns false when the same list, facing and loop flag are already set, leaving the
		// frame counters untouched; false does not always mean the animation is missing.
		if (newAnim != null && (newAnim != currentAnim || currentAnimFacing != animFacing || isAnimLooping != loop))
		{
			currentFrame = 0;
			updateCount = 0;
			innerLoopCount = 0;
			innerLoopTotal = -1;
			innerLoopToFrame = -1;
			currentAnim = newAnim;
			_loopAnim = loop;
			_currentAnimFacing = animFacing;
			_currentAnimName = animName;
			return true;
		}
		
		return false;
	}
	
	public List<UISprite> GetAnim()
	{
		return currentAnim;
	}
	
	public bool HasAnim(string animName)
	{
		List<UISprite> l = _data.GetAnim(animName);
		return l != null;
	}
	
	public void UpdateFacing(Vector2 direction)
	{
		Facing f = ComputeFacing(direction);
		if (f != currentAnimFacing)
		{
			// SetAnim resets the frame to 0, so the old index is put back to keep the animation in
			// step across a facing change.
			int oldFrame = currentFrame;
			if (SetAnim(currentAnimName, direction, this._loopAnim))
			{
				if (oldFrame < GetCurrentAnimTotalFrames())
					currentFrame = oldFrame;
				else
				{
					DEDebug.LogWarning(data.baseName + "." + currentAnimName + " has inconsistent frame counts.");
					currentFrame = 0;
				}
			}
		}
	}
	
	public void SetFrameNumber(int frameNumber)
	{
		if (GetCurrentAnimTotalFrames() > frameNumber)
			currentFrame = frameNumber;
		else
			DEDebug.LogError("Invalid frame number: " + frameNumber);
	}
	
	public void Update(DEObject owner)
	{
		// Frame timing is counted in Update calls: a sprite with durationFrames 3 stays for three
		// calls, and 0 means the default of 4.
		int durationFrames = defaultDurationFrames;
		
		if (currentAnim != null)
			durationFrames = currentAnim[currentFrame].durationFrames;
		
		if (durationFrames == 0)
			durationFrames = defaultDurationFrames;
		
		// Runs before the counter is incremented, so audio fires on the first Update of each
		// frame.
		ProcessAudioEvents(owner);

		++updateCount;
		if (updateCount >= durationFrames)
		{
			updateCount = 0;
			
			UISprite uiSprite = GetCurrentFrame();
			if (uiSprite != null && uiSprite.tags != null && uiSprite.tags.Length > 0)
			{
				// tags
				// loop(x, n) loops n times every frame up to the next frame x
				if (uiSprite.tags.Contains("loop"))
				{
					// The tag is parsed only once per animation run. For "loop(2,3)" on frame 5,
					// each finish of frame 5 jumps back to frame 2 until innerLoopCount passes 3,
					// so frames 2 to 5 play three extra times before frame 6. NextFrame clears
					// only the count when the animation wraps.
					if (innerLoopTotal == -1)
					{
						string s = uiSprite.tags;
						int opParen = s.IndexOf('(');
						int clParen = s.IndexOf(')');
						string[] values = s.Substring(opParen+1, clParen-opParen-1).Split(',');
						Int32.TryParse(values[0], out innerLoopToFrame);
						Int32.TryParse(values[1], out innerLoopTotal);
					}
					
					++innerLoopCount;
					
					if (innerLoopCount <= innerLoopTotal)
					{
						// don't go to next frame
						SetFrameNumber(innerLoopToFrame);
						return;
					}
				}
				
				if (uiSprite.tags.Contains("random_next_frame"))
				{
					// Adds a random amount to the current index, makes it non-negative, and wraps
					// it into range, so the jump target may be any frame, including the current
					// one.
					int nfn = currentFrame + (int) random.nextUint;
					if (nfn < 0)
						nfn = -nfn;
					nfn = nfn % GetCurrentAnimTotalFrames();
					currentFrame = nfn;
					return;
				}
			}
			
			NextFrame();
		}
	}
	
	private void ProcessAudioEvents(DEObject owner)
	{
		if (updateCount == 0)
		{
			UISprite uiSprite = GetCurrentFrame();
			if (uiSprite != null && uiSprite.audioClipId != null && uiSprite.audioClipId.Length > 0)
			{
				if (playAudioClipFunc != null)
				{
					playAudioClipFunc(uiSprite.audioClipId, owner);
				}
			}
		}
	}
	
	public void NextFrame()
	{
		if (currentAnim != null)
		{
			int total = currentAnim.Count;
			// At the last frame, a looping animation wraps to 0; a non-looping one stays on the
			// last frame.
			if (currentFrame + 1 < total)
			{
				++currentFrame;
			}
			else if (_loopAnim)
			{
				currentFrame = 0;
				innerLoopCount = 0;
			}
		}
	}
	
	public void PreviousFrame()
	{
		if (currentAnim != null)
		{
			// Wraps to the last frame whether or not the animation loops.
			--currentFrame;
			if (currentFrame < 0)
				currentFrame = currentAnim.Count - 1;
		}
	}
	
	public bool isInLastFrame
	{
		get
		{
			if (currentAnim != null)
			{
				int total = currentAnim.Count;
				return currentFrame == total - 1;
			}
			return false;
		}
	}
	
	public int GetCurrentFrameNumber()
	{
		return currentFrame;
	}
	
	public int GetCurrentAnimTotalFrames()
	{
		if (currentAnim != null)
		{
			return currentAnim.Count;
		}
		return 0;
	}
	
	public UISprite GetCurrentAnimFrameByIndex(int index)
	{
		if (currentAnim != null && index<currentAnim.Count)
		{
			return currentAnim[index];
		}
		return null;
	}
	
	public UISprite GetCurrentFrame()
	{
		if (currentAnim != null && currentFrame < currentAnim.Count)
		{
			return currentAnim[currentFrame];
		}
		return null;
	}
	
	public static SpriteAnimPlayer Create(string atlasPath, string baseName)
	{
		SpriteAnimData data = SpriteAnimData.GetCached(atlasPath, baseName);
		if (data != null)
		{
			return new SpriteAnimPlayer(data);
		}
		return null;
	}
	
	public static SpriteAnimPlayer CreateUncached(UITextureAtlas atlas, string baseName)
	{
		SpriteAnimData data = SpriteAnimData.CreateUncached(atlas, baseName);
		if (data != null)
		{
			return new SpriteAnimPlayer(data);
		}
		return null;
	}
	
	public Facing ComputeFacing(Vector2 direction)
	{
		// A direction near zero length has no facing.
		if (direction.sqrMagnitude < 0.0000001f)
			return Facing.None;
		
		// Atan2 gives an angle in (-180, 180] degrees measured from +x toward +y; the steps below
		// bring it into [0, 360).
		float angledeg = (float) (Math.Atan2(direction.y, direction.x) * (180.0/Math.PI));
		while (angledeg > 360)
			angledeg -= 360;
		while (angledeg < -360)
			angledeg += 360;
		
		if (angledeg < 0)
			angledeg = 360 + angledeg;
		
		// Eight 45-degree sectors centred on multiples of 45 degrees. For example, +x (0 degrees)
		// maps to NorthEast and +y (90 degrees) to SouthEast.
		if (!onlyPerpendicularFacings)
		{
			if (angledeg <= 22.5f || angledeg >= 337.5f)
			{
				return Facing.NorthEast;
			} 
			else if (angledeg > 22.5f && angledeg <= 67.5f)
			{
				return Facing.East;
			}
			else if (angledeg > 67.5f && angledeg <= 112.5f)
			{
				return Facing.SouthEast;
			}
			else if (angledeg > 112.5f && angledeg <= 157.5f)
			{
				return Facing.South;
			}
			else if (angledeg > 157.5f && angledeg <= 202.5f)
			{
				return Facing.SouthWest;
			}
			else if (angledeg > 202.5f && angledeg <= 247.5f)
			{
				return Facing.West;
			}
			else if (angledeg > 247.5f && angledeg <= 292.5f)
			{
				return Facing.NorthWest;
			}
			else if (angledeg > 292.5f && angledeg <= 337.5f)
			{
				return Facing.North;
			}
		}
		else
		{
			// Four 90-degree quadrants, each mapped to a diagonal facing; this covers every angle
			// in [0, 360).
			if (angledeg <= 45f || angledeg >= 315f)
			{
				return Facing.NorthEast;
			} 
			else if (angledeg > 45f && angledeg <= 135f)
			{
				return Facing.SouthEast;
			}
			else if (angledeg > 135f && angledeg <= 225f)
			{
				return Facing.SouthWest;
			}
			else if (angledeg > 225f && angledeg <= 315.5f)
			{
				return Facing.NorthWest;
			}
		}
		
		return Facing.None;
	}
	
	public string FacingToSuffix(Facing f)
	{
		string suffix = null;
		switch (f)
		{
			case Facing.North:
			suffix = "_n";
			break;
			case Facing.South:
			suffix = "_s";
			break;
			case Facing.NorthEast:
			suffix = "_ne";
			break;
			case Facing.East:
			suffix = "_e";
			break;
			case Facing.SouthEast:
			suffix = "_se";
			break;
			case Facing.SouthWest:
			// With flipping on, west-side facings borrow the mirrored east-side suffix. None and
			// any other value fall to "_se".
			suffix = (enableAnimFlipping ? "_se" : "_sw");
			break;
			case Facing.West:
			suffix = (enableAnimFlipping ? "_e" : "_w");
			break;
			case Facing.NorthWest:
			suffix = (enableAnimFlipping ? "_ne" : "_nw");
			break;
			default:
			suffix = "_se";
			break;
		}
		
		return suffix;
	}
	
	public string ComputeFacingSuffix(Vector2 direction)
	{
		return FacingToSuffix(ComputeFacing(direction));
	}
	
	public bool Get3DPointFromCurrentFrame(string id, ref Vector3 outPoint)
	{
		UISprite uiSprite = GetCurrentFrame();
		if (uiSprite != null)
		{
			if (uiSprite.geometryData != null)
			{
				if (uiSprite.geometryData.pointCount > 0)
				{
					UISprite3DPoint outpoint = uiSprite.geometryData.GetPointById(id);
					if (outpoint != null)
					{
						outPoint = outpoint.Get();
						// For a flipped frame, the point's x and y are swapped and both are
						// negated.
						if (flipHorizontally)
						{
							float oldX = outPoint.x;
							float oldY = outPoint.y;
							outPoint.x = -oldY;
							outPoint.y = -oldX;
						}
						return true;
					}
				}
			}
		}
		
		return false;
	}
}

/// <summary>
/// Base class for a small progress bar drawn above a map object. Subclasses decide in Update when
/// to call CreateBar and DestroyBar and feed a 0–1 value to SetProgress. The bar control is the
/// shared state: null means hidden, and Shutdown and Reposition tear it down. The static helpers
/// size and colour any bar sprite and are also usable outside this class.
/// </summary>
public class RenderObject_ProgressBar : RenderObject
{
	protected Priralin.UIControl_Container bar;

	/// <summary>
	/// -1 is outside 0–1, so the first SetProgress after creation always updates the inner bar.
	/// </summary>
	private float currentValue = -1f;

	protected RenderObject_ProgressBar(DEObject obj)
		: base(obj)
	{
	}

	protected void CreateBar()
	{
		if (bar != null)
		{
			return;
		}
		bar = Priralin.UISystem.CreateControl<Priralin.UIControl_Container>("progressBarDrawCall");
		if (bar != null)
		{
			UpdatePositionAndZOffset();
			currentValue = -1f;
			Map.mapRoot.Add(bar);
		}
	}

	public bool IsVisible()
	{
		return bar != null;
	}

	protected void DestroyBar()
	{
		if (bar != null)
		{
			if (bar.parent != null)
			{
				bar.parent.Remove(bar, true);
			}
			bar = null;
		}
	}

	protected void UpdatePositionAndZOffset()
	{
		if (bar != null)
		{
			UnityEngine.Vector2 barUiPos = Map.MapToUI(deObject.position3D);
			// Units get the bar a full object height above their position; other objects get it
			// half their height above.
			if (deObject is DEObject_Unit)
			{
				barUiPos.y -= deObject.outerBounds.size.y * (float)Map.tileHeightPixels;
			}
			else
			{
				barUiPos.y -= deObject.outerBounds.size.y * (float)Map.tileHeightPixels / 2f;
			}
			// Uses the larger screen dimension. On 1920x1080 the bar shifts left by 1920 × 0.06 /
			// 2 = 57.6 pixels.
			float screenSize = ((UnityEngine.Screen.height <= UnityEngine.Screen.width) ? UnityEngine.Screen.width : UnityEngine.Screen.height);
			barUiPos.x -= screenSize * 0.06f / 2f;
			bar.MakeInfoUnique().size = "7%sl, 1.8%sl";
			// Units set only position, not the info offset.
			if (!(deObject is DEObject_Unit))
			{
				bar.info.offset = barUiPos.x + "," + barUiPos.y;
			}
			bar.info.zOffset = RenderZOffsets.PROGRESS_BARS;
			bar.DrawCallChanged();
			bar.position = barUiPos;
		}
	}

	protected void SetProgress(float progress, bool hideWhenFull)
	{
		progress = UnityEngine.Mathf.Clamp01(progress);
		// Changes of 0.015 or less are ignored to avoid rebuilding the sprite for tiny steps.
		if (!(UnityEngine.Mathf.Abs(currentValue - progress) <= 0.015f))
		{
			Priralin.UIControl_Sprite innerBar = bar.FindControl<Priralin.UIControl_Sprite>("progressBar_inner", recursive: true);
			// With hideWhenFull, a value of 1 is not applied, so the inner bar keeps its last
			// width.
			if (innerBar != null && (!hideWhenFull || !(progress >= 1f)))
			{
				SetProgressBarProgress(progress, innerBar);
				currentValue = progress;
			}
		}
	}

	public static void SetProgressBarProgress(float progress, Priralin.UIControl_Container sprite)
	{
		progress = UnityEngine.Mathf.Clamp01(progress);
		// Maps 0–1 onto 17.5%–100% of the width, so an empty bar stays visible; 0.5 gives 58.75%.
		sprite.MakeInfoUnique().width = (0.175f + 0.825f * progress) * 100f + "%";
		sprite.Redimension();
		sprite.DrawCallChanged();
	}

	public static void SetProgressBarColor(Priralin.UIControl_Sprite sprite, UnityEngine.Color c)
	{
		sprite.MakeInfoUnique().SetColor(c);
		sprite.DrawCallChanged();
	}

	public override void Shutdown()
	{
		base.Shutdown();
		DestroyBar();
	}

	public override void Reposition()
	{
		base.Reposition();
		// Drops the bar and runs Update at once so the subclass can rebuild it at the new
		// position.
		DestroyBar();
		Update();
	}
}

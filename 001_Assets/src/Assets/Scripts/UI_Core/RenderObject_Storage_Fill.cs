/// <summary>
/// Shows a fill-level sprite on a storage object, choosing it from the parent draw call's atlas by
/// the fraction the callback returns. Update rebuilds the sprite, destroying then creating it, when
/// none exists, when the object's level has changed, or when the fill has moved more than 0.045
/// since the last build. Creation returns without a sprite at level zero or when there is no
/// parent, draw call or atlas, so a later Update tries again.
/// </summary>
public class RenderObject_Storage_Fill : RenderObject {
    public delegate float PercentageFullFunc();

    private PercentageFullFunc percentageFullFunc;
    private float lastPercentageFull;
    private Priralin.UIControl_Sprite fillSpriteControl;
    private int currentLevel = -1;

    public RenderObject_Storage_Fill(
        DEObject obj,
        PercentageFullFunc percentageFullFunc)
        : base(obj) {
        if (percentageFullFunc == null) {
            DEDebug.LogError("percentageFull is null");
        }
        this.percentageFullFunc = percentageFullFunc;
    }

    void CreateFillSprites() {
        if (fillSpriteControl != null) {
            return;
        }

        if (deObject.level == 0) {
            return;
        }

        if (parent == null) {
            return;
        }

        var drawCall = parent.GetDrawCall();
        if (drawCall == null) {
            return;
        }

        var atlas = drawCall.atlas;
        if (atlas == null) {
            DEDebug.LogWarning("Couldn't locate texture atlas");
            return;
        }

        fillSpriteControl = Priralin.UISystem.CreateControl<Priralin.UIControl_Sprite>("spriteTemplate");

        // The fraction is scaled to a whole percentage and truncated, e.g. 0.456 becomes 45.
        var percentageFull = (int)(percentageFullFunc() * 100.0f);
        var spriteNamePrefix = deObject.spreadsheet.GetString("fillSpritePrefix", null, true);

        if (spriteNamePrefix == null || spriteNamePrefix.Length <= 0) {
            DEDebug.LogError("Unable to locate sprite fill prefix for " + deObject.objectTypeId);
            return;
        }

        // Searches downward from that percentage for the first sprite named prefix plus number
        // that the atlas holds; with sprites only at 0, 25 and 50, a value of 45 picks prefix25.
        for (var i = percentageFull; i >= 0; i--) {
            var spriteName = spriteNamePrefix + i;
            var uiSprite = atlas.FindSprite(spriteName);
            if (uiSprite != null) {
                fillSpriteControl.MakeInfoUnique();
                fillSpriteControl.info.preserveSpriteDimensions = true;
                fillSpriteControl.info.spriteId = uiSprite.id;
                fillSpriteControl.info.zOffset = -1.0f;
                // Negating the sprite's own offsets places it back at the control's origin.
                fillSpriteControl.info.offset = (-uiSprite.GetXOffset()) + "," + (-uiSprite.GetYOffset());
                break;
            }
        }
        drawCall.Add(fillSpriteControl);
        drawCall.Update();
    }

    void DestroyFillSprites() {
        if (fillSpriteControl != null) {
            fillSpriteControl.RemoveFromTree();
            fillSpriteControl = null;
        }
    }

    public override void Update() {
		// The 0.045 threshold is on the fraction, so the sprite changes only after a move of about
		// 4.5 percentage points.
		if (fillSpriteControl == null || currentLevel != deObject.level || UnityEngine.Mathf.Abs(lastPercentageFull - percentageFullFunc()) > 0.045f)
		{
			DestroyFillSprites();
			CreateFillSprites();
			currentLevel = deObject.level;
			// The callback is read again here, so the stored value can differ slightly from the
			// one used to pick the sprite.
			lastPercentageFull = percentageFullFunc();
		}
    }

    public override void Recreate() {
        base.Recreate();
        // Dropping the sprite makes the next Update build it again in the current parent's draw
        // call.
        DestroyFillSprites();
    }
}

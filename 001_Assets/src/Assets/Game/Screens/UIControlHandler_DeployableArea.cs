using Priralin;
using UnityEngine;

// Fills its owner (a map DrawCall) with red tiles where units can't be deployed; once added to the map it
// stays for a while after each RenewTimer, then takes itself off the map
public class UIControlHandler_DeployableArea : UIControlHandler
{
    const float displayTime = 2f;

    private DEGameState world;
    private float timer;

    public UIControlHandler_DeployableArea(DEGameState world)
    {
        this.world = world;
    }

    public void Setup()
    {
        UIControl_DrawCall drawCall = owner as UIControl_DrawCall;
        drawCall.MakeInfoUnique().zOffset = 190f;
        UISprite tile = drawCall.atlas.FindSprite("debug_tile");

        for (int i = 0; i < Map.tilesPerRow * Map.tilesPerRow; i++)
        {
            Vector2 centre = Map.TileIndexToCentre(i);
            if (world.CanDeployUnitAt(centre))
                continue;

            UIControl_Sprite sprite = UISystem.CreateControl<UIControl_Sprite>("spriteTemplate");
            sprite.MakeInfoUnique().spriteId = tile.id;
            sprite.info.size = tile.originalWidth + "," + tile.originalHeight;
            sprite.info.SetColor(new Color(1f, 0f, 0f, 0.35f));
            Vector2 p = Map.MapToUI(centre);
            sprite.info.offset = (p.x - tile.originalWidth / 2) + "," + (p.y - tile.originalHeight / 2);
            drawCall.Add(sprite, false);
        }
    }

    public void RenewTimer()
    {
        timer = displayTime;
    }

    public override bool Update()
    {
        timer -= Time.deltaTime;
        if (timer <= 0f)
            owner.RemoveFromTree();

        return true;
    }
}

// While its unit building is selected, shows how much of the building's housing space is taken
public class RenderObject_BuildingOccupationMeter : RenderObject_ProgressBar
{
	private bool selected;

	public RenderObject_BuildingOccupationMeter(DEObject_Structure obj)
		: base(obj)
	{
	}

	public override void SetSelected(bool b)
	{
		selected = b;
		base.SetSelected(b);
	}

	public override void Update()
	{
		base.Update();
		DEObject_UnitStorage storage = deObject as DEObject_UnitStorage;
		int housingSpace = storage.CalcHousingSpace();
		if (selected && housingSpace > 0 && !storage.upgrading && storage.hitPoints > 0f)
		{
			CreateBar();
			if (bar != null)
			{
				SetProgress((float)storage.usedHousingSpace / housingSpace, hideWhenFull: false);
			}
		}
		else
		{
			DestroyBar();
		}
	}
}

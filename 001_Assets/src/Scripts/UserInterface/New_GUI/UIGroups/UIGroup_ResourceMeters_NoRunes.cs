/// <summary>
/// Extends the resource meter group so that it hides once a town battle has ended, and keeps a
/// label showing the share of structures still standing, as a whole percentage.
/// </summary>
public class UIGroup_ResourceMeters_NoRunes : UIGroup_ResourceMeters
{
	/// <summary>
	/// Last whole percentage written to the label; -1 differs from any non-negative value, so the
	/// first such update always writes the text.
	/// </summary>
	private int lastPercentageFunctional = -1;
	
	public override bool ShouldBeVisible()
	{
		// Visible on every screen except a town battle whose battle has ended.
		return !(Game.currentScreen is GameScreen_Town_Battle) || !UIGroupState.hasBattleEnded;
	}
	
	public override void Show ()
	{
		base.Show();
		if (container.FindControl<Priralin.UIControl_Container>("percentageOperational", true) != null)
		{
			container.FindControl<Priralin.UIControl_Label>("percentageOperational", true).visible = true;
		}
	}
	
	public override void Update ()
	{
		base.Update();
		
		// Percentage operational.
		if (container != null)
		{
			var gameScreen = Game.currentScreen as GameScreen_Town;
			if (gameScreen != null)
			{
				float percentageFunctional = (1.0f - gameScreen.world.CalcPercentageOfDestroyedStructures()) * 100.0f;
				// Example: a destroyed fraction of 0.256 gives 74.4, truncated to 74; the label
				// text is rebuilt only when this whole number changes.
				if (lastPercentageFunctional != (int)(percentageFunctional))
				{
					lastPercentageFunctional = (int)(percentageFunctional);
					var control = container.FindControl<Priralin.UIControl_Label>("percentageOperational", true);
					if (control != null)
					{
						control.text = Priralin.UIText.Get("operational", lastPercentageFunctional.ToString());
					}
				}
			}
		}
	}
}

/*
 * Shows a bottom-right "next" currency button on the attack screen while no units have been
 * deployed. Show builds it once into Game.uiDrawCall, Hide fades it out, and Shutdown removes it
 * at once.
 */
using Priralin;

public class UIGroup_BattleNextTown : UIGroup
{
	private UIControl_Container container;

	public override void Shutdown ()
	{
		if(container != null)
		{
			container.RemoveFromTree();
			container = null;
		}
	}

	public override bool IsVisible ()
	{
		// Visibility is simply whether a container currently exists.
		return container != null;
	}

	public override bool ShouldBeVisible()
	{
		return (GetCurrentScreen<GameScreen_Town_Battle_Attack>().HaveUnitsBeenDeployed() == false);
	}

	public override void Hide ()
	{
		if(container != null)
		{
			FadeOutAndDie(container);
			// Clearing the reference immediately lets a later Show build a fresh container while
			// the old one is still fading.
			container = null;
		}
	}

	public override void Show ()
	{
		if(container != null) 
		{ 
			return; 
		}
		
		container = new UIControl_Container();
		container.SetInfo(new UIControlInfo());

		container.Add(CreateButton());

		Game.uiDrawCall.Add(container);
	}

	private UIControl_Container CreateButton()
	{
		// The button shows Game.lastKnownHomeTown.raidCost as its price.
		var b = CreateTextCurrencyButton(UIText.Get("next"), Game.lastKnownHomeTown.raidCost, null, UIColor.green);
		b.MakeInfoUnique();
		b.info.align = "bottom right";
		b.info.offset = "-1.5%ss, -18.5%ss";
		b.info.size = "36%ss,10%ss";
		b.FindControl<UIControl_Button>().AddHandler(new UIControlHandler_Delegate(null,
		delegate (UIControl control)
			{
				// Deployment is checked again at click time. If there is not enough currency for
				// another attack, the click goes to the home screen instead.
				if (GetCurrentScreen<GameScreen_Town_Battle_Attack>().HaveUnitsBeenDeployed() == false)
				{
					if(GetCurrentScreen<GameScreen_Town_Battle_Attack>().attackerWorld.HasCurrencyForAttack())
					{
						GameScreen_Town_Battle_Attack.GoTo();
					}
					else
					{
						GameScreen_Town_Home.GoTo();
					}
				}
			},
			null));

		return b;
	}
}

/// <summary>
/// Plays a collect effect when a watched currency amount drops, for a map object, reading the
/// amount each frame through the supplied delegate. On the Town_Home screen a storage object
/// compares each reading with the previous frame's and passes the drop on. Every other object
/// compares with a running maximum and only fires when no effect is already showing.
/// TriggerCollectEffect spawns a prefab on the map, adds a currency effect on the home screen, and
/// arms a two-second timer after which Update removes the prefab.
/// </summary>
public class RenderObject_ExtractCurrencyEffect : RenderObject
{
	public delegate int RetrieveCurrentStorageDelegate(DECurrencyType ct);

	private DECurrencyType currencyType;

	private Priralin.UIControl_Prefab prefab;

	private int maxStored;

	private float timer;

	/// <summary>
	/// -1 marks "no reading yet", so the first storage reading is copied in and never counts as a
	/// drop.
	/// </summary>
	private int previousAmount = -1;

	private RetrieveCurrentStorageDelegate retrieveCurrentStorage;

	public RenderObject_ExtractCurrencyEffect(DEObject obj, DECurrencyType currencyType, RetrieveCurrentStorageDelegate del)
		: base(obj)
	{
		this.currencyType = currencyType;
		retrieveCurrentStorage = del;
		// Seeded with the amount at construction, so a drop is measured from the level when this
		// object was created.
		maxStored = retrieveCurrentStorage(currencyType);
	}

	public override void Update()
	{
		base.Update();
		if (Game.currentScreenId == GameScreenId.Town_Home && deObject is DEObject_Storage)
		{
			int storedNow = retrieveCurrentStorage(currencyType);
			if (previousAmount < 0)
			{
				previousAmount = storedNow;
			}
			if (storedNow < previousAmount)
			{
				// Passes the change, which is negative here: a fall from 500 to 350 calls
				// TriggerCollectEffect(-150).
				TriggerCollectEffect(storedNow - previousAmount);
			}
			previousAmount = storedNow;
		}
		else
		{
			int storedNow = retrieveCurrentStorage(currencyType);
			// A drop starts an effect only when none is showing; the previous maximum is passed,
			// so with maxStored 200 and storedNow 0 the amount is 200.
			if (storedNow < maxStored && prefab == null)
			{
				TriggerCollectEffect(maxStored);
				maxStored = storedNow;
			}
			else
			{
				maxStored = storedNow;
			}
			// The prefab counts down the 2 seconds set by TriggerCollectEffect and is removed when
			// the timer reaches zero.
			if (prefab != null && timer > 0f)
			{
				timer -= UnityEngine.Time.deltaTime;
				if (timer <= 0f)
				{
					prefab.RemoveFromTree();
					prefab = null;
				}
			}
		}
	}

	private string resourceBasePath
	{
		get
		{
			// LifeForce uses the food effect; every other currency type falls back to the silver
			// effect.
			return currencyType switch
			{
				DECurrencyType.LifeForce => "Effects/CollectFood", 
				_ => "Effects/CollectSilver", 
			};
		}
	}

	public void TriggerCollectEffect(int amount)
	{
		// On the home screen no effect is spawned while a popUpWindow container exists anywhere in
		// the UI tree.
		if (Game.currentScreenId == GameScreenId.Town_Home && Game.uiDrawCall.FindControl<Priralin.UIControl_Container>("popUpWindow", recursive: true) != null) 
			return;
		UnityEngine.Vector2 effectOffset = UnityEngine.Vector2.zero;
		if (deObject is DEObject_Extractor)
		{
			// Extractors spawn the effect 2.5 map units along +x and -y from their position.
			effectOffset = new UnityEngine.Vector2(2.5f, -2.5f);
		}
		UnityEngine.Vector2 uiPos = Map.MapToUI(deObject.position2D + effectOffset);
		prefab = Priralin.UISystem.CreateControl<Priralin.UIControl_Prefab>("prefab_template");
		prefab.MakeInfoUnique().resourcePath = resourceBasePath;
		prefab.info.zOffset = RenderZOffsets.PARTICLE_EFFECTS_GAME;
		prefab.info.offset = uiPos.x + "," + uiPos.y;
		prefab.AddHandler(new UIHandler_AutoRemove());
		if (Game.currentScreen is GameScreen_Town_Home)
		{
			RenderObjectManager.CreateGiveCurrencyEffect(deObject.position2D + effectOffset, currencyType, amount);
		}
		Map.mapRoot.Add(prefab);
		timer = 2f;
	}
}

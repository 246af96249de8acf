using UnityEngine;
using Priralin;

/// <summary>
/// Base of every structure, unit, vehicle and projectile: id, position, level, hit points, and the values of its
/// spreadsheet (the sheet its class names, column "LVL" + level).
/// Saved as: id (int), objectTypeId (string), level (int), pos (Vector2), hitPoints (float), plus what subclasses add.
/// </summary>
public abstract class DEObject : DEObjectBase
{
	public delegate void PopulateInfoGridDelegate(string text, UIHandler_SetLabelFunc.GetTextDelegate getText, bool addVerticalSpace = false);

	public int id;
	public float hitPoints;
	public FShape shape;

	protected int _level = 1; // the cost and values of a new object are those of level 1
	protected string _takeHitSoundEffectType;
	protected string _takeHitParticleEffectType;

	private Vector3 _position;
	private SpreadsheetHelper_Int _spreadsheet;
	private RenderObject _renderObject;

	public abstract string objectTypeId { get; }
	public abstract string spreadsheetName { get; }
	public abstract FShape_Rect outerBounds { get; }
	public abstract bool isSavedWithGameState { get; }
	public virtual bool isTargetable { get { return true; } }

	public abstract void AlignToGrid();

	public int level
	{
		get { return _level; }
		set { _level = value; }
	}

	public SpreadsheetHelper_Int spreadsheet
	{
		get
		{
			if (_spreadsheet == null)
			{
				_spreadsheet = new SpreadsheetHelper_Int();
			}
			if (_spreadsheet.objectTypeId != objectTypeId || _spreadsheet.level != _level)
			{
				_spreadsheet.Configure(objectTypeId, _level, spreadsheetName);
			}
			return _spreadsheet;
		}
	}

	public Vector2 position2D { get { return _position; } }
	public Vector3 position3D { get { return _position; } }

	// height above the ground
	protected float _verticalPos
	{
		get { return _position.z; }
		set { _position.z = value; }
	}

	public virtual void SetPosition(Vector2 pos)
	{
		_position = new Vector3(pos.x, pos.y, _position.z);
		if (shape != null)
		{
			shape.centre = pos;
		}
	}

	public void SetPosition(Vector3 pos)
	{
		SetPosition((Vector2)pos);
		_position.z = pos.z;
	}

	public string takeHitSoundEffectType { get { return _takeHitSoundEffectType; } }
	public string takeHitParticleEffectType { get { return _takeHitParticleEffectType; } }

	public int CalcMaxHitPoints()
	{
		return spreadsheet.GetInt("hitPoints");
	}

	public float CalcPercentageHealthy()
	{
		int max = CalcMaxHitPoints();
		return max > 0 ? hitPoints / max : 0f;
	}

	public bool IsHealthFull()
	{
		return hitPoints >= CalcMaxHitPoints();
	}

	public virtual void RestoreHitpoints()
	{
		hitPoints = CalcMaxHitPoints();
	}

	public virtual void TakeHit(float points, Vector2 hitDirection, DEObject attacker, bool createTakeHitEffect)
	{
		hitPoints = DE.Max(hitPoints - points, 0f);
		if (createTakeHitEffect && _takeHitParticleEffectType != null)
		{
			RenderObjectManager.CreateTakeHitEffect(this, hitDirection);
		}
	}

	public void Heal(int amount, Vector2 direction, DEObject_Unit healer)
	{
		hitPoints = DE.Min(hitPoints + amount, (float)CalcMaxHitPoints());
	}

	public RenderObject renderObject { get { return _renderObject; } }

	public void CreateRenderObject()
	{
		if (_renderObject == null)
		{
			_renderObject = RenderObjectManager.Create(this);
		}
	}

	public override void Update()
	{
		CreateRenderObject();
	}

	public override void Shutdown()
	{
		if (_renderObject != null)
		{
			_renderObject.Shutdown();
			_renderObject = null;
		}
	}

	public void RemoveFromWorld()
	{
		Shutdown();
		if (world != null)
		{
			world.Remove(this);
		}
	}

	public virtual bool ProcessMessage(DEObjectData message)
	{
		if (message.GetString("id") == "remove")
		{
			RemoveFromWorld();
			return true;
		}
		return false;
	}

	public virtual DEObjectData Save()
	{
		DEObjectData data = new DEObjectData();
		data.SetInt("id", id);
		data.SetString("objectTypeId", objectTypeId);
		data.SetInt("level", _level);
		data.SetVector2("pos", position2D);
		data.SetFloat("hitPoints", hitPoints);
		return data;
	}

	public virtual bool Restore(DEObjectData data)
	{
		id = data.GetInt("id");
		_level = data.GetInt("level", _level);
		if (data.ContainsKey("pos"))
		{
			SetPosition(data.GetVector2("pos"));
		}
		hitPoints = data.ContainsKey("hitPoints") ? data.GetFloat("hitPoints") : CalcMaxHitPoints();
		return true;
	}

	public virtual bool HasMaxQuantityBeenReached()
	{
		return false;
	}

	public virtual string GetShopWindowText()
	{
		return objectTypeId;
	}

	public virtual void PopulateInfoGrid(PopulateInfoGridDelegate addContentLine, bool forUpgrade)
	{
		if (forUpgrade)
		{
			int before = CalcMaxHitPoints();
			level++;
			int after = CalcMaxHitPoints();
			level--;
			addContentLine(UIText.Get("hitpoints"), UpgradeDeltaDelegate(before, after));
		}
		else
		{
			addContentLine(UIText.Get("hitpoints"), () => (int)hitPoints + " / " + CalcMaxHitPoints());
		}
	}

	public static UIHandler_SetLabelFunc.GetTextDelegate UpgradeDeltaDelegate(int before, int after)
	{
		return () => before + "#FFFF00FF + " + (after - before);
	}

	public static UIHandler_SetLabelFunc.GetTextDelegate UpgradeDeltaDelegate(float before, float after)
	{
		return () => before.ToString("0.00") + "#FFFF00FF + " + (after - before).ToString("0.00");
	}

	/// <summary>
	/// The price of the object at its current level: its life force cost, else its cash cost, else its gold cost.
	/// </summary>
	public static DECurrencyAmount GetCost(DEObject obj)
	{
		SpreadsheetHelper_Int sheet = obj.spreadsheet;
		if (sheet.currencyBCost > 0)
		{
			return DECurrencyAmount.Create(DECurrencyType.LifeForce, sheet.currencyBCost);
		}
		if (sheet.currencyACost > 0)
		{
			return DECurrencyAmount.Create(DECurrencyType.Currency0, sheet.currencyACost);
		}
		return DECurrencyAmount.Create(DECurrencyType.CurrencyP, sheet.currencyPCost);
	}

	public static string FindNiceName(string objectTypeId)
	{
		string niceName = new SpreadsheetHelper_Int(objectTypeId, 1).niceName;
		return niceName != null ? niceName : objectTypeId;
	}

	/// <summary>
	/// Picks a random free buildable tile for a removable (false when none was found in a bounded number of tries).
	/// </summary>
	public static bool FindLocationForRemovable(DEGameState world, out Vector2 location)
	{
		FShape_Rect area = Map.buildableBounds;
		for (int attempt = 0; attempt < 100; attempt++)
		{
			location = new Vector2(
				(int)area.topLeft.x + DE.random.Next((int)area.size.x) + 0.5f,
				(int)area.topLeft.y + DE.random.Next((int)area.size.y) + 0.5f);
			if (!world.HasStructures(new FShape_Rect(location, Vector2.one)))
			{
				return true;
			}
		}
		location = Vector2.zero;
		return false;
	}
}

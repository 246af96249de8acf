using System;
using System.Collections.Generic;

// The spreadsheet values of one object type at one level: row = key, column = "LVL<level>" of the sheet the type's class names.
public class SpreadsheetHelper_Int
{
	static Dictionary<string, string> sheetNames = new Dictionary<string, string>();

	string sheetName;
	string column;

	public string objectTypeId { get; private set; }
	public int level { get; private set; }

	public SpreadsheetHelper_Int()
	{
	}

	public SpreadsheetHelper_Int(string objectTypeId, int level)
	{
		Configure(objectTypeId, level);
	}

	public bool Configure(string objectTypeId, int level, string sheetName = null)
	{
		this.objectTypeId = objectTypeId;
		this.level = level;
		column = "LVL" + level;
		this.sheetName = sheetName ?? (objectTypeId != null ? FindSheetName(objectTypeId) : null);
		return rawSpreadsheet != null;
	}

	// A throwaway instance of the type's class names the sheet (it reads its own sheet under that name while being built).
	static string FindSheetName(string objectTypeId)
	{
		string name;
		if (!sheetNames.TryGetValue(objectTypeId, out name)) {
			sheetNames[objectTypeId] = null; // a constructor that asks for its own type by id must not recurse here
			DEObject obj = DEObjectFactory.Create(objectTypeId);
			name = obj != null ? obj.spreadsheetName : null;
			sheetNames[objectTypeId] = name;
		}
		return name;
	}

	public Priralin.Spreadsheet rawSpreadsheet {
		get { return sheetName != null ? SpreadsheetCache.GetByName(sheetName) : null; }
	}

	public bool HasRow(DEObject obj, string key)
	{
		Priralin.Spreadsheet sheet = rawSpreadsheet;
		return sheet != null && sheet.ContainsKey(key, "LVL" + obj.level);
	}

	void CheckPresent(string key)
	{
		if (GetString(key) == null)
			DEDebug.LogError("Spreadsheet '" + sheetName + "' (object type '" + objectTypeId + "'): no value in row '" + key + "', column '" + column + "'");
	}

	public string GetString(string key)
	{
		Priralin.Spreadsheet sheet = rawSpreadsheet;
		return sheet != null ? sheet.GetString(key, column) : null;
	}

	public string GetString(string key, string defaultValue)
	{
		return GetString(key) ?? defaultValue;
	}

	public string GetString(string key, string defaultValue, bool logErrorIfMissing)
	{
		if (logErrorIfMissing)
			CheckPresent(key);
		return GetString(key, defaultValue);
	}

	public int GetInt(string key)
	{
		CheckPresent(key);
		return GetInt(key, 0);
	}

	public int GetInt(string key, int defaultValue)
	{
		Priralin.Spreadsheet sheet = rawSpreadsheet;
		return sheet != null ? sheet.GetInt(key, column, defaultValue) : defaultValue;
	}

	public float GetFloat(string key)
	{
		CheckPresent(key);
		return GetFloat(key, 0f);
	}

	public float GetFloat(string key, float defaultValue)
	{
		Priralin.Spreadsheet sheet = rawSpreadsheet;
		return sheet != null ? sheet.GetFloat(key, column, defaultValue) : defaultValue;
	}

	public bool GetBool(string key, bool defaultValue, bool logErrorIfMissing)
	{
		if (logErrorIfMissing)
			CheckPresent(key);
		Priralin.Spreadsheet sheet = rawSpreadsheet;
		return sheet != null ? sheet.GetBool(key, column, defaultValue) : defaultValue;
	}

	public TimeSpan GetTimeSpan(string key)
	{
		CheckPresent(key);
		return GetTimeSpan(key, TimeSpan.Zero);
	}

	public TimeSpan GetTimeSpan(string key, TimeSpan defaultValue)
	{
		Priralin.Spreadsheet sheet = rawSpreadsheet;
		return sheet != null ? sheet.GetTimeSpan(key, column, defaultValue) : defaultValue;
	}

	public int housingSpace				{ get { return GetInt("housingSpace"); } }
	public int damagePerAttack			{ get { return GetInt("damagePerAttack"); } }
	public int bombDamage				{ get { return GetInt("bombDamage"); } }
	public int healingPerCycle			{ get { return GetInt("healingPerCycle"); } }
	public int capacity					{ get { return GetInt("capacity"); } }
	public int maxStorage				{ get { return GetInt("maxStorage"); } }
	public int productionPerHour		{ get { return GetInt("productionPerHour"); } }
	public int currencyACost			{ get { return GetInt("currencyACost"); } }
	public int currencyBCost			{ get { return GetInt("currencyBCost"); } }
	public int currencyPCost			{ get { return GetInt("currencyPCost"); } }
	public int costToRearm				{ get { return GetInt("costToRearm"); } }
	public int maxLevel					{ get { return GetInt("maxLevel"); } }
	public int cyclesPerShot			{ get { return GetInt("cyclesPerShot"); } }

	public float attackRange			{ get { return GetFloat("attackRange"); } }
	public float attackRangeMin			{ get { return GetFloat("attackRangeMin"); } }
	public float shelteredAttackRange	{ get { return GetFloat("shelteredAttackRange"); } }
	public float damagePerSecond		{ get { return GetFloat("damagePerSecond"); } }
	public float movementPerCycle		{ get { return GetFloat("movementPerCycle"); } }
	public float collisionRadius		{ get { return GetFloat("collisionRadius"); } }
	public float retreatShootMaxTime	{ get { return GetFloat("retreatShootMaxTime"); } }
	public float spotShadowSizePixels	{ get { return GetFloat("spotShadowSizePixels"); } }

	public TimeSpan timeToTrain			{ get { return GetTimeSpan("timeToTrain"); } }
	public TimeSpan timeToBuildOrUpgrade { get { return GetTimeSpan("timeToBuildOrUpgrade"); } }

	public bool allowDeployAnywhere		{ get { return GetBool("allowDeployAnywhere", false, false); } }
	public bool allowMultipleSelection	{ get { return GetBool("allowMultipleSelection", false, false); } }
	public bool allowRepositioning		{ get { return GetBool("allowRepositioning", false, false); } }
	public bool allowUnitDeployment		{ get { return GetBool("allowUnitDeployment", false, false); } }
	public bool attackBreakLoopWait		{ get { return GetBool("attackBreakLoopWait", false, false); } }
	public bool displayHealthBar		{ get { return GetBool("displayHealthBar", false, false); } }
	public bool explodeWhenDestroyed	{ get { return GetBool("explodeWhenDestroyed", false, false); } }
	public bool ignoreConnectivity		{ get { return GetBool("ignoreConnectivity", false, false); } }
	public bool protectShelteredUnits	{ get { return GetBool("protectShelteredUnits", false, false); } }
	public bool requiresBuilderToBuild	{ get { return GetBool("requiresBuilderToBuild", false, false); } }
	public bool shakeCameraEffect		{ get { return GetBool("shakeCameraEffect", false, false); } }
	public bool useScaffolding			{ get { return GetBool("useScaffolding", false, false); } }
	public bool useSpotShadow			{ get { return GetBool("useSpotShadow", false, false); } }

	public string niceName				{ get { return GetString("niceName"); } }
	public string niceNameTextId		{ get { return GetString("niceNameTextId"); } }
	public string descriptionTextId		{ get { return GetString("descriptionTextId"); } }
	public string weaponTextId			{ get { return GetString("weaponTextId"); } }
	public string weaponSecondaryTextId	{ get { return GetString("weaponSecondaryTextId"); } }
	public string atlasPath				{ get { return GetString("atlasPath"); } }
	public string materialPath			{ get { return GetString("materialPath"); } }
	public string spritePrefix			{ get { return GetString("spritePrefix"); } }
	public string spriteName			{ get { return GetString("spriteName"); } }
	public string spriteAnim			{ get { return GetString("spriteAnim"); } }
	public string icon					{ get { return GetString("icon"); } }
	public string floorHealthy			{ get { return GetString("floorHealthy"); } }
	public string floorDestroyed		{ get { return GetString("floorDestroyed"); } }
	public string structureDestroyedEffect { get { return GetString("structureDestroyedEffect"); } }
	public string deploymentEffect		{ get { return GetString("deploymentEffect"); } }
	public string deploymentAudioId		{ get { return GetString("deploymentAudioId"); } }
	public string dieAudioId			{ get { return GetString("dieAudioId"); } }
	public string upgradeAudioId		{ get { return GetString("upgradeAudioId"); } }
	public string projectileTypeId		{ get { return GetString("projectileTypeId"); } }
}
